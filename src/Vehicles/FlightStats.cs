/*
 * Holds a per-step snapshot of a vehicle's flight data, which UpdateFlightStats fills from its
 * Transform, its Rigidbody and an optional wind Environment. Readers see the values from the last
 * call only, so the method must run each step before those values are read. PitchGSmooth carries
 * over between calls, so skipping calls changes how it is smoothed.
 */
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;

namespace Falcon.Vehicles {
public class FlightStats
{
	public Vector3 Position = Vector3.zero;

	public Vector3 Velocity = Vector3.zero;

	public Vector3 VelocityRelativeToWind = Vector3.zero;

	public Vector3 AngularVelocity = Vector3.zero;

	public Vector3 AngularVelocityDegrees = Vector3.zero;

	public Vector3 LocalAngularVelocity = Vector3.zero;

	public Vector3 LocalAngularVelocityDegrees = Vector3.zero;

	public Vector3 LocalVelocity = Vector3.zero;

	public Vector3 LocalVelocityRelativeToWind = Vector3.zero;

	public Vector3 Forward = Vector3.zero;

	public Vector3 Up = Vector3.zero;

	public Vector3 Right = Vector3.zero;

	public Vector3 EulerAngles = Vector3.zero;

	public float PitchG;

	public float PitchGSmooth;

	public float Altitude;

	public float AltitudeAGL;

	public float AltitudeFeet;

	public float AltitudeFeetAGL;

	public float Mach;

	public float AngleOfAttack;

	public float Speed;

	public float IndicatedAirspeed;

	public float IndicatedAirspeedKnots;

	public float TrueAirspeed;

	public float TrueAirspeedKnots;

	public float GroundSpeed;

	public float GroundSpeedKnots;

	public bool IsParked;

	public void UpdateFlightStats(Transform transform, Rigidbody rigidbody, Environment environment, float deltaTime)
	{
		Position = transform.position;
		// World positions are shifted by the floating origin, so its total offset is added back to
		// get the true altitude. For example, y = 200 with an offset of 5000 gives 5200 m.
		Altitude = Position.y + FloatingOrigin.TotalOffset.y;
		AltitudeFeet = Altitude * Constants.Units.MetersToFeet;
		// Height above ground is measured from the terrain at the current position, independently
		// of Altitude.
		AltitudeAGL = TerrainTools.GetHeightAboveTerrainAtPosition(Position);
		AltitudeFeetAGL = AltitudeAGL * Constants.Units.MetersToFeet;
		Forward = transform.forward;
		Up = transform.up;
		Right = transform.right;
		EulerAngles = transform.eulerAngles;
		Velocity = rigidbody.velocity;
		Speed = Velocity.magnitude;
		// With no environment, the air is treated as still, so airspeed becomes the velocity along
		// the nose.
		Vector3 windVelocityMS = ((environment != null) ? environment.WindVelocityMS : Vector3.zero);
		Vector3 localAirVelocity = transform.InverseTransformDirection(Velocity - windVelocityMS);
		// True airspeed keeps only the forward (local z) part of the air-relative velocity.
		// Sideslip and climb do not add to it, and moving backward through the air gives a
		// negative value.
		TrueAirspeed = localAirVelocity.z;
		TrueAirspeedKnots = TrueAirspeed * Constants.Units.MetersPerSecondToKnots;
		IndicatedAirspeed = TrueAirspeed * Constants.Atmosphere.TASToIASAtAltitudeMeters(Altitude);
		IndicatedAirspeedKnots = IndicatedAirspeed * Constants.Units.MetersPerSecondToKnots;
		VelocityRelativeToWind = Velocity - windVelocityMS;
		LocalVelocity = transform.InverseTransformDirection(Velocity);
		LocalVelocityRelativeToWind = transform.InverseTransformDirection(VelocityRelativeToWind);
		// Vertical motion is dropped, so climbing straight up at 50 m/s gives a ground speed of 0.
		GroundSpeed = new Vector3(Velocity.x, 0f, Velocity.z).magnitude;
		GroundSpeedKnots = GroundSpeed * Constants.Units.MetersPerSecondToKnots;
		AngularVelocity = rigidbody.angularVelocity;
		AngularVelocityDegrees = AngularVelocity * Mathf.Rad2Deg;
		LocalAngularVelocity = transform.InverseTransformDirection(AngularVelocity);
		LocalAngularVelocityDegrees = LocalAngularVelocity * Mathf.Rad2Deg;
		// Both values are in knots, so the unit cancels, and Mach takes the sign of TrueAirspeed.
		Mach = TrueAirspeedKnots / Constants.Atmosphere.SpeedOfSoundKtAtAltitudeMeters(Altitude);
		// Removing the sideways part measures angle of attack in the pitch plane only. It is
		// positive with the nose above the flight path, where the airflow has a negative local
		// vertical component, and zero counts as positive.
		Vector3 localVelocityRelativeToWind = LocalVelocityRelativeToWind;
		localVelocityRelativeToWind.x = 0f;
		AngleOfAttack = Vector3.Angle(Vector3.forward, localVelocityRelativeToWind) * Mathf.Sign(-localVelocityRelativeToWind.y);
		PitchG = FlightCalculator.CalculatePitchG(transform, rigidbody);
		// The smoothed value eases from its previous value toward the instant PitchG, so it lags
		// short spikes.
		PitchGSmooth = SmoothDamp.Move(PitchGSmooth, PitchG, 10f, deltaTime);
	}
}
}
