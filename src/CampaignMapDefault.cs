/*
 * The default campaign map: a cloud layer covers the unrevealed part and slides right to uncover
 * markers, the first start of play reveals the map with a camera zoom, and decorations, cloud
 * color, key light and music change inside two calendar windows. Initialize and getBackgroundMusic
 * test the same two windows, so they agree only if edited together. During the first window a
 * coroutine flickers the key light and plays thunder for as long as this object keeps running
 * coroutines.
 */
using System;
using System.Collections;
using Parkitect.UI;
using UnityEngine;

public class CampaignMapDefault : CampaignMapAbstract
{
	[SerializeField] protected CaldavoEvent backgroundMusicSpooky;
	[SerializeField] protected CaldavoEvent backgroundMusicWinter;
	
	[SerializeField] private ParticleSystem confettiParticles;
	
	public CloudLayer clouds;
	public GameObject halloweenDeco;
	public GameObject winterDeco;
	public Material cloudMaterial;
	public Material grassMaterial;
	public Texture2D snowTexture;
	public Light lightKey;
	public Vector2 lightFlickerDelay;
	public Vector2 lightFlickerIntensity;
	private bool lightFlickerEnabled;
	private float lightFlickerBaseIntensity;
	private float nextLightFlickering;
	
	private ScenarioMarker bonus1Marker;

	public override void Initialize()
	{
		base.Initialize();

		// Once the map is revealed, clouds start at the rightmost visible marker plus
		// revealOffset; before that they sit at -10 plus the offset and the view starts at field
		// of view 14, which zoomCamera later eases to 12.
		ScenarioMarker rightmostVisibleScenarioMarker = getRightmostVisibleScenarioMarker(lastUnlockedScenarioGUID);
		float targetXPos = -10;
		if (CampaignProgress.Instance.mapRevealed)
		{
			if (rightmostVisibleScenarioMarker != null)
				targetXPos = rightmostVisibleScenarioMarker.transform.position.x;
		}
		else
		{
			Camera.main.fieldOfView = 14;
		}
		
		Vector3 cloudsPosition = clouds.transform.position;
		cloudsPosition.x = targetXPos + revealOffset;
		clouds.transform.position = cloudsPosition;
		
		DateTime now = DateTime.Now;

		if (now.Month == 10 && now.Day >= 25)
		{
			if (cloudMaterial != null)
				cloudMaterial.color = new Color(35f / 255, 35f / 255, 35f / 255);
			
			if (halloweenDeco != null)
				halloweenDeco.SetActive(true);

			if (lightKey != null)
			{
				lightKey.intensity = 0.9f;
				// Each flash returns to this base intensity.
				lightFlickerBaseIntensity = lightKey.intensity;
				lightFlickerEnabled = true;
				StartCoroutine(keyLightFlickering());
			}
		}
		else
		{
			if (halloweenDeco != null)
				halloweenDeco.SetActive(false);
		}

		if (now.Month == 12 && now.Day >= 23 && now.Day <= 27)
		{
			// Swaps the texture on the shared grass material for snow.
			grassMaterial.mainTexture = snowTexture;
			
			if (winterDeco != null)
				winterDeco.SetActive(true);
		}
		else
		{
			if (winterDeco != null)
				winterDeco.SetActive(false);
		}
	}

	public override void onTokenCountChanged()
	{
		base.onTokenCountChanged();
		
		// Effects play only when the main campaign token count equals exactly 52.
		if (CampaignProgress.Instance.getMainCampaignTokenCount() == 52)
		{
			confettiParticles.gameObject.SetActive(true);
			confettiParticles.Play();
			
			ScriptableSingleton<SoundAssetManager>.Instance.campaignScenarioCompleteFanfare.play2D();
		}
	}

