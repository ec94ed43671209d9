/*
 * Holds one radar blip's display state: a track category picked from the target's type when it is
 * constructed, a screen position and heading written by either a plan-view or a B-scope projection
 * from player and target geometry, and flags that callers set directly. Both projections move the
 * target into the player's yaw-aligned frame before scaling by display range and screen size.
 */
using System;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Game2.UI
{
	[Serializable]
	public class GameRadarTrack
	{
		public GameRadarTrackType TrackType { get; private set; } = GameRadarTrackType.Vehicle;

		public bool IsEnemy { get { return !this.IsFriendly; } }

		public GameRadarTrack(Target target)
		{
			// Air targets win over anti-air checks; among anti-air, only SAM maps to missile,
			// anything else to gun.
			if (Target.IsAirTarget(target.TargetType)) {
				this.TrackType = GameRadarTrackType.Aircraft;
			} else if (Target.IsAntiAir(target.TargetType)) {
				this.TrackType = ((target.TargetType == TargetType.SAM) ? GameRadarTrackType.AntiAirMissile : GameRadarTrackType.AntiAirGun);
			} else {
				this.TrackType = GameRadarTrackType.Vehicle;
			}
		}

		public void SetPositionRelativeToPlayer(Vector3 targetPosition, Vector3 playerPosition, Vector3 playerForward, float playerHeading, float targetHeading, float displayRangeMeters, float displayScreenSize)
		{
			// Only the target is flattened; the player's height remains, but the local y this
			// leaves is never used.
			targetPosition.y = 0f;
			Matrix4x4 playerFrame = Matrix4x4.TRS(playerPosition, Quaternion.LookRotation(playerForward, Vector3.up), Vector3.one);
			Vector3 localPosition = playerFrame.inverse.MultiplyPoint(targetPosition);
			// Example: a target 500 m right and 1000 m ahead, range 2000, size 200 gives (50,
			// 100).
			this.LocalScreenPosition = new Vector3(localPosition.x / displayRangeMeters * displayScreenSize, localPosition.z / displayRangeMeters * displayScreenSize, 0f);
			this.Heading = playerHeading - targetHeading;
		}

		public void SetBScopePositionRelativeToPlayer(Vector3 targetPosition, Vector3 targetForward, Vector3 playerPosition, Vector3 playerForward, float displayRangeMeters, float displayScreenSize, float radarFieldOfView)
		{
			targetPosition.y = 0f;
			Matrix4x4 playerFrame = Matrix4x4.TRS(playerPosition, Quaternion.LookRotation(playerForward, Vector3.up), Vector3.one);
			Vector3 localPosition = playerFrame.inverse.MultiplyPoint(targetPosition);
			localPosition.y = 0f;
			// Bearing is in degrees from -180 to 180, positive to the right of the nose.
			float bearing = Vector3.SignedAngle(Vector3.forward, localPosition, Vector3.up);
			float screenRange = localPosition.magnitude / displayRangeMeters * displayScreenSize;
			// Example: 45° right at 1000 m, range 2000, size 200, FOV 90 gives (100, 100).
			this.LocalScreenPosition = new Vector3(bearing / radarFieldOfView * displayScreenSize, screenRange, 0f);
			Vector3 toPlayer = (playerPosition - targetPosition).normalized;
			this.Heading = Vector3.SignedAngle(targetForward, toPlayer, Vector3.up) + 180f;
		}

		public Vector3 LocalScreenPosition = Vector3.zero;

		public Vector3 Position = Vector3.zero;

		public float Heading;

		public bool IsImportant;

		public bool IsFriendly;

		public bool IsTracking;

		public bool IsLocked;

		public bool IsSelectable;

		public bool IsNextSelectable;
	}
}
