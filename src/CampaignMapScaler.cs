using UnityEngine;
using System;

/// <summary>
/// Animates scale between 2 defined Scalefrom start scale to define end scale with ping/pong effect
/// </summary>
public class CampaignMapScaler : MonoBehaviour {

	public Vector3 toScale;

	public float cycleDuration;

	private Vector3 fromScale;

	private float cycleOffset;

	private void Start() {
		fromScale = transform.localScale;
		cycleOffset = UnityEngine.Random.Range(0f, 2f * (float) Math.PI);
		setScale();
		// The scaler starts disabled and only runs once the renderer reports it is visible.
		OnBecameInvisible();
	}

	/// <summary>
	/// Resize transform of object to fit toScale
	/// </summary>
	private void setScale() {
		// The sine is mapped from -1..1 to 0..1, so scale moves between the start scale and
		// toScale, with a full cycle every pi * cycleDuration seconds.
		transform.localScale = Vector3.Lerp(fromScale, toScale, ((float) Math.Sin(Time.time / cycleDuration * 2f + cycleOffset) + 1f) / 2f);
	}
	
	// Update is called once per frame
	void Update () {
		setScale();	
	}

	private void OnBecameVisible() {
		enabled = true;
		setScale();
	}

	private void OnBecameInvisible() {
		enabled = false;
	}
}
