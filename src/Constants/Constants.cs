/*
 * Holds shared string constants: one name under Names and three tag strings under Tags.
 */
namespace Falcon.Constants
{
    public static class Names
    {
        public const string kOperator = "Overlord";
    }

    public static class Tags
    {
        public const string Environment = "Environment";
        public const string MapCamera = "MapCamera";
        public const string CockpitCamera = "CockpitCamera";
    }
}