	/// <summary>
	/// Loops forever: waits 5 to 15 s of scaled time, then flickers 3 to 5 times (the integer upper
	/// bound is exclusive), each a one-frame random intensity followed by the base for 0.05 to 0.25
	/// s. Random.value above 0.7, about 30 percent, plays only thunder after 1 to 3 s; otherwise
	/// thunder and lightning play at once with a flash in the upper half of the range, held 0.05 s
	/// and faded back over 0.25 to 1 s.
	/// </summary>
	private IEnumerator keyLightFlickering()
	{
		while (true)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 15f));

			for (int strikes = UnityEngine.Random.Range(3, 6), i = 0; i < strikes; i++)
			{
				lightKey.intensity = UnityEngine.Random.Range(lightFlickerIntensity.x, lightFlickerIntensity.y);
				yield return null;
				lightKey.intensity = lightFlickerBaseIntensity;
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.25f));
			}

			if (UnityEngine.Random.value > 0.7f)
			{
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
				ScriptableSingleton<SoundAssetManager>.Instance.thunder.play2D();
			}
			else
			{
				ScriptableSingleton<SoundAssetManager>.Instance.thunder.play2D();
				ScriptableSingleton<SoundAssetManager>.Instance.lightning.play2D();
				float strikeIntensity = UnityEngine.Random.Range((lightFlickerIntensity.x + lightFlickerIntensity.y) / 2, lightFlickerIntensity.y);
				lightKey.intensity = strikeIntensity;
				yield return new WaitForSeconds(0.05f);
				for (float fadeSpeed = UnityEngine.Random.Range(0.25f, 1f), currentFade = 0; currentFade < 1f; currentFade += Time.deltaTime / fadeSpeed)
				{
					lightKey.intensity = Mathf.Lerp(strikeIntensity, lightFlickerBaseIntensity, Mathfx.Sinerp(0, 1f, currentFade));
					yield return null;
				}
				lightKey.intensity = lightFlickerBaseIntensity;
			}
		}
	}
	
	/// <summary>
	/// Uses the same windows as Initialize so the music matches the decorations.
	/// </summary>
	public override CaldavoEvent getBackgroundMusic()
	{
		DateTime now = DateTime.Now;
		
		if (now.Month == 10 && now.Day >= 25)
		{
			return backgroundMusicSpooky;
		}
		else if (now.Month == 12 && now.Day >= 23 && now.Day <= 27)
		{
			return backgroundMusicWinter;
		}
		
		return backgroundMusic;
	}
	
	public override void onStartPlaying(bool fromSplash)
	{
		base.onStartPlaying(fromSplash);
		
		// The first start of play reveals the map through the controller's animateReveal with no
		// completed marker, zooms only when coming from the splash, and saves mapRevealed so this
		// runs once.
		if (!CampaignProgress.Instance.mapRevealed)
		{
			ScenarioMarker rightMostVisibleMarker = getRightmostVisibleScenarioMarker(null);
			StartCoroutine(CampaignMapController.Instance.animateReveal(null, rightMostVisibleMarker));
			
			if (fromSplash) StartCoroutine(zoomCamera());
			
			CampaignProgress.Instance.mapRevealed = true;
			CampaignProgress.Instance.save();
		}

		// An unlocked bonus marker that is not yet revealed gets the camera and its unlock
		// animation.
		if (!CampaignProgress.Instance.bonus1Revealed)
		{
			ScenarioMarker bonus1Marker = getScenarioMarker(ScriptableSingleton<AssetManager>.Instance.bonus1GUID);

			if (bonus1Marker != null && bonus1Marker.isUnlocked())
			{
				cameraFocusOnInitialScenarioMarker(bonus1Marker);
				bonus1Marker.animateUnlock();
			}
		}
	}
	
	/// <summary>
	/// Eases field of view from 14 to 12 over three unscaled seconds, then shows the tooltip of the
	/// first marker in the list.
	/// </summary>
	private IEnumerator zoomCamera()
	{
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / 3f));
			Camera.main.fieldOfView = Mathfx.Hermite(14f, 12f, t);
			yield return null;
		}
		
		CampaignUIController.Instance.showScenarioMarkerTooltip(scenarioMarkers[0]);
	}

	public override IEnumerator animateScenarioMarkerReveal(ScenarioMarker rightmostVisibleMarker)
	{
		// Clouds slide right by the gap to the target; with clouds at 5, a marker at 20 and an
		// offset of 2 they move 17. If they are already at or past it, the reveal is a one-second
		// pause.
		float targetPosition = rightmostVisibleMarker.transform.position.x + revealOffset;
		float initialOffset = clouds.transform.position.x;
		float cloudOffset = targetPosition - initialOffset;

		if (cloudOffset > 0)
		{
			yield return StartCoroutine(clouds.animateReveal2(cloudOffset));
		}
		else
		{
			yield return new WaitForSecondsRealtime(1.0f);
		}
	}
	
	public override IEnumerator animateTransitionIn()
	{
		float endPosition = cameraController.defaultCameraHeight;
		// The camera drops from 3 units above its default height over one second.
		float startPosition = endPosition + 3.0f;
		
		float t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / 1.0f));
			Vector3 p = cameraController.transform.position;
			p.y = Mathfx.Sinerp(startPosition, endPosition, t);
			cameraController.transform.position = p;
			
			yield return null;
		}
	}
	
	public override IEnumerator animateTransitionOut()
	{
		Vector3 startPosition = cameraController.transform.position;
		// Raises the camera 3 units over one second with cosine easing.
		Vector3 endPosition = startPosition + (Vector3.up * 3.0f);
		
		float t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / 1.0f));
			cameraController.transform.position = Vector3.Lerp(startPosition, endPosition, Mathfx.Coserp(0.0f, 1.0f, t));
			
			yield return null;
		}
	}
}
