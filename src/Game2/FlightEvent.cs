namespace Falcon.Game2
{
    /// <summary>
    /// One line of a sortie's event log: when (seconds since the flight started) and what.
    /// </summary>
    public class FlightEvent
    {
        /// <summary>
        /// Seconds since the flight started.
        /// </summary>
        public float TimeSeconds;

        /// <summary>
        /// What happened, as shown in the log.
        /// </summary>
        public string Message;

        /// <summary>
        /// Records message at timeSeconds.
        /// </summary>
        public FlightEvent(float timeSeconds, string message)
        {
            TimeSeconds = timeSeconds;
            Message = message;
        }
    }
}
