using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Flight mechanics helpers.
    /// </summary>
    public static class FlightCalculator
    {
        /// <summary>
        /// Standard gravity in m/s², the unit of one G.
        /// </summary>
        private const float StandardGravity = 9.81f;

        /// <summary>
        /// Load factor along the body's up axis: the turning acceleration (angular velocity ×
        /// velocity) minus gravity, in G. Level unaccelerated flight gives 1, a pull-up more.
        /// </summary>
        public static float CalculatePitchG(Transform transform, Rigidbody rigidbody)
        {
            Vector3 turnAcceleration = Vector3.Cross(rigidbody.angularVelocity, rigidbody.velocity);
            return Vector3.Dot(turnAcceleration - Physics.gravity, transform.up) / StandardGravity;
        }

        /// <summary>
        /// Fastest turn rate in degrees per second that maxG allows at speed (ω = g·n / v).
        /// Speeds below 1 m/s count as 1.
        /// </summary>
        public static float CalculateGLimitedTurnRateDeg(float speed, float maxG)
        {
            return StandardGravity * maxG / Mathf.Max(speed, 1f) * Mathf.Rad2Deg;
        }
    }
}
