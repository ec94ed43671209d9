/*
 * Chooses turret targets from a Radar's detections. The active search picks a random targetable
 * enemy, prefers the priority type, and locks it. The passive check keeps the current target until
 * the radar stops detecting it, or until an enemy of the priority type can replace a non-priority
 * target. Both modes rescan first. Cleanup deactivates the radar and nulls the radar and both
 * lists.
 */
using System.Collections.Generic;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Vehicles {
/// <summary>
/// Turret targeting component that gets data from a radar.
/// </summary>
public class Turret2TargetingRadar : Turret2Targeting
{
	private Radar Radar;

	private List<Target> AllTargets = new List<Target>();

	private List<Target> PriorityTargets = new List<Target>();

	public Turret2TargetingRadar(Target ownship, Radar radar, VehicleTurretTargetingData data)
		: base(ownship, data)
	{
		Radar = radar;
	}

	protected override Target FindNewTargetActive()
	{
		Radar.ScanForTargets();
		// With no detections, the method returns early, so the lists keep their contents from the
		// last scan and no lock is attempted.
		if (Radar.DetectedTargets.Count == 0)
		{
			return null;
		}
		AllTargets.Clear();
		foreach (Target detectedTarget in Radar.DetectedTargets)
		{
			if (IsEnemyCoalition(detectedTarget.Coalition) && IsTargetable(detectedTarget))
			{
				AllTargets.Add(detectedTarget);
			}
		}
		PriorityTargets.Clear();
		foreach (Target candidate in AllTargets)
		{
			if (candidate.TargetType == Data.PriorityType)
			{
				PriorityTargets.Add(candidate);
			}
		}
		Target target = null;
		if (AllTargets.Count > 0)
		{
			// A random priority target wins whenever one exists. For example, with 3 enemies of
			// which 1 is priority, that one is always chosen.
			target = ((PriorityTargets.Count <= 0) ? AllTargets[UnityEngine.Random.Range(0, AllTargets.Count)] : PriorityTargets[UnityEngine.Random.Range(0, PriorityTargets.Count)]);
		}
		if (target != null)
		{
			Radar.LockTarget(target, false);
		}
		return target;
	}

	/// <summary>
	/// Drops and unlocks the target once the radar no longer detects it. While the held target is
	/// non-priority, any detected, targetable enemy of the priority type replaces it and is locked.
	/// </summary>
	protected override Target FindNewTargetPassive()
	{
		Radar.ScanForTargets();
		if (Target != null && !Radar.IsTargetDetected(Target))
		{
			ResetTargeting();
			Radar.UnlockTarget();
		}
		// After a reset, Target is null, so the priority search below is skipped and this call
		// returns null.
		Target result = Target;
		PriorityTargets.Clear();
		if (Target != null && Target.TargetType != Data.PriorityType)
		{
			foreach (Target detectedTarget in Radar.DetectedTargets)
			{
				if (IsEnemyCoalition(detectedTarget.Coalition) && detectedTarget.TargetType == Data.PriorityType && IsTargetable(detectedTarget))
				{
					PriorityTargets.Add(detectedTarget);
				}
			}
		}
		if (PriorityTargets.Count > 0)
		{
			Target target = PriorityTargets[UnityEngine.Random.Range(0, PriorityTargets.Count)];
			Radar.LockTarget(target, false);
			result = target;
		}
		return result;
	}

	protected override void CleanUpReferences()
	{
		Radar.DeactivateRadar();
		// Once cleaned up, the radar and lists are null, so neither search may run again.
		Radar = null;
		PriorityTargets.Clear();
		PriorityTargets = null;
		AllTargets.Clear();
		AllTargets = null;
	}
}
}
