using UnityEngine;

/// <summary>
/// used to rotate the axis of a train with the correct distance
/// calculation of the wheelRadius: rotationRate = 2 / PI / wheelRadius * movingSpeed (*Time.deltaTime)
/// </summary>
[System.Serializable]
public struct DrivingAxisConfiguration
{
	public Transform axis;
	public Vector3 rotatesAround;
	/// <summary>
	/// Runtime-only and not saved, so it holds its default until code fills it at runtime.
	/// </summary>
	[System.NonSerialized]
	public Quaternion defaultLocalRotation;
	/// <summary>
	/// This is the divisor in the rotation rate, so it must not be zero. For example, radius 0.5 at
	/// speed 3 gives 2 / π / 0.5 * 3 ≈ 3.82.
	/// </summary>
	public float wheelRadius;
	[System.NonSerialized]
	public float totalRotation;
}
