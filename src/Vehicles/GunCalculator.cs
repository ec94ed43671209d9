using UnityEngine;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Aiming solutions for guns: straight-line lead and the gravity drop of a ballistic shot.
    /// </summary>
    public static class GunCalculator
    {
        /// <summary>
        /// Point to aim at so a bullet of the given muzzle speed meets a target moving at constant
        /// velocity. The bullet keeps the shooter's velocity. With no solution the time of flight to
        /// the present position is used.
        /// </summary>
        public static Vector3 ComputeGunLead(Vector3 targetPosition, Vector3 targetVelocity, Vector3 shooterPosition, Vector3 shooterVelocity, float muzzleVelocity)
        {
            Vector3 toTarget = targetPosition - shooterPosition;
            Vector3 relativeVelocity = targetVelocity - shooterVelocity;

            // |toTarget + relativeVelocity * t| = muzzleVelocity * t, solved for the smallest t > 0.
            float a = Vector3.Dot(relativeVelocity, relativeVelocity) - muzzleVelocity * muzzleVelocity;
            float b = 2f * Vector3.Dot(toTarget, relativeVelocity);
            float c = Vector3.Dot(toTarget, toTarget);
            float time = muzzleVelocity > 0f ? toTarget.magnitude / muzzleVelocity : 0f;

            if (Mathf.Abs(a) < 1e-6f)
            {
                if (Mathf.Abs(b) > 1e-6f && -c / b > 0f)
                    time = -c / b;
            }
            else
            {
                float discriminant = b * b - 4f * a * c;
                if (discriminant >= 0f)
                {
                    float root = Mathf.Sqrt(discriminant);
                    float t1 = (-b - root) / (2f * a);
                    float t2 = (-b + root) / (2f * a);
                    float best = Mathf.Min(t1, t2) > 0f ? Mathf.Min(t1, t2) : Mathf.Max(t1, t2);
                    if (best > 0f)
                        time = best;
                }
            }

            return targetPosition + relativeVelocity * time;
        }

        /// <summary>
        /// Launch directions that reach the target under the given gravity (positive, downward).
        /// Each solution is an offset from the origin along the launch direction, as long as the
        /// distance to the target: sol1 is the low arc, sol2 the high arc. Count is 0 when the
        /// target is out of reach, 1 when both arcs are the same.
        /// </summary>
        public static (int, Vector3, Vector3) GetBallisticAngle(Vector3 origin, float muzzleVelocity, Vector3 target, float gravity)
        {
            Vector3 delta = target - origin;
            Vector3 flat = new Vector3(delta.x, 0f, delta.z);
            float x = flat.magnitude;
            float y = delta.y;
            float v2 = muzzleVelocity * muzzleVelocity;

            if (gravity <= 0f || x < 1e-4f)
                return (1, delta, delta);

            float discriminant = v2 * v2 - gravity * (gravity * x * x + 2f * y * v2);
            if (discriminant < 0f)
                return (0, Vector3.zero, Vector3.zero);

            float root = Mathf.Sqrt(discriminant);
            Vector3 flatDirection = flat / x;
            float distance = delta.magnitude;
            Vector3 low = Direction(flatDirection, Mathf.Atan2(v2 - root, gravity * x)) * distance;
            Vector3 high = Direction(flatDirection, Mathf.Atan2(v2 + root, gravity * x)) * distance;
            return (root > 0f ? 2 : 1, low, high);
        }

        private static Vector3 Direction(Vector3 flatDirection, float angle)
        {
            return flatDirection * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle);
        }
    }
}
