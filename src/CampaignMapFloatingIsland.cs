/*
 * Bobs the object along movement around its starting local position on a sine wave. A random phase
 * keeps instances out of step, and startCycle zeroes phase and time so that setPosition returns
 * the object to its start.
 */
using UnityEngine;

public class CampaignMapFloatingIsland : MonoBehaviour {

	public Vector3 movement = Vector3.up;

	public float cycleDuration;
	
	private Vector3 startPosition;
	
	private float cycleOffset;

	private float time;

	private void Awake() {
		startPosition = transform.localPosition;
		cycleOffset = Random.Range(0f, 2f * Mathf.PI);
		setPosition();
	}
	
	public void startCycle() {
		cycleOffset = 0;
		time = 0;
	}
	
	public void setPosition() {
		transform.localPosition = startPosition + movement * Mathf.Sin(time / cycleDuration * 2f + cycleOffset);
	}

	private void Update () {
		time += Time.deltaTime;
		setPosition();
	}
}
