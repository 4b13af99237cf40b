/*
 * Slides a UI element once into its laid-out anchored position from 85 units below, after a random
 * delay of up to one second, easing with Mathfx.Sinerp over 1.5 seconds of unscaled time.
 */
using System.Collections;
using UnityEngine;

public class CoasterBounceAnimator : MonoBehaviour
{
	private RectTransform rectTransform;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private void Start()
	{
		StartCoroutine(animateBounce());
	}

	IEnumerator animateBounce()
	{
		// Read in Start, after Awake has cached the RectTransform, so the layout's position
		// becomes the end point.
		Vector2 endPos = rectTransform.anchoredPosition;
		Vector2 startPos = endPos - Vector2.up * 85f;
		rectTransform.anchoredPosition = startPos;

		yield return new WaitForSeconds(Random.Range(0, 1f));

		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
			rectTransform.anchoredPosition = Mathfx.Sinerp(startPos, endPos, t);

			yield return null;
		}
	}
}
