/*
 * Options for quick missions: mission type, start location, and dogfight loadout and situation,
 * each numbered from 0 in declaration order.
 */
namespace Falcon.Game2.InstantAction
{
    public enum DogfightLoadouts
    {
        GunsOnly,
        Dogfight,
        AirSuperiority
    }

    public enum DogfightSituation
    {
        Neutral,
        Advantage,
        Disadvantage
    }

    public enum QuickMissionType
    {
        FreeFlight,
        Dogfight,
        Strike
    }

    public enum StartLocation
    {
        Air,
        Runway,
        Ramp
    }
}
