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
			// Air is checked first, so a target counted as both air and anti-air becomes an
			// Aircraft track.
			if (Target.IsAirTarget(target.TargetType)) {
				this.TrackType = GameRadarTrackType.Aircraft;
			} else if (Target.IsAntiAir(target.TargetType)) {
				// SAM becomes a missile track; every other anti-air type becomes a gun track.
				this.TrackType = ((target.TargetType == TargetType.SAM) ? GameRadarTrackType.AntiAirMissile : GameRadarTrackType.AntiAirGun);
			} else {
				this.TrackType = GameRadarTrackType.Vehicle;
			}
		}

		public void SetPositionRelativeToPlayer(Vector3 targetPosition, Vector3 playerPosition, Vector3 playerForward, float playerHeading, float targetHeading, float displayRangeMeters, float displayScreenSize)
		{
			targetPosition.y = 0f;
			// The player frame has forward as screen up. playerForward must be non-zero.
			Matrix4x4 matrix4x = Matrix4x4.TRS(playerPosition, Quaternion.LookRotation(playerForward, Vector3.up), Vector3.one);
			Vector3 vector = matrix4x.inverse.MultiplyPoint(targetPosition);
			// Range 10000 m, screen 200: a target 5000 m ahead maps to y = 100.
			this.LocalScreenPosition = new Vector3(vector.x / displayRangeMeters * displayScreenSize, vector.z / displayRangeMeters * displayScreenSize, 0f);
			this.Heading = playerHeading - targetHeading;
		}

		public void SetBScopePositionRelativeToPlayer(Vector3 targetPosition, Vector3 targetForward, Vector3 playerPosition, Vector3 playerForward, float displayRangeMeters, float displayScreenSize, float radarFieldOfView)
		{
			targetPosition.y = 0f;
			Matrix4x4 matrix4x = Matrix4x4.TRS(playerPosition, Quaternion.LookRotation(playerForward, Vector3.up), Vector3.one);
			Vector3 vector = matrix4x.inverse.MultiplyPoint(targetPosition);
			vector.y = 0f;
			// Bearing runs from -180 to 180 and is positive to the player's right.
			float num = Vector3.SignedAngle(Vector3.forward, vector, Vector3.up);
			float num2 = vector.magnitude / displayRangeMeters * displayScreenSize;
			// Bearing 30 with field of view 60 and screen 200 gives x = 100. Range is on y.
			this.LocalScreenPosition = new Vector3(num / radarFieldOfView * displayScreenSize, num2, 0f);
			Vector3 normalized = (playerPosition - targetPosition).normalized;
			// The angle is taken against the line from target to player. Adding 180 makes the
			// result run from 0 to 360.
			float num3 = Vector3.SignedAngle(targetForward, normalized, Vector3.up) + 180f;
			this.Heading = num3;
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
