using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Frame-rate independent exponential easing: each call closes the fraction 1 - e^(-speed·dt)
    /// of the gap to the target, so a speed of 1 closes about 63% of it per second. A delta time
    /// of 0 leaves the value unchanged.
    /// </summary>
    public static class SmoothDamp
    {
        /// <summary>
        /// Eases a float toward target.
        /// </summary>
        public static float Move(float current, float target, float speed, float deltaTime)
        {
            return Mathf.Lerp(current, target, Blend(speed, deltaTime));
        }

        /// <summary>
        /// Eases a vector toward target.
        /// </summary>
        public static Vector3 Move(Vector3 current, Vector3 target, float speed, float deltaTime)
        {
            return Vector3.Lerp(current, target, Blend(speed, deltaTime));
        }

        /// <summary>
        /// Eases a rotation toward target along the shorter arc.
        /// </summary>
        public static Quaternion Rotate(Quaternion current, Quaternion target, float speed, float deltaTime)
        {
            return Quaternion.Slerp(current, target, Blend(speed, deltaTime));
        }

        private static float Blend(float speed, float deltaTime)
        {
            return 1f - Mathf.Exp(-Mathf.Max(0f, speed) * Mathf.Max(0f, deltaTime));
        }
    }
}
