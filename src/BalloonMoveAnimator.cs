/*
 * Lifts the object into its placed local position from 85 units below, after a random delay of up
 * to one second, easing over 1.5 seconds of unscaled time. It then bobs it forever along movement
 * on a sine wave.
 */
using System.Collections;
using UnityEngine;

public class BalloonMoveAnimator : MonoBehaviour
{
	public Vector2 movement = Vector2.up;
	public float cycleDuration;

	private void Start()
	{
		StartCoroutine(animateBounce());
	}

	IEnumerator animateBounce()
	{
		Vector2 endPos = transform.localPosition;
		Vector2 startPos = endPos - Vector2.up * 85f;
		transform.localPosition = startPos;

		yield return new WaitForSeconds(Random.Range(0f, 1f));

		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
			transform.localPosition = Mathfx.Sinerp(startPos, endPos, t);

			yield return null;
		}

		t = 0f;
		while (true)
		{
			// The sine argument is 2t / cycleDuration, so one full bob lasts pi times
			// cycleDuration seconds.
			transform.localPosition = endPos + movement * Mathf.Sin(t / cycleDuration * 2);
			t += Time.unscaledDeltaTime;

			yield return null;
		}
	}
}
