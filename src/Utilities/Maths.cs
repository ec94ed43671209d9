using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Small numeric helpers shared by the game's scripts.
    /// </summary>
    public static class Maths
    {
        /// <summary>
        /// Maps value from the range fromMin..fromMax onto toMin..toMax, clamped to the target
        /// range. Either range may run backwards. Example: Remap(10, 30, 100, 0, 20) gives 50, and
        /// any value below 10 gives 100.
        /// </summary>
        public static float Remap(float fromMin, float fromMax, float toMin, float toMax, float value)
        {
            return Mathf.Lerp(toMin, toMax, Mathf.InverseLerp(fromMin, fromMax, value));
        }

        /// <summary>
        /// Wraps an angle in degrees into -180..180, so an angle that keeps accumulating stays
        /// bounded. Example: 270 gives -90.
        /// </summary>
        public static float ClampAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            else if (angle < -180f)
            {
                angle += 360f;
            }
            return angle;
        }

        /// <summary>
        /// Rounds value to the nearest multiple of increment. Example: 87 in steps of 5 gives 85.
        /// An increment below 1 only rounds.
        /// </summary>
        public static int SnapInIncrements(float value, int increment)
        {
            if (increment < 1)
            {
                return Mathf.RoundToInt(value);
            }
            return Mathf.RoundToInt(value / increment) * increment;
        }

        /// <summary>
        /// SnapInIncrements returned as a float.
        /// </summary>
        public static float SnapInIncrementsFloat(float value, int increment)
        {
            return SnapInIncrements(value, increment);
        }

        /// <summary>
        /// True when a and b are strictly closer than distance, without a square root.
        /// </summary>
        public static bool IsDistanceCloserThan(Vector3 a, Vector3 b, float distance)
        {
            return (a - b).sqrMagnitude < distance * distance;
        }
    }
}
