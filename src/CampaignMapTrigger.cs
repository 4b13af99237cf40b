using UnityEngine;
using System;
using System.Collections;

public class CampaignMapTrigger : MonoBehaviour {

	public ScenarioConnection connection;

	public UnlockType unlockType;
	
	public CaldavoEvent startSound;
	
	public CaldavoEvent stopSound;

	public GameObject plopParticlesGO;

	[HideInInspector]
	public float position;
	
	public AnimationType animationType;
	
	private bool hasBeenTriggered;

	/// <summary>
	/// Check if map connection should be triggered already on map start
	/// </summary>
	private void Awake() {
		// Untriggered pieces stay hidden and wait for the connection's unlock distance. Pieces
		// that are already unlocked show at once with no animation.
		if (!shouldBeTriggered()) {
			gameObject.SetActive(false);
			connection.OnUnlockDistanceChanged += onUnlockDistanceChanged;
		} else {
			hasBeenTriggered = true;
		}
	}

	/// <summary>
	/// Trigger the animation when the distance width done by camera reached the specified position
	/// </summary>
	/// <param name="distance"></param>
	private void onUnlockDistanceChanged(float distance) {
		if (distance > position) {
			trigger();
		}
	}

	private bool shouldBeTriggered() {
		switch (unlockType) {
			case UnlockType.CONNECTS_FROM:
				// The scenario that was just unlocked is left out so its piece plays the reveal
				// animation instead of showing at once.
				return connection.connectsFrom.isCompleted() && !connection.connectsFrom.scenarioGUID.Equals(CampaignProgress.Instance.getLastCompletedScenarioUnlockGUID());
			case UnlockType.CONNECTS_TO:
				// This compares connectsFrom's GUID, not connectsTo's, against the last unlock.
				return connection.connectsTo.isUnlocked() && !connection.connectsFrom.scenarioGUID.Equals(CampaignProgress.Instance.getLastCompletedScenarioUnlockGUID());
			default:
				return false;
		}
	}

	/// <summary>
	/// Select the correct animation type
	/// </summary>
	private void trigger() {
		// The hasBeenTriggered guard and the unsubscribe make the reveal happen only once.
		if (!hasBeenTriggered) {
			hasBeenTriggered = true;
			connection.OnUnlockDistanceChanged -= onUnlockDistanceChanged;
			gameObject.SetActive(true);
			startSound.playFlat(transform, true);

			switch (animationType) {
				case AnimationType.DROP:
					StartCoroutine(animateDrop());
					break;
				case AnimationType.GROW:
					StartCoroutine(animateGrow(Vector3.zero));
					break;
				case AnimationType.GROW_Y:
					StartCoroutine(animateGrow(new Vector3(1, 0, 1)));
					break;
				case AnimationType.ISLAND_RISE:
					StartCoroutine(animateIslandRise());
					break;
			}
		}
	}

	/// <summary>
	/// Animate fall of the island in Sine and Coserp animation curves, also plays a sound.
	/// </summary>
	private IEnumerator animateDrop() {

		// Scales up over 0.25 s, then falls 1 unit over 0.5 s. Unscaled time keeps it running when
		// the game is paused or slowed.
		Vector3 position = transform.position;
		float targetY = position.y;
		position.y += 1;
		float startY = position.y;
		transform.position = position;

		Vector3 startScale = Vector3.zero;
		Vector3 scale = startScale;
		Vector3 targetScale = transform.localScale;
		transform.localScale = scale;
		
		float t = 0f;
		
		while (t < 1f) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * (1 / 0.25f));
			scale = Mathfx.Sinerp(startScale, targetScale, t);
			transform.localScale = scale;
			yield return null;
		}
		
		t = 0f;
		
		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * (1 / 0.5f));
			position.y = Mathfx.Coserp(startY, targetY, t);
			transform.position = position;
			yield return null;
		}
		
		position.y = targetY;
		transform.position = position;

		if (plopParticlesGO != null) {
			GameObject plop = GameObject.Instantiate(plopParticlesGO);
			plop.transform.position = position;
		}

		stopSound.playFlat(transform, true);
	}

	/// <summary>
	/// Animates a simple scale animation from 0 to the originally specified scale in the scene.
	/// </summary>
	private IEnumerator animateGrow(Vector3 startScale) {

		float duration = 1f;

		Vector3 scale = startScale;
		Vector3 targetScale = transform.localScale;
		transform.localScale = scale;

		float t = 0f;

		while (t < 1f) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * (1 / duration));
			scale = Mathfx.Berp(startScale, targetScale, t);
			transform.localScale = scale;
			yield return null;
		}

		stopSound.playFlat(transform, true);
	}

	/// <summary>
	/// Animates the rise of a floating island
	/// </summary>
	/// <returns></returns>
	private IEnumerator animateIslandRise() {

		float duration = 3f;

		// disable floating movement
		CampaignMapFloatingIsland island = GetComponent<CampaignMapFloatingIsland>();
		// Bobbing is stopped and reset so the rise ends exactly at the island's resting height.
		island.enabled = false;
		island.startCycle();
		island.setPosition();

		Vector3 position = transform.position;
		float targetY = position.y;
		// Rises 10 units over 3 seconds.
		position.y -= 10;
		float startY = position.y;
		transform.position = position;

		float t = 0f;

		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * (1 / duration));
			position.y = outBackCubicInterpolation(startY, targetY, t);
			transform.position = position;
			yield return null;
		}

		island.enabled = true;
		stopSound.playFlat(transform, true);
	}

	/// <summary>
	/// Own ease-out interpolation with quintic easing
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <param name="t"></param>
	private float outBackCubicInterpolation(float a, float b, float t) {
		// Quintic ease-out: a + (b - a) * (1 + (t - 1)^5). This gives a at t = 0 and b at t = 1,
		// with no overshoot despite the name.
		float start = a;
		float change = b - a;
		float s = 1f;
		t--;
		return start + change * (s + t * t * t * t * t);
	}

	public enum AnimationType {

		// falling from sky
		DROP,

		// grow from 0 to transform value
		GROW,

		// grow from 0 to transform value in y axis
		GROW_Y,

		ISLAND_RISE

	}

    public enum UnlockType {

		// unlock animation shows if connection.connectsFrom is unlocked
		CONNECTS_FROM,

		// unlock animation shows if connection.connectsTo is unlocked
		CONNECTS_TO

    }
}
