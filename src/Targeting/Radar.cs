using System.Collections.Generic;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Targeting
{
    /// <summary>
    /// Radar data (JSON): the sensor's name, the model part it sits on, its ranges in metres and
    /// its field of view in degrees (full width).
    /// </summary>
    public class RadarData
    {
        public string Name = "";
        public string MountPoint = "";
        public float MaxRange = 20000f;
        public float EffectiveRange = 15000f;
        public float FieldOfView = 120f;
    }

    /// <summary>
    /// A search and track radar on an aircraft or vehicle. ScanForTargets refreshes the detected
    /// targets: every non-structure target within range, inside the field of view and in line of
    /// sight. One target can be locked. Active radars are listed for threat warning receivers.
    /// </summary>
    public class Radar
    {
        /// <summary>Every radar that is switched on.</summary>
        public static readonly List<Radar> ActiveRadars = new List<Radar>();

        /// <summary>The target carrying this radar.</summary>
        public Target OwnTarget { get; private set; }
        /// <summary>The antenna: its position and forward axis define the scan.</summary>
        public Transform Transform { get; private set; }
        /// <summary>The radar's data.</summary>
        public RadarData Data { get; private set; } = new RadarData();
        /// <summary>Targets found by the last scan.</summary>
        public List<Target> DetectedTargets { get; private set; } = new List<Target>();
        /// <summary>The locked target, or null.</summary>
        public Target LockedTarget { get; private set; }
        /// <summary>True while a target is locked.</summary>
        public bool IsLocked => LockedTarget != null;
        /// <summary>True while the radar is switched on.</summary>
        public bool IsActive { get; private set; }

        /// <summary>Creates a radar for owner on mount (the owner's transform when mount is null).</summary>
        public Radar(Target owner, Transform mount)
        {
            OwnTarget = owner;
            Transform = mount != null ? mount : owner.transform;
        }

        /// <summary>Applies the radar data.</summary>
        public void Initialize(RadarData data)
        {
            Data = data;
        }

        /// <summary>Switches the radar on or off; off clears the detections and the lock.</summary>
        public void SetActive(bool isActive)
        {
            IsActive = isActive;
            ActiveRadars.Remove(this);
            if (isActive)
            {
                ActiveRadars.Add(this);
            }
            else
            {
                DetectedTargets.Clear();
                UnlockTarget();
            }
        }

        /// <summary>Switches the radar off for good.</summary>
        public void DeactivateRadar()
        {
            SetActive(false);
        }

        /// <summary>Refreshes DetectedTargets from every target in the scene.</summary>
        public void ScanForTargets()
        {
            DetectedTargets.Clear();
            if (!IsActive || Transform == null)
            {
                return;
            }

            foreach (Target target in Object.FindObjectsOfType<Target>())
            {
                if (target != OwnTarget && target.TargetType != TargetType.Structure
                    && IsDetectable(target, Transform.position, Transform.forward, true))
                {
                    DetectedTargets.Add(target);
                }
            }
        }

        /// <summary>
        /// True when the target is alive, within MaxRange of from, inside the field of view around
        /// forward and, when checkLineOfSight is set, not hidden by the terrain.
        /// </summary>
        public bool IsDetectable(Target target, Vector3 from, Vector3 forward, bool checkLineOfSight)
        {
            if (target == null || target.IsDestroyed)
            {
                return false;
            }

            Vector3 toTarget = target.Position - from;
            return toTarget.magnitude <= Data.MaxRange
                && Vector3.Angle(forward, toTarget) <= Data.FieldOfView * 0.5f
                && (!checkLineOfSight || TerrainTools.HasLineOfSight(from, target.Position, Data.MaxRange));
        }

        /// <summary>True when the last scan found the target.</summary>
        public bool IsTargetDetected(Target target)
        {
            return target != null && DetectedTargets.Contains(target);
        }

        /// <summary>True when this radar is on and locked on the target.</summary>
        public bool IsTargetLocked(Target target)
        {
            return IsActive && target != null && LockedTarget == target;
        }

        /// <summary>Locks the target; with notify set the lock is logged.</summary>
        public void LockTarget(Target target, bool notify)
        {
            LockedTarget = target;
            if (notify && target != null)
            {
                Debug.Log($"{OwnTarget.name} locked {target.name}");
            }
        }

        /// <summary>Drops the lock.</summary>
        public void UnlockTarget()
        {
            LockedTarget = null;
        }
    }
}
