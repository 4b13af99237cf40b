/*
 * Plays a random clip from soundEffects through three routes. With at least two clips, it never
 * repeats the clip played last.
 */
using UnityEngine;

public class SoundCollection : SoundContainer
{
	public AudioClip[] soundEffects;

	private int lastPlayedIndex;

	public override void play(AudioSource audioSourcePrefab, GameObject source)
	{
		lastPlayedIndex = getRandomClipIndex();
		AudioUtility.playAtPoint(audioSourcePrefab, soundEffects[lastPlayedIndex], source.transform.position);
	}

	public override void play(GameObject source)
	{
		lastPlayedIndex = getRandomClipIndex();
		AudioSource.PlayClipAtPoint(soundEffects[lastPlayedIndex], source.transform.position);
	}

	public override void play(AudioSource source)
	{
		lastPlayedIndex = getRandomClipIndex();
		source.PlayOneShot(soundEffects[lastPlayedIndex]);
	}

	private int getRandomClipIndex()
	{
		// Adding 1 to Length - 1 to the last index, modulo Length, skips that index. With 4 clips
		// after index 2, offsets 1 to 3 give 3, 0 or 1.
		return (Random.Range(1, soundEffects.Length) + lastPlayedIndex) % soundEffects.Length;
	}
}
