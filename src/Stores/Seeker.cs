using System.Collections.Generic;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// The seeker head of a guided munition. It tracks from the moment a target is assigned, loses
    /// the target when it leaves the field of view or range, and can be decoyed by countermeasures
    /// (flares for infrared seekers, chaff for radar-guided ones).
    /// </summary>
    public class Seeker
    {
        /// <summary>The guidance section this seeker was built from.</summary>
        public GuidanceProperties GuidanceProperties { get; private set; }
        /// <summary>The munition's transform; the seeker looks along its forward axis.</summary>
        public Transform Transform { get; private set; }
        /// <summary>The assigned target, or null.</summary>
        public Target Target { get; private set; }
        /// <summary>True while a target is assigned.</summary>
        public bool HasTarget => Target != null;
        /// <summary>True from AssignTarget until the target is lost or a decoy takes the seeker.</summary>
        public bool IsTracking { get; private set; }
        /// <summary>True once a countermeasure has pulled the seeker off its target.</summary>
        public bool IsDecoyed { get; private set; }

        private readonly HashSet<CountermeasureDecoy> seenDecoys = new HashSet<CountermeasureDecoy>();
        private float decoyPressure;

        /// <summary>Creates a seeker with the given guidance data on the munition's transform.</summary>
        public Seeker(GuidanceProperties guidance, Transform owner)
        {
            GuidanceProperties = guidance;
            Transform = owner;
        }

        /// <summary>
        /// Assigns a target (null clears it). Tracking starts at once. Assigning the same target again
        /// keeps the decoy pressure, and after a decoy has taken the seeker does not bring it back.
        /// </summary>
        public void AssignTarget(Target target)
        {
            if (target == Target)
            {
                IsTracking |= target != null && !IsDecoyed;
                return;
            }

            Target = target;
            IsDecoyed = false;
            decoyPressure = 0f;
            IsTracking = target != null;
        }

        /// <summary>
        /// Checks the track: the target must stay visible, and each new decoy of the matching kind in
        /// view adds 0.25 / CountermeasureResistance to the decoy pressure, which fades by 0.25 a
        /// second; at 1 the seeker is decoyed (about five flares in quick succession at resistance 1).
        /// </summary>
        public void Update()
        {
            if (!IsTracking)
            {
                return;
            }

            if (Target == null || Target.IsDestroyed || !GetIsTargetVisibleToSeeker(Target))
            {
                IsTracking = false;
                return;
            }

            CountermeasureDecoy.DecoyType decoyType = GuidanceProperties.GuideType == GuidanceType.Infrared ?
                CountermeasureDecoy.DecoyType.Flare : CountermeasureDecoy.DecoyType.Chaff;
            decoyPressure = Mathf.Max(0f, decoyPressure - 0.25f * Time.fixedDeltaTime);
            if (GuidanceProperties.GuideType == GuidanceType.Laser)
            {
                return;
            }

            foreach (CountermeasureDecoy decoy in CountermeasureDecoy.Active)
            {
                if (decoy.Type != decoyType || seenDecoys.Contains(decoy) || !IsPointVisible(decoy.transform.position))
                {
                    continue;
                }

                seenDecoys.Add(decoy);
                decoyPressure += 0.25f / Mathf.Max(0.01f, GuidanceProperties.CountermeasureResistance);
                if (decoyPressure >= 1f)
                {
                    IsDecoyed = true;
                    IsTracking = false;
                    return;
                }
            }
        }

        /// <summary>True when the assigned target is inside the seeker's field of view.</summary>
        public bool GetIsTargetWithinSeekerFOV()
        {
            return Target != null && IsInFieldOfView(Target.Position);
        }

        /// <summary>True when the target is in the field of view, within range and in line of sight.</summary>
        public bool GetIsTargetVisibleToSeeker(Target target)
        {
            return target != null && IsPointVisible(target.Position);
        }

        /// <summary>World rotation that points the nose straight at the target.</summary>
        public Quaternion RunPursuitGuidance()
        {
            return LookAt(Target.Position);
        }

        /// <summary>
        /// World rotation toward the intercept point: the target's position led by its velocity over
        /// the time to go, scaled by Proportionality / 3 (3 leads to the exact intercept).
        /// </summary>
        public Quaternion RunProportionalGuidance(Vector3 velocity)
        {
            if (GuidanceProperties.Navigation == Navigation.Pursuit)
            {
                return RunPursuitGuidance();
            }

            Vector3 toTarget = Target.Position - Transform.position;
            float closingSpeed = -Vector3.Dot(Target.Velocity - velocity, toTarget.normalized);
            float timeToGo = Mathf.Min(toTarget.magnitude / Mathf.Max(closingSpeed, 50f), 10f);
            Vector3 lead = Target.Velocity * timeToGo * (GuidanceProperties.Proportionality / 3f);
            return LookAt(Target.Position + lead);
        }

        private Quaternion LookAt(Vector3 point)
        {
            Vector3 direction = point - Transform.position;
            return direction.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(direction, Transform.up) : Transform.rotation;
        }

        private bool IsInFieldOfView(Vector3 point)
        {
            return Vector3.Angle(Transform.forward, point - Transform.position) <= GuidanceProperties.SeekerFOV * 0.5f;
        }

        private bool IsPointVisible(Vector3 point)
        {
            return IsInFieldOfView(point)
                && Vector3.Distance(point, Transform.position) <= GuidanceProperties.MaxRange
                && TerrainTools.HasLineOfSight(Transform.position, point, GuidanceProperties.MaxRange);
        }
    }
}
