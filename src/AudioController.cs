/*
 * Singleton that sets runtime mixer volumes and a zoom parameter from the camera zoom level. Zoom
 * changes, pauses and the track builder state all go through updateAudioMix. While the game is
 * paused, or once the track builder has stayed open for five real seconds, music is enforced and a
 * five-second fade moves the mix toward zoom level 1; leaving that state fades back toward the
 * actual zoom. On park start, background music begins and a master factor rises from 0 to 1,
 * scaling volumes the next time they are set.
 */
using Caldavo;
using Caldavo.Extended;
using Caldavo.Unsafe;
using System.Collections;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	[Header("SFX volume over zoom")]
	public AnimationCurve SfxVolumeOverZoom = new AnimationCurve();

	[Header("Voice volume over zoom")]
	public AnimationCurve VoVolumeOverZoom = new AnimationCurve();

	[Header("Ambiance volume over zoom")]
	public AnimationCurve AmbianceVolumeOverZoom = new AnimationCurve();

	public MConfig Config;

	private bool gamePaused;

	private bool trackBuilderOpened;

	private bool musicEnforced = false;

	private float zoomLevel = 0f;

	private float currentVolume;

	private bool isInTransition = false;

	private Coroutine transitionCoroutine = null;

	private float masterVolume;

	private Coroutine delayedUpdateMusicMixCoroutine = null;

	public static AudioController Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
		MSetup.Initialize(Config);
	}

	private void OnEnable()
	{
		// Subscriptions happen only when a game controller exists; if the park is already playing,
		// the start handler runs at once so the music still starts.
		if (GameController.Instance != null)
		{
			EventManager.Instance.OnTimeSpeedChanged += onTimeSpeedChanged;
			EventManager.Instance.OnStartPlayingPark += onStartPlayingPark;
			if (GameController.Instance.isPlayingPark)
			{
				onStartPlayingPark();
			}
		}
	}

	private void OnDisable()
	{
		if (!(GameController.Instance == null) && !GameController.Instance.isQuittingGame)
		{
			EventManager.Instance.OnTimeSpeedChanged -= onTimeSpeedChanged;
			EventManager.Instance.OnStartPlayingPark -= onStartPlayingPark;
		}
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void onStartPlayingPark()
	{
		if (!ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusic.isPlaying())
		{
			ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusic.play2D(currentVolume);
		}
		// masterVolume starts at 0, so the first park start fades it in; once it has reached 1,
		// later starts skip the fade.
		if (masterVolume != 1f)
		{
			StartCoroutine(transitionVolume(0f, 1f));
		}
	}

	public void setZoomLevel(float zoomLevel)
	{
		this.zoomLevel = zoomLevel;
		updateAudioMix();
	}

	public static void CleanUp()
	{
		MManager.Pool.StopAll();
	}

	private void onTimeSpeedChanged(float oldSpeed, float newSpeed, bool triggeredByUser)
	{
		setGamePaused(newSpeed == 0f);
	}

	private void setGamePaused(bool value)
	{
		gamePaused = value;
		updateAudioMix();
	}

	public void setTrackBuilderOpened(bool value)
	{
		trackBuilderOpened = value;
		if (delayedUpdateMusicMixCoroutine != null)
		{
			StopCoroutine(delayedUpdateMusicMixCoroutine);
			delayedUpdateMusicMixCoroutine = null;
		}
		// Opening the builder defers the mix change by five real seconds, and any state change
		// cancels a pending delay, so opening it briefly does not switch the music by itself.
		if (trackBuilderOpened)
		{
			delayedUpdateMusicMixCoroutine = StartCoroutine(delayedUpdateMusicMix(5f));
		}
		else
		{
			updateAudioMix();
		}
	}

	private bool shouldEnforceMusic()
	{
		if (!gamePaused)
		{
			return trackBuilderOpened;
		}
		return true;
	}

	private void updateAudioMix()
	{
		bool shouldEnforce = shouldEnforceMusic();
		// A new fade starts only when the enforced state flips and replaces any fade in progress;
		// it starts from the last volume set, so an interrupted fade continues from where it
		// stopped.
		if (shouldEnforce != musicEnforced)
		{
			musicEnforced = shouldEnforce;
			isInTransition = true;
			if (transitionCoroutine != null)
			{
				StopCoroutine(transitionCoroutine);
			}
			transitionCoroutine = StartCoroutine(transitionMusic());
		}
		// Outside enforcement and fades, zoom changes apply at once.
		if (!musicEnforced && !isInTransition)
		{
			setAudioVolumes(zoomLevel);
		}
	}

	private IEnumerator delayedUpdateMusicMix(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		updateAudioMix();
	}

	private IEnumerator transitionMusic()
	{
		float startVolume = currentVolume;
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 5f);
			// The target is read every frame, so zooming during a fade back moves its end point.
			float endVolume = zoomLevel;
			if (musicEnforced)
			{
				endVolume = 1f;
			}
			setAudioVolumes(Mathfx.Hermite(startVolume, endVolume, t));
			yield return null;
		}
		isInTransition = false;
	}

	private IEnumerator transitionVolume(float startVolume, float endVolume)
	{
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 5f);
			masterVolume = Mathfx.Hermite(startVolume, endVolume, t);
			yield return null;
		}
	}

	private void setAudioVolumes(float zoomLevel)
	{
		currentVolume = zoomLevel;
		MRtpcManager.SetRtpc("zoomLevel", zoomLevel);
		// Curves are sampled at one minus zoom: zoom 0.25 reads them at 0.75, and ride music gets
		// 0.75 times the master volume.
		float t = 1f - zoomLevel;
		ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = Mathf.Clamp01(SfxVolumeOverZoom.Evaluate(t) * masterVolume);
		ScriptableSingleton<SoundAssetManager>.Instance.voicesMixerGroup.RuntimeVolume = Mathf.Clamp01(VoVolumeOverZoom.Evaluate(t) * masterVolume);
		ScriptableSingleton<SoundAssetManager>.Instance.ambianceMixerGroup.RuntimeVolume = Mathf.Clamp01(AmbianceVolumeOverZoom.Evaluate(t) * masterVolume);
		ScriptableSingleton<SoundAssetManager>.Instance.rideMusicMixerGroup.RuntimeVolume = t * masterVolume;
		ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusic.setParameter(zoomLevel * masterVolume);
	}
}
