/*
 * Two message kinds, Flight and Mission, numbered 0 and 1.
 */
namespace Falcon.Game2.UI
{
    public enum FlightMessageType
    {
        Flight,
        Mission
    }
}
