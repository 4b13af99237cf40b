/*
 * Base for campaign map scenes: Start registers the map with CampaignMapController, and Initialize
 * collects the ScenarioMarker children and takes the last completed and unlocked scenario GUIDs
 * from CampaignProgress. Subclasses supply the reveal and transition coroutines and may override
 * the camera focus, unlock pacing, music and ambiance hooks. The marker lookups and
 * rightmost-marker helpers scan the array Initialize fills, so they need it to have run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class CampaignMapAbstract : MonoBehaviour {

	public CameraControllerCampaignMap cameraController;

	[SerializeField]
	protected CaldavoEvent backgroundMusic;
	
	[SerializeField]
	protected CaldavoEvent ambiance;
	
	public CaldavoEvent newPathSound;

	public string lastCompletedScenarioGUID { get; private set; }
	public string lastUnlockedScenarioGUID { get; private set; }

	public float revealOffset { get; protected set; } = 3.5f;

	protected ScenarioMarker[] scenarioMarkers;

	//called when a scenario is completed and unlocked for the first time
	public abstract IEnumerator animateScenarioMarkerReveal (ScenarioMarker rightmostVisibleMarker);

	public abstract IEnumerator animateTransitionOut ();
	public abstract IEnumerator animateTransitionIn ();

	protected virtual void Awake () {

	}

	/// <summary>
	/// Settings are notified before the map registers itself with the controller.
	/// </summary>
	private void Start () {
		Settings.Instance.onStartGame();
		CampaignMapController.Instance.onCampaignMapLoaded(this);
	}

	public virtual void Initialize () {
		scenarioMarkers = GetComponentsInChildren<ScenarioMarker>();

		lastCompletedScenarioGUID = CampaignProgress.Instance.getAndClearLastCompletedScenarioGUID();
		lastUnlockedScenarioGUID = CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID();

		foreach (ScenarioMarker sm in scenarioMarkers) {
			// Connections of every completed marker are set unlocked at once, except for the
			// marker matching lastUnlockedScenarioGUID, whose outgoing connections are left as
			// they are here.
			if (sm.scenarioGUID != lastUnlockedScenarioGUID && CampaignProgress.Instance.isScenarioCompleted(sm.scenarioGUID)) {
				//unlock connections from this one's children
				foreach (ScenarioConnection connection in sm.outgoingConnections) {
					connection.setUnlocked();
				}
			}
		}
	}

	public virtual void onTokenCountChanged () {
		
	}


	public virtual void onStartPlaying (bool fromSplash) {

	}

	public virtual void cameraFocusOnInitialScenarioMarker (ScenarioMarker scenarioMarker) {
		// Example: with revealOffset 3.5 a marker at x = 10 targets x = 13.5, and the camera only
		// jumps if that point lies in the outer 20% of the viewport on either side.
		cameraController.setToIfOutsideScreenBounds(scenarioMarker.transform.position + (Vector3.right * revealOffset));
	}

	public virtual void cameraFocusOnInitialScenarioMarkerAfterUnlocking (ScenarioMarker scenarioMarker) {
		// Both sides are checked in order, 3.5 left and then 5.5 right of the marker; each call
		// works from the position the previous one left, so the second move has the last word.
		cameraController.setToIfOutsideScreenBounds(scenarioMarker.transform.position - (Vector3.right * revealOffset));
		cameraController.setToIfOutsideScreenBounds(scenarioMarker.transform.position + (Vector3.right * (revealOffset+2)));
	}

	//called when a new scenario connection is animated in.
	public virtual void cameraFocusScenarioConnectionUnlockPosition (Vector3 position) {
		cameraController.setToIfOutsideScreenBounds(position + (Vector3.right * revealOffset));
	}

	public virtual float advanceScenarioConnectionUnlockPosition (float currentPosition, float length) {
		// Advances two units per unscaled second, clamped to 0..length; at 60 fps each call adds
		// about 0.033.
		return Mathf.Clamp(currentPosition + Time.unscaledDeltaTime * 2, 0, length);
	}

	public virtual IEnumerator animateOnScenarioConnectionUnlockComplete(ScenarioMarker scenarioMarker, Vector3 unlockPosition) {
		yield return null;
	}

	public virtual CaldavoEvent getBackgroundMusic() {
		return backgroundMusic;
	}

	public virtual CaldavoEvent getAmbiance () {
		return ambiance;
	}

	/// <summary>
	/// Linear search that returns null when no marker carries the GUID.
	/// </summary>
	public ScenarioMarker getScenarioMarker (string scenarioGUID) {
		foreach (ScenarioMarker sm in scenarioMarkers) {
			if (sm.scenarioGUID.Equals(scenarioGUID)) {
				return sm;
			}
		}
		return null;
	}

	private ScenarioMarker getRightmostUnlockedScenarioMarker (string exceptGUID = null) {
		// Falls back to the first marker when none qualifies; since rightMostX starts at 0,
		// completed markers at x <= 0 are never picked, and an empty array throws here.
		ScenarioMarker rightmostMarker = scenarioMarkers[0];
		float rightMostX = 0;
		foreach (ScenarioMarker sm in scenarioMarkers) {
			if (CampaignProgress.Instance.isScenarioCompleted(sm.scenarioGUID) && !sm.scenarioGUID.Equals(exceptGUID) && sm.transform.position.x > rightMostX) {
				rightMostX = sm.transform.position.x;
				rightmostMarker = sm;
			}
		}
		return rightmostMarker;
	}

	public ScenarioMarker getRightmostVisibleScenarioMarker (string exceptGUID = null) {
		ScenarioMarker rightmostMarker = scenarioMarkers[0];
		float rightMostX = 0;
		foreach (ScenarioMarker sm in scenarioMarkers) {
			if (CampaignProgress.Instance.isScenarioCompleted(sm.scenarioGUID) && !sm.scenarioGUID.Equals(exceptGUID)) {
				
				// Each completed marker contributes its rightmost outgoing target, or itself when
				// no target lies right of x = 0.
				ScenarioMarker rightmostChild = getRightmostChildOf(sm);
				if (rightmostChild != null && rightmostChild.transform.position.x > rightMostX) {
					rightMostX = rightmostChild.transform.position.x;
					rightmostMarker = rightmostChild;
				}
			}
		}
		return rightmostMarker;
	}

	public float getRightmostUnlockedScenarioMarkerPosition (string exceptGUID = null) {
		ScenarioMarker rightmostUnlocked = getRightmostUnlockedScenarioMarker(exceptGUID);
		if (rightmostUnlocked != null) {
			return rightmostUnlocked.transform.position.x;
		}
		return 0;
	}
	
	private ScenarioMarker getRightmostChildOf (ScenarioMarker rootScenarioMarker, string exceptGUID = null) {
		ScenarioMarker rightmostChild = rootScenarioMarker;
		// Only targets right of x = 0 whose GUID differs from exceptGUID are considered.
		float rightMostX = 0;
		foreach (ScenarioConnection connection in rootScenarioMarker.outgoingConnections) {
			if (connection.connectsTo.transform.position.x > rightMostX && !connection.connectsTo.scenarioGUID.Equals(exceptGUID)) {
				rightMostX = connection.connectsTo.transform.position.x;
				rightmostChild = connection.connectsTo;
			}
		}
		return rightmostChild;
	}
	
}
