using UnityEngine;

/// <summary>
/// Copies the main camera's pose and lens settings every frame so world-space UI lines up with the
/// scene and draws over it. The last instance to wake becomes Instance.
/// </summary>
public class CameraControllerWorldSpaceUI : MonoBehaviour {

	private Camera worldSpaceCamera;
	public static CameraControllerWorldSpaceUI Instance;

	private void Awake () {
		if (Instance != null) {
			Debug.LogError("There already is an existing CameraControllerWorldSpaceUI instance!");
		}

		Instance = this;

		worldSpaceCamera = GetComponent<Camera>();

		//camera should be rendered after the main camera
		worldSpaceCamera.depth = Camera.main.depth+1;

		//all objects should start as disabled
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs in LateUpdate so it copies the main camera after that camera has moved this frame.
	/// </summary>
	private void LateUpdate () {
		Camera mainCam = Camera.main;
		transform.position = mainCam.transform.position;
		transform.rotation = mainCam.transform.rotation;
		
		//some values should be copied independently to have the main camera's behaviour
		worldSpaceCamera.fieldOfView = Camera.main.fieldOfView;
		worldSpaceCamera.farClipPlane = Camera.main.farClipPlane;
		worldSpaceCamera.nearClipPlane = Camera.main.nearClipPlane;
	}
}
