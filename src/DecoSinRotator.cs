/*
 * Rocks the object back and forth around an axis, adding a sine-shaped angle to its starting local
 * rotation.
 */
using UnityEngine;

public class DecoSinRotator : DecoAnimator {
	public Vector3 axis;
	public float cycleDuration;
	public float angle;

	private float cycleOffset;
	private Vector3 startLocalRotation;

	protected override void onInitialize() {
		base.onInitialize();

		// Each instance gets a random phase in [0, 2π], so identical rotators started together
		// swing out of step.
		this.cycleOffset = Random.Range(0, Mathf.PI*2);
		this.startLocalRotation = this.transform.localEulerAngles;
	}

	protected override void applyAnimation() {
		// The swing reaches at most angle degrees per axis component, and one full period takes π
		// × cycleDuration seconds.
		this.transform.localRotation = Quaternion.Euler(this.axis * (Mathf.Sin((Time.time / this.cycleDuration) * 2f + this.cycleOffset) * this.angle) + this.startLocalRotation);
	}
}
