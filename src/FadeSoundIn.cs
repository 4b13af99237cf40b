/*
 * Starts the attached AudioSource at zero volume and raises it to targetVolume over fadeDuration
 * seconds of unscaled time along a Hermite curve.
 */
using System.Collections;
using UnityEngine;

public class FadeSoundIn : MonoBehaviour
{
	public float fadeDuration = 1.5f;
	public float targetVolume = 1f;

	private AudioSource audioSource;

	void Start()
	{
		audioSource = GetComponent<AudioSource>();
		StartCoroutine(fadeAudioIn());
	}

	IEnumerator fadeAudioIn()
	{
		audioSource.volume = 0f;
		audioSource.Play();

		float t = 0;
		while (t < 1f)
		{
			t += Time.unscaledDeltaTime / fadeDuration;

			audioSource.volume = Mathfx.Hermite(0f, targetVolume, t);

			yield return null;
		}

		// t can overshoot 1 on the last frame, so the volume is set exactly at the end.
		audioSource.volume = targetVolume;
	}
}
