using UnityEngine;

/// <summary>
/// Plays a clip once at a world position through a pooled copy of an audio source prefab, so the
/// prefab's volume, range and mixer settings apply; the copy is recycled when the clip ends.
/// </summary>
public static class AudioUtility
{
	public static void playAtPoint(AudioSource audioSourcePrefab, AudioClip clip, Vector3 position)
	{
		if (clip == null)
		{
			return;
		}
		AudioSource audioSource = audioSourcePrefab.Spawn(null, position);
		audioSource.clip = clip;
		audioSource.Play();
		DelayedAudioSourceRecycler.Instance.delayedRecycle(audioSource, clip.length);
	}
}
