/*
 * Bobs the object along the movement vector around the local position it had at initialization,
 * following a sine of time.
 */
using UnityEngine;

public class DecoSinMover : DecoAnimator {
	public Vector3 movement = Vector3.up;
	public float cycleDuration;

	private Vector3 startPosition;

	protected override void onInitialize() {
		base.onInitialize();

		this.startPosition = this.transform.localPosition;
	}

	protected override void applyAnimation() {
		// The sine argument grows by 2 each cycleDuration seconds, so one full swing takes π ×
		// cycleDuration seconds.
		this.transform.localPosition = this.startPosition + this.movement * Mathf.Sin((Time.time / this.cycleDuration) * 2f);
	}
}
