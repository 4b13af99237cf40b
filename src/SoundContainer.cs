/*
 * Asset base for sounds that play at an object's position, through an AudioSource prefab, or on a
 * given AudioSource.
 */
using UnityEngine;

public abstract class SoundContainer : ScriptableObject
{
	public abstract void play(AudioSource audioSourcePrefab, GameObject source);

	public abstract void play(GameObject source);

	public abstract void play(AudioSource source);
}
