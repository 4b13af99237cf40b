using UnityEngine;

/// <summary>
/// Faces along the camera's forward direction, not toward its position, so all billboards stay
/// parallel to the view plane.
/// </summary>
public class CameraFacingBillboard : MonoBehaviour {
	
	void LateUpdate () {
		Camera cam = Camera.main;
		if (cam == null) {
			return;
		}

		//rotate normally, but correct the up vector to match up with the camera's world space up
		//up is adjusted for tilt shift
		transform.LookAt(transform.position + cam.transform.rotation * Vector3.forward, cam.transform.rotation * Vector3.up);
	}
}
