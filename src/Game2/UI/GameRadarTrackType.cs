/*
 * Classifies radar tracks into four kinds, numbered 0 to 3 in order.
 */
namespace Falcon.Game2.UI
{
    public enum GameRadarTrackType
    {
        Aircraft,
        Vehicle,
        AntiAirGun,
        AntiAirMissile,
    }
}
