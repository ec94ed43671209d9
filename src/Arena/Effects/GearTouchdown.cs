/*
 * Plays the touchdown particles on the frame a wheel goes from airborne to grounded. It fires only
 * on hard ground, with the wheel turning under 15 RPM and moving faster than 25 units per second
 * (a sqrMagnitude of 625).
 */
using UnityEngine;
using Falcon;
using Falcon.Vehicles;

namespace Arena.Effects
{
	public class GearTouchdown : MonoBehaviour
	{
		[Header("References")]
		[SerializeField] private FreeWheel wheel;
		[SerializeField] private ParticleSystem touchdownFX;
		[SerializeField] private Falcon.World.MaterialLibrary materialLibrary;

		private bool groundedLastFrame = false;

		private void Update()
		{
			if ( wheel.IsGrounded != groundedLastFrame )
			{
				if ( wheel.IsGrounded && materialLibrary.IsHard( wheel.GroundedMaterial ) && Mathf.Abs( wheel.RPM ) < 15f )
				{
					if ( wheel.WheelVelocity.sqrMagnitude > 625f && !touchdownFX.isPlaying )
					{
						touchdownFX.Play();
					}
				}
			}

			// This is updated every frame, not only on a change, so that each comparison is
			// against the previous frame's contact state.
			groundedLastFrame = wheel.IsGrounded;
		}
	}
}
