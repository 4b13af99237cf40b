/*
 * Plays one fixed clip through each of the three SoundContainer routes. It uses an AudioSource
 * prefab or a temporary one-shot source at the object's position, or a one-shot on a given
 * AudioSource.
 */
using UnityEngine;

public class SoundEffect : SoundContainer
{
	public AudioClip soundEffect;

	public override void play(AudioSource audioSourcePrefab, GameObject source)
	{
		AudioUtility.playAtPoint(audioSourcePrefab, soundEffect, source.transform.position);
	}

	public override void play(GameObject source)
	{
		AudioSource.PlayClipAtPoint(soundEffect, source.transform.position);
	}

	public override void play(AudioSource source)
	{
		source.PlayOneShot(soundEffect);
	}
}
