/*
 * Rotates one Transform about its own axes at RotationSpeed per unit of time, scaled by the delta
 * passed to each Spin call.
 */
using System;
using UnityEngine;

namespace Falcon.Vehicles {
[Serializable]
public class SpinningPart
{
	public Transform Part;

	public Vector3 RotationSpeed;

	public SpinningPart(Transform spinningPart, Vector3 rotationSpeed)
	{
		Part = spinningPart;
		RotationSpeed = rotationSpeed;
	}

	public void Spin(float deltaTime)
	{
		Part.Rotate(RotationSpeed * deltaTime, Space.Self);
	}
}
}
