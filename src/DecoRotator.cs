/*
 * Spins the object around a chosen axis, using a phase taken from its world position.
 */
using UnityEngine;

public class DecoRotator : DecoAnimator {
	public Vector3 axis = Vector3.forward;
	public float speed;
	
	private float rotationOffset;

	protected override void onInitialize() {
		base.onInitialize();

		// Phase in seconds derived from world position, so copies placed apart turn at different
		// angles; e.g. (1, 0, 2) gives 1*2.5 + 0 + 2*2.5*9 = 47.5.
		this.rotationOffset = this.transform.position.x * 2.5f + this.transform.position.y + this.transform.position.z * 2.5f * 9f;
	}

	protected override void applyAnimation() {
		this.transform.localRotation = Quaternion.Euler(this.axis * (Time.time + this.rotationOffset) * this.speed);
	}
}
