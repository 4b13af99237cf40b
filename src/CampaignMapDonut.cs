/*
 * Spins the object about its local up axis when it is clicked, in a random direction. The
 * tastyness flag ignores further clicks until the coroutine finishes; its time advances 0.9 per
 * second, so a spin lasts about 1.1 s.
 */
using UnityEngine;
using System;
using System.Collections;

public class CampaignMapDonut : MonoBehaviour {

	private bool tastyness;

	private int tastynessDirection;
	
	private float tastynessTime;

	private IEnumerator animateTastyness() {
		while (tastynessTime < 1f) {
			tastynessTime = Mathf.Clamp01(tastynessTime + Time.deltaTime * 0.9f);
			transform.localRotation *= Quaternion.Euler(Vector3.up * Mathfx.InOutBack(0f, 360 * tastynessDirection, tastynessTime, 1.70158f));
			yield return null;
		}
		tastyness = false;
	}
	
	private void OnMouseDown() {
		if (!tastyness) {
			tastyness = true;
			tastynessTime = 0f;
			tastynessDirection = UnityEngine.Random.value >= 0.5f ? 1 : -1;
			StartCoroutine(animateTastyness());
		}
	}

}
