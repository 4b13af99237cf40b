/*
 * Hides the main camera controller and mounts this camera in a free seat of the ride's first
 * train.
 */
using UnityEngine;

public class AttractionCameraController : MonoBehaviour
{
	void OnEnable()
	{
		CullingGroupManager.Instance.setTargetCamera(Camera.main);
	}
	
	public void attachToRide(Attraction attraction)
	{
		GameController.Instance.cameraController.gameObject.SetActive(false);
		gameObject.SetActive(true);
		
		// Expects a TrackedRide with at least one train; only trains[0] is searched for a seat.
		Seat seat = (attraction as TrackedRide).Track.trains[0].getFreeSeat();
		transform.parent = seat.transform;
		transform.localPosition = new Vector3(0, 0.4f, 0);
		transform.localRotation = Quaternion.identity;
	}
}
