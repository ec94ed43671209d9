using System.Collections.Generic;
using Falcon.Constants;
using Falcon.Vehicles;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// The aircraft's landing gear: its wheels carry the aircraft on springs while the gear is down
    /// and they touch the ground. Raising and lowering takes GearTransitTime seconds; the wheels
    /// only bear load fully lowered.
    /// </summary>
    public class UniLandingGear : MonoBehaviour
    {
        /// <summary>The wheels.</summary>
        public List<FreeWheel> Wheels = new List<FreeWheel>();
        /// <summary>Seconds to raise or lower the gear.</summary>
        public float GearTransitTime = 4f;
        /// <summary>Static compression of the springs, in metres.</summary>
        public float StaticCompression = 0.15f;

        /// <summary>The gear's commanded state: true when lowered or lowering.</summary>
        public bool IsGearLowered { get; private set; } = true;
        /// <summary>0 fully up, 1 fully down.</summary>
        public float GearPosition { get; private set; } = 1f;
        /// <summary>True while the lowered gear has a wheel on the ground.</summary>
        public bool IsWeightOnWheels { get; private set; }

        /// <summary>Raises (false) or lowers (true) the gear.</summary>
        public void SetGearLowered(bool isLowered)
        {
            IsGearLowered = isLowered;
        }

        /// <summary>Puts the gear up or down at once, e.g. for an air start (up) or a ground start (down, on its wheels).</summary>
        public void SetGearImmediately(bool isLowered)
        {
            IsGearLowered = isLowered;
            GearPosition = isLowered ? 1f : 0f;
            // A ground start sits on its wheels from the first frame, before the first physics step.
            IsWeightOnWheels = isLowered;
        }

        /// <summary>
        /// Moves the gear and works out the wheels' total force and moment about the centre of mass
        /// (world space) for one step.
        /// </summary>
        public void ComputeForces(Rigidbody body, float brake, float deltaTime, out Vector3 force, out Vector3 moment)
        {
            GearPosition = Mathf.MoveTowards(GearPosition, IsGearLowered ? 1f : 0f, deltaTime / GearTransitTime);
            force = Vector3.zero;
            moment = Vector3.zero;
            IsWeightOnWheels = false;
            if (Wheels.Count == 0)
            {
                return;
            }

            float sharedMass = body.mass / Wheels.Count;
            float springRate = sharedMass * Mathf.Abs(Physics.gravity.y) / StaticCompression;
            float damping = 1.6f * Mathf.Sqrt(springRate * sharedMass);
            int groundMask = LayerIDs.Terrain.Mask | LayerIDs.Building.Mask;
            foreach (FreeWheel wheel in Wheels)
            {
                if (GearPosition < 1f)
                {
                    wheel.Retract();
                    continue;
                }

                Vector3 wheelForce = wheel.ComputeForce(body, groundMask, springRate, damping, sharedMass, brake, deltaTime, out Vector3 point);
                force += wheelForce;
                moment += Vector3.Cross(point - body.worldCenterOfMass, wheelForce);
                IsWeightOnWheels |= wheel.IsGrounded;
            }
        }
    }
}
