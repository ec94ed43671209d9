using UnityEngine;

namespace Falcon.Vehicles
{
    /// <summary>
    /// A free-rolling wheel on a spring-damper leg. The transform is the top of the leg; a ray down
    /// the aircraft's up axis finds the ground within Travel. Grounded, the wheel pushes the body
    /// up, rolls with a little resistance (more with brakes) and resists sliding sideways.
    /// </summary>
    public class FreeWheel : MonoBehaviour
    {
        /// <summary>Length of the leg from the top to the fully extended contact point.</summary>
        public float Travel = 0.5f;
        /// <summary>Wheel radius, for the RPM.</summary>
        public float Radius = 0.35f;

        /// <summary>True while the wheel touches the ground.</summary>
        public bool IsGrounded { get; private set; }
        /// <summary>Material of the ground under the wheel (null when airborne or bare).</summary>
        public PhysicMaterial GroundedMaterial { get; private set; }
        /// <summary>Rolling speed in revolutions per minute.</summary>
        public float RPM { get; private set; }
        /// <summary>Velocity of the contact point.</summary>
        public Vector3 WheelVelocity { get; private set; }
        /// <summary>Spring compression in metres.</summary>
        public float Compression { get; private set; }

        private const float RollingFriction = 0.02f;
        private const float BrakeFriction = 0.7f;
        private const float SideFriction = 0.9f;

        /// <summary>Clears the ground contact, e.g. while the gear is up.</summary>
        public void Retract()
        {
            IsGrounded = false;
            GroundedMaterial = null;
            Compression = 0f;
        }

        /// <summary>
        /// Works out this wheel's ground force for one step (world space) and where it acts. The
        /// spring rate is in N/m and the damping in N·s/m; sharedMass is the body mass this wheel
        /// carries, which caps the friction so it never reverses the motion within a step.
        /// </summary>
        public Vector3 ComputeForce(Rigidbody body, int groundMask, float springRate, float damping, float sharedMass,
            float brake, float deltaTime, out Vector3 point)
        {
            Vector3 up = body.transform.up;
            point = transform.position - up * Travel;
            bool wasGrounded = IsGrounded;
            IsGrounded = Physics.Raycast(transform.position, -up, out RaycastHit hit, Travel, groundMask);
            if (!IsGrounded)
            {
                Compression = 0f;
                GroundedMaterial = null;
                RPM = Mathf.MoveTowards(RPM, 0f, 100f * deltaTime);
                return Vector3.zero;
            }

            point = hit.point;
            GroundedMaterial = hit.collider.sharedMaterial;
            float compression = Travel - hit.distance;
            // On the first step of a contact the leg closes at the contact point's speed along the leg.
            float compressionSpeed = wasGrounded ? (compression - Compression) / deltaTime : -Vector3.Dot(body.GetPointVelocity(hit.point), up);
            Compression = compression;
            float load = Mathf.Max(0f, springRate * compression + damping * compressionSpeed);

            WheelVelocity = body.GetPointVelocity(point);
            Vector3 forward = Vector3.ProjectOnPlane(body.transform.forward, hit.normal).normalized;
            Vector3 side = Vector3.Cross(hit.normal, forward);
            float rolling = Vector3.Dot(WheelVelocity, forward);
            float sliding = Vector3.Dot(WheelVelocity, side);
            // The tyre spins up in the step after it touches down.
            RPM = wasGrounded ? rolling / (2f * Mathf.PI * Radius) * 60f : RPM;

            float stopLimit = sharedMass / deltaTime;
            float rollForce = Mathf.Min((RollingFriction + BrakeFriction * Mathf.Clamp01(brake)) * load, stopLimit * Mathf.Abs(rolling));
            float sideForce = Mathf.Min(SideFriction * load, stopLimit * 0.5f * Mathf.Abs(sliding));
            return hit.normal * load - forward * (Mathf.Sign(rolling) * rollForce) - side * (Mathf.Sign(sliding) * sideForce);
        }
    }
}
