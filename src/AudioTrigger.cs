/*
 * Plays the audio event at this transform when enabled and stops it when disabled, except on
 * preview objects; Start and OnEnable both start it, so isPlaying blocks the second call.
 */
using UnityEngine;

public class AudioTrigger : MonoBehaviour
{
	public CaldavoEvent audioEvent;
	public float volume = 1f;

	private bool isPlaying = false;

	private void Start()
	{
		startPlaying();
	}

	private void startPlaying()
	{
		if (isPlaying) return;

		var serializedObject = GetComponent<SerializedMonoBehaviour>();
		if (serializedObject != null && serializedObject.isPreview) return;

		audioEvent.playFlat(this.transform);

		if (volume != 1f)
			audioEvent.setVolume(volume);

		isPlaying = true;
	}

	private void OnDisable()
	{
		audioEvent.stop();
		isPlaying = false;
	}

	private void OnEnable()
	{
		startPlaying();
	}
}
