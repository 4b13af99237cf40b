/*
 * Plays the launch stage of a firework. createLaunchHandle builds a LaunchHandle, which works out
 * the launch velocity from the height and horizontal offset and the time it takes to reach the
 * top. execute is a coroutine: it creates a container object, plays the launch sound and spawns
 * the optional visualizers and smoke under it. It then moves the visualizers along the handle's
 * path once per frame until the top is reached, and may destroy the container at the end. Settings
 * scales the vertical part of the path, and abort stops and destroys the effects under the
 * assigned spawn transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.VFX;

public class FireworksLaunch : MonoBehaviour {
	[Tooltip("Height in spawn direction to animate launch indicator and instantiate explosion")]
	[Range(0, 30f)]
	public float launchHeight = 10f;

	public ParticleSystem launchSmokeEffectGO; //The particle effect played at spawn

	[Tooltip("Object that visualizes the current effect position after launch until the effect gets shown")]
	public FireworksLaunchVisualizer staticVisualizerGO;

	public bool canChangeColor1 => staticVisualizerGO != null && staticVisualizerGO.canChangeColor1;

	[Tooltip("Whether the user can add a launch visualizer")]
	public bool canAddLaunchVisualizer;
	
	[Tooltip("Horizontal offset to reach at launch height")]
	public Vector2 horizontalOffset;

	public CaldavoEvent launchSound;
	
	public bool isStationary;

	public IEnumerator execute(Transform spawn, LaunchHandle launchHandle, Transform parentTransform = null, bool destroyOnComplete = false) {
		GameObject fireworksObject = new GameObject("Fireworks Launch");
		// The container, and each child spawned below, takes the parent's layer; with no parent it
		// keeps the layer a new GameObject starts with.
		if (parentTransform != null) {
			fireworksObject.transform.parent = parentTransform;
			fireworksObject.layer = parentTransform.gameObject.layer;
		}
		fireworksObject.transform.position = spawn.position;
		
		launchSound.playFlat(spawn, true);

		FireworksLaunchVisualizer staticVisualizer = null;
		if (staticVisualizerGO != null) {
			staticVisualizer = Instantiate(staticVisualizerGO, fireworksObject.transform);
			staticVisualizer.transform.position = spawn.position;
			staticVisualizer.transform.forward = launchHandle.launchVelocityVector.normalized;
			staticVisualizer.setLifetime(launchHandle.timeToReachTop);
			staticVisualizer.setColor1(launchHandle.fireworksSettings.color1);
			staticVisualizer.gameObject.layer = fireworksObject.layer;
		}

		if (launchSmokeEffectGO != null) {
			var effect = Instantiate(launchSmokeEffectGO, fireworksObject.transform);
			effect.transform.position = spawn.position + Vector3.up * 0.27f;
			effect.transform.forward = launchHandle.launchVelocityVector.normalized;
			effect.gameObject.layer = fireworksObject.layer;
		}
		
		FireworksLaunchVisualizer launchVisualizer = null;
		if (launchHandle.fireworksSettings.launchVisualizer != null) {
			launchVisualizer = Instantiate(launchHandle.fireworksSettings.launchVisualizer, fireworksObject.transform);
			launchVisualizer.setLifetime(launchHandle.timeToReachTop);
			launchVisualizer.setColor1(launchHandle.fireworksSettings.color1);
			launchVisualizer.gameObject.layer = fireworksObject.layer;
		}
		
		if (staticVisualizer != null || launchVisualizer != null) {
			Vector3 lastPosition = spawn.TransformPoint(Vector3.zero);
			var positionVelocity = new Vector3();
			//Animate the visualizers along the launch path
			IEnumerator<LaunchHandle.PositionInfo> positions = launchHandle.yieldPositionsOverTime();
			while (positions.MoveNext()) {
				// Movement since the last frame divided by the frame time gives a velocity, used
				// only to turn the static visualizer.
				positionVelocity = positions.Current.value - lastPosition;
				positionVelocity = positionVelocity / Time.deltaTime;
				if (staticVisualizer != null) {
					staticVisualizer.transform.position = positions.Current.value;
					
					// Tiny movements are skipped, so the visualizer keeps its last heading instead
					// of being pointed along a near-zero vector.
					if (positionVelocity.sqrMagnitude > 1.0000001e-06f) {
						staticVisualizer.transform.forward = positionVelocity.normalized;
					}
				}
				
				if (launchVisualizer != null) {
					launchVisualizer.transform.position = positions.Current.value;
				}
				if (!positions.Current.isLast) {
					yield return null;
				}

				lastPosition = positions.Current.value;
			}
			staticVisualizer?.onTopReached();
			launchVisualizer?.onTopReached();
		}
		else{
			// With neither visualizer there is nothing to move, so the coroutine only waits out
			// the time to the top.
			yield return new WaitForSeconds(launchHandle.timeToReachTop);
		}
			

		if (destroyOnComplete) {
			// Destroy is meant for play mode, so in the editor the container is removed with
			// DestroyImmediate.
			if (Application.isPlaying) {
				Destroy(fireworksObject);
			}
			else {
				DestroyImmediate(fireworksObject);
			}
		}
	}

	public LaunchHandle createLaunchHandle(Transform spawn, Fireworks.Settings fireworksSettings, Settings launchSettings) {
		return new LaunchHandle(this, spawn, launchSettings, fireworksSettings);
	}
	
	/// <summary>
	/// Time to the top is (sqrt(2·g·h) + g·fixedDeltaTime/2) / g, rounded to tenths. Taking GRAVITY
	/// as 10, with h 5 and a 0.02 step: (10 + 0.1) / 10 = 1.01, which rounds to 1.0.
	/// </summary>
	public static float calculateDuration(float height) {
		return Mathf.Round((Mathf.Sqrt(2 * Global.GRAVITY * height) + Global.GRAVITY * Time.fixedDeltaTime / 2) / Global.GRAVITY * 10f) / 10f;
	}

	public class LaunchHandle {
		private Vector3 launchPosition;
		private FireworksLaunch launch;
		
		public float launchVelocity { get; private set; }
		public float launchAngle { get; private set; }
		public float timeToReachTop { get; private set; }
		public Vector3 launchVelocityVector { get; private set; }
		
		public Fireworks.Settings fireworksSettings { get; private set; }
		public Settings launchSettings { get; private set;}
		public Transform spawnTransform { get; private set; }

		private MHandle mHandle;

		public LaunchHandle(FireworksLaunch launch, Transform spawn, Settings launchSettings, Fireworks.Settings fireworksSettings = null) {
			this.launch = launch;
			this.launchSettings = launchSettings;
			this.fireworksSettings = fireworksSettings;
			
			// Per-firework settings override the component's height and supply the offset; without
			// them the offset is zero.
			float launchHeight = fireworksSettings != null ? fireworksSettings.launchHeight : launch.launchHeight;
			Vector2 launchOffset = fireworksSettings != null ? fireworksSettings.launchOffset : Vector2.zero;
			
			launchPosition = spawn.position;
			if (launchHeight > 0) {
				float m_v = Mathf.Sqrt(2 * Global.GRAVITY * launchHeight) + Global.GRAVITY * Time.fixedDeltaTime / 2;
				timeToReachTop = calculateDuration(launchHeight);
				// Horizontal speed is the offset divided by the time to the top, so the path has
				// drifted by exactly the offset when it gets there; the vertical speed m_v matches
				// the numerator in calculateDuration.
				launchVelocityVector = Vector3.up * m_v + Vector3.right * launchOffset.x / timeToReachTop + Vector3.forward * launchOffset.y / timeToReachTop;
				launchVelocity = launchVelocityVector.magnitude;
				// Elevation above the horizontal: 90 for a straight-up launch, lower as the offset
				// grows.
				launchAngle = 90 - Vector3.Angle(Vector3.up, launchVelocityVector.normalized);
			}
			else {
				// A zero or negative height gives a launch that does not move and takes no time to
				// reach the top.
				launchAngle = 0;
				launchVelocity = 0;
				timeToReachTop = 0;
				launchVelocityVector = Vector2.zero;
			}
		}

		public void assignSpawnTransform(Transform transform) {
			this.spawnTransform = transform;
		}

		public Vector3 calculateDisplacement(float time) {
			Vector3 displacement = Vector3.Scale(launchVelocityVector * time, new Vector3(1f, 0f, 1f));
			if (launch.isStationary) {
				return displacement;
			}
			
			// Projectile height is vy·t − g·t²/2, multiplied by verticalScale; a
			// default-constructed Settings has verticalScale 0 and flattens the path, while
			// Settings.Default uses 1.
			var upwardsDisplacement = launchVelocityVector.y * time - Global.GRAVITY / 2 * time * time;
			return displacement + Vector3.up * upwardsDisplacement * launchSettings.verticalScale;
		}

		public IEnumerator<PositionInfo> yieldPositionsOverTime() {
			// Time advances by the current Time.deltaTime on each MoveNext, so a caller that steps
			// once per frame gets one sample per frame; a zero time to the top yields nothing.
			for (float time = 0; time < timeToReachTop; time += Time.deltaTime) {
				yield return new PositionInfo() {
					value = launchPosition + calculateDisplacement(Mathf.Min(time, timeToReachTop)),
					isLast = time >= timeToReachTop
				};
			}
		}

		public Vector3 calculateEndPosition() {
			return launchPosition + calculateDisplacement(timeToReachTop);
		}

		public void attachMHandle(MHandle mHandle) {
			this.mHandle = mHandle;
		}
		
		/// <summary>
		/// Needs assignSpawnTransform first. It stops the effects, then destroys the spawn object
		/// after the explosion's stop duration when that is positive, and at once otherwise.
		/// </summary>
		public void abort() {
			foreach (var effect in spawnTransform.GetComponentsInChildren<VisualEffect>()) {
				effect.Stop();
			}

			var explosion = fireworksSettings.fireworks.getExplosion();
			if (explosion != null && explosion.effectStopDuration > 0) {
				Destroy(spawnTransform.gameObject, explosion.effectStopDuration);
			}
			else {
				Destroy(spawnTransform.gameObject);
			}

			mHandle?.Stop();
		}

		public struct PositionInfo {
			public Vector3 value;
			public bool isLast;
		}
	}

	public struct Settings {
		public float verticalScale;
		
		public static Settings Default = new Settings() {
			verticalScale = 1f
		};
	}
}
