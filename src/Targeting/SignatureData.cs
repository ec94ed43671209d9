namespace Falcon.Targeting
{
    /// <summary>
    /// How easily sensors see a target, as multipliers of a normal target (1).
    /// </summary>
    public class SignatureData
    {
        /// <summary>
        /// Radar return.
        /// </summary>
        public float RadarCrossSection = 1f;

        /// <summary>
        /// Heat seen by infrared seekers.
        /// </summary>
        public float Infrared = 1f;

        /// <summary>
        /// Visual size for eyes and optics.
        /// </summary>
        public float Visual = 1f;
    }
}
