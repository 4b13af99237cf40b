using UnityEngine;
using System.Collections;

/// <summary>
/// Squash and bounce on click. For the first 20% of the duration, the scale shrinks by effectAxis
/// times startScale; the rest springs back. With 0.5 s that is a 0.1 s squash and a 0.4 s recovery.
/// </summary>
public class CampaignMapBerpEffect : MonoBehaviour {

	public float duration = 0.5f;
	public Vector3 effectAxis = Vector3.one;

	private Vector3 startScale;

	private float time; //additional time to the coroutine animation, so that it can properly restart when being clicked again.
	private int clicks; //counts amount of click coroutines. since clicking can be spammed, a coroutine will quit once the count of clicks has been incremented.

	private void Awake () {
		startScale = transform.localScale;
	}

	private IEnumerator animateClick () {
		//store local copy, so that the coroutines can be replaced.
		int click = clicks;

		while (time < 1) {
			//quit coroutine once clicked again.
			if (clicks != click) {
				break;
			}

			time = Mathf.Clamp01(time + Time.deltaTime * (1.0f/duration));
			if (time < 0.2f)
			{
				transform.localScale = (startScale)-(Vector3.Scale(startScale,effectAxis)*Mathfx.Sinerp(0, 1, time/0.2f));
			}
			else
			{
				transform.localScale = (startScale)-(Vector3.Scale(startScale,effectAxis)*(1-Mathfx.Berp(0, 1, (time-0.2f)/0.8f)));
			}
			yield return null;
		}
		//reset scale to the original scale if the coroutine has finished for this click
		if (click == clicks) {
			transform.localScale = startScale;
		}
	}

	public void OnMouseDown () {
		time = 0;
		clicks++;
		StartCoroutine(animateClick());
	}
}
