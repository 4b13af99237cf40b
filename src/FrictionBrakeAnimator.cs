/*
 * Animates two brake pads along local x. They move to zero when a train's first car enters the
 * segment and back out by closeDistance when its last car leaves. setBrakeGameObjects must run
 * first, since it stores the pads, offsets them to the closed position and subscribes to the
 * segment's car events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class FrictionBrakeAnimator : MonoBehaviour {
	const float closeDistance = 0.013f;

	GameObject leftBrake;
	GameObject rightBrake;

	bool closed = true;
	public void setBrakeGameObjects(TrackSegment4 trackSegment, GameObject leftBrake, GameObject rightBrake) {
		this.leftBrake = leftBrake;
		this.rightBrake = rightBrake;
		leftBrake.transform.Translate(-closeDistance, 0, 0);
		rightBrake.transform.Translate(closeDistance, 0, 0);
		trackSegment.OnCarEnters += onCarEnters;
		trackSegment.OnCarLeaves += onCarLeaves;
	}

	public void onCarEnters(Train train, int carNumber) {
		if (carNumber == 0) {
			if (closed) {
				// Cancelling the running animation keeps two coroutines from moving the pads at
				// once.
				StopAllCoroutines();
				StartCoroutine(animateDistance(0));
			}
			closed = false;
		}
	}

	public void onCarLeaves(Train train, int carNumber) {
		if (carNumber == train.cars.Count - 1) {
			if (!closed) {
				StopAllCoroutines();
				StartCoroutine(animateDistance(closeDistance));
			}
			closed = true;
		}
	}

	IEnumerator animateDistance(float distance) {
		if (leftBrake == null || rightBrake == null) {
			yield break;
		}

		Vector3 leftBrakePosition = leftBrake.transform.localPosition;
		Vector3 rightBrakePosition = rightBrake.transform.localPosition;
		float t = 0;
		while (t < 1) {
			// t reaches 1 after about 0.2 seconds; lerping from the already-moved position each
			// frame eases the motion out.
			t = Mathf.Clamp01(t + Time.deltaTime * 5f);
			leftBrakePosition.x = Mathf.Lerp(leftBrakePosition.x, -distance, t);
			rightBrakePosition.x = Mathf.Lerp(rightBrakePosition.x, distance, t);
			leftBrake.transform.localPosition = leftBrakePosition;
			rightBrake.transform.localPosition = rightBrakePosition;
			yield return null;
		}
	}
}
