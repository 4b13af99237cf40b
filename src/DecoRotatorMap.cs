/*
 * Spins the object around an axis like the animator-based rotator, but as a standalone component:
 * the position-derived phase is set in Start, and pauseRotation holds the object at whatever angle
 * it last had.
 */
using UnityEngine;

public class DecoRotatorMap : MonoBehaviour {
	public Vector3 axis = Vector3.forward;
	public float speed;
	public bool pauseRotation;

	private float rotationOffset;

	void Start() {
		this.rotationOffset = this.transform.position.x * 2.5f + this.transform.position.y + this.transform.position.z * 2.5f * 9f;

		setRotation();
	}

	private void setRotation() {
		if (this.pauseRotation) {
			return;
		}

		this.transform.localRotation = Quaternion.Euler(this.axis * (Time.time + this.rotationOffset) * this.speed);
	}

	void Update() {
		setRotation();
	}
	
	/// <summary>
	/// Sets the angle at once when the object becomes visible, so it never shows a stale rotation
	/// before the next Update.
	/// </summary>
	void OnBecameVisible() {
		this.enabled = true;
		setRotation();
	}
}
