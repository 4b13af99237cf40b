/*
 * Plays a one-time rise of the object from 4 units below its world position, after a random
 * real-time delay of up to one second. Start sets dontSerialize and isPreview on the
 * SerializedMonoBehaviour before initializing it. Each enable restarts the rise until it has once
 * finished; after that, re-enabling leaves the object where it is.
 */
using System.Collections;
using UnityEngine;

public class RideBounceAnimator : MonoBehaviour
{
	private bool finishedAnimation;
	private Coroutine animationCoroutine;

	private Vector3 endPosition;

	private void Awake()
	{
		// Captured in Awake, before the first OnEnable moves the object down, so every restart
		// rises to the original spot.
		endPosition = transform.position;
	}

	private void Start()
	{
		SerializedMonoBehaviour serializedComponent = GetComponent<SerializedMonoBehaviour>();
		serializedComponent.dontSerialize = true;
		serializedComponent.isPreview = true;
		serializedComponent.Initialize();
	}

	private void OnEnable()
	{
		if(!finishedAnimation)
		{
			// Stopping a half-run rise first keeps two coroutines from fighting over the position.
			if (animationCoroutine != null)
				StopCoroutine(animationCoroutine);
			animationCoroutine = StartCoroutine(animateBounce());
		}
	}

	IEnumerator animateBounce()
	{
		Vector3 startPos = endPosition - Vector3.up * 4f;
		transform.position = startPos;

		yield return new WaitForSecondsRealtime(Random.Range(0f, 1f));

		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
			transform.position = Mathfx.Berp(startPos, endPosition, t);

			yield return null;
		}

		finishedAnimation = true;
		animationCoroutine = null;
	}
}
