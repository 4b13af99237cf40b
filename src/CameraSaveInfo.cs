/*
 * Serializable camera state: position, rotation, map-view flag, zoom and the stored Y rotations of
 * both map-view cameras.
 */
using UnityEngine;

public class CameraSaveInfo : SerializedRawObject {

	[Serialized]
	public Vector3 position;

	[Serialized]
	public Quaternion rotation;

	[Serialized]
	public bool mapView;

	[Serialized]
	public float zoom;

	[Serialized]
	public float mapViewRegularCameraYRotation;

	[Serialized]
	public float mapViewMapCameraYRotation;

}
