/*
 * Plays a Timeline on the bonus root before the marker scales in. Awake rewinds the director to
 * its first frame. Start jumps to the last frame when the marker is unlocked and the reveal is
 * already recorded, so the reveal plays only once. beforeMarkerAppear records and saves the
 * reveal, shakes the camera, and waits until playback stops.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public class ScenarioMarkerBonus1RevealAnimation : ScenarioMarkerUnlockAnimation {
	public GameObject bonus1Root;

	private PlayableDirector director;

	private void Awake() {
		director = bonus1Root.GetComponentInChildren<PlayableDirector>();
		director.time = 0;
		director.Evaluate();
	}

	private void Start() {
		if (GetComponent<ScenarioMarker>().isUnlocked() && CampaignProgress.Instance.bonus1Revealed) {
			director.time = director.duration;
		}
		director.Evaluate();
	}

	public override IEnumerator beforeMarkerAppear() {
		CampaignProgress.Instance.bonus1Revealed = true;
		CampaignProgress.Instance.save();

		CampaignMapController.Instance.campaignMap.cameraController.shake(6f, 0.05f);
		director.Play();
		while (director.state == PlayState.Playing) {
			yield return null;
		}
	}
}
