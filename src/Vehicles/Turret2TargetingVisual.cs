using System.Collections.Generic;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Vehicles {
/// <summary>
/// Scan for targets using a sphere overlap. Can target things that may not be visible,
/// unlike TargetingRadar which is line-of-sight dependent. This is typically used for
/// non-jet vehicles that don't have a radar.
/// </summary>
public class Turret2TargetingVisual : Turret2Targeting
{
	/// <summary>
	/// Static, so all instances share this buffer and each scan overwrites it.
	/// </summary>
	private static Collider[] FoundColliders = new Collider[64];

	/// <summary>
	/// All enemy targets found during active scanning.
	/// </summary>
	private List<Target> AllTargets;

	/// <summary>
	/// The subset of the 'AllTargets' targets that match the priority type.
	/// </summary>
	private List<Target> PriorityTargets;

	public Turret2TargetingVisual(Target ownship, VehicleTurretTargetingData data)
		: base(ownship, data)
	{
		AllTargets = new List<Target>();
		PriorityTargets = new List<Target>();
	}

	/// <summary>
	/// Picks a random targetable object, preferring the priority type, or returns null if nothing
	/// is in range. A target hit by several colliders is added once per collider, which weights the
	/// draw toward it.
	/// </summary>
	protected override Target FindNewTargetActive()
	{
		AllTargets.Clear();
		PriorityTargets.Clear();
		int colliderCount = GetAllCollidersInRange(ref FoundColliders);
		for (int i = 0; i < colliderCount; i++)
		{
			Target candidate = FoundColliders[i].GetComponentInParent<Target>();
			if (!IsTargetable(candidate))
			{
				continue;
			}
			if (candidate.TargetType == Data.PriorityType)
			{
				PriorityTargets.Add(candidate);
			}
			AllTargets.Add(candidate);
		}
		Target result = null;
		if (PriorityTargets.Count > 0)
		{
			result = PriorityTargets[UnityEngine.Random.Range(0, PriorityTargets.Count)];
		}
		else if (AllTargets.Count > 0)
		{
			result = AllTargets[UnityEngine.Random.Range(0, AllTargets.Count)];
		}
		return result;
	}

	/// <summary>
	/// Finds new targets trying to 'upgrade' from the current target (which will also be a priority)
	/// if a higher priority target is nearby and the current one moved far from us.
	/// </summary>
	protected override Target FindNewTargetPassive()
	{
		// Drops a target that has moved past MaxRange. While holding a non-priority target, it
		// rescans and switches to a random priority target if one is found.
		if (Target != null && UnityEngine.Vector3.Distance(Ownship.Position, Target.Position) > MaxRange)
		{
			ResetTargeting();
		}
		Target result = Target;
		if (Target != null && Target.TargetType != Data.PriorityType)
		{
			PriorityTargets.Clear();
			int colliderCount = GetAllCollidersInRange(ref FoundColliders);
			for (int i = 0; i < colliderCount; i++)
			{
				Target candidate = FoundColliders[i].GetComponentInParent<Target>();
				if (IsTargetable(candidate) && candidate.TargetType == Data.PriorityType)
				{
					PriorityTargets.Add(candidate);
				}
			}
			if (PriorityTargets.Count > 0)
			{
				result = PriorityTargets[UnityEngine.Random.Range(0, PriorityTargets.Count)];
			}
		}
		return result;
	}

	/// <summary>
	/// Both lists are nulled, so no scan can run after this.
	/// </summary>
	protected override void CleanUpReferences()
	{
		AllTargets.Clear();
		AllTargets = null;
		PriorityTargets.Clear();
		PriorityTargets = null;
	}
}
}
