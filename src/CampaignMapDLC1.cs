/*
 * A campaign map variant whose camera scrolls sideways, capped a fixed distance past the rightmost
 * visible marker, with maps entering and leaving through a vertical camera move of 4 units. It
 * overrides the base map's hooks for camera focus, connection unlock pacing and the unlock
 * celebration, all timed with unscaled time so a zero time scale does not stall them.
 */
using System.Collections;
using UnityEngine;

public class CampaignMapDLC1 : CampaignMapAbstract
{
	[SerializeField] private Canvas scenarioUnlockCompleteCanvas;
	[SerializeField] private CanvasGroup scenarioUnlockCompleteCanvasGroup;
	[SerializeField] private GameObject scenarioUnlockExplosionParticles;
	[SerializeField] private GameObject scenarioUnlockSpawnParticles;
	[SerializeField] private CaldavoEvent scenarioUnlockSpawnParticlesSound;
	[SerializeField] private ParticleSystem shootingStarsParticles;

	protected override void Awake()
	{
		base.Awake();

		// No reveal offset is applied on this map.
		revealOffset = 0.0f;
	}

	public override void Initialize()
	{
		base.Initialize();
		updateCameraMaxPos();
	}

	public override void onTokenCountChanged()
	{
		base.onTokenCountChanged();
		
		// Effects play only when the DLC1 token count equals exactly 20.
		if (CampaignProgress.Instance.getDLC1CampaignTokenCount() == 20)
		{
			shootingStarsParticles.gameObject.SetActive(true);
			shootingStarsParticles.Play();
			
			ScriptableSingleton<SoundAssetManager>.Instance.campaignScenarioCompleteFanfare.play2D();
		}
	}

	/// <summary>
	/// Lets the camera scroll 12 units past the rightmost visible marker; a marker at x 40 gives a
	/// cap of 52. Recomputed after each unlock focus so newly shown markers stay reachable.
	/// </summary>
	private void updateCameraMaxPos()
	{
		cameraController.maxPos = getRightmostVisibleScenarioMarker(null).transform.position.x + 12f;
	}

	public override void cameraFocusOnInitialScenarioMarker(ScenarioMarker scenarioMarker)
	{
		cameraController.setPosition(scenarioMarker.unlockedObject.transform.position.x);
	}
	
	public override void cameraFocusOnInitialScenarioMarkerAfterUnlocking(ScenarioMarker scenarioMarker)
	{
		cameraController.setPosition(scenarioMarker.unlockedObject.transform.position.x);
		updateCameraMaxPos();
	}

	public override void cameraFocusScenarioConnectionUnlockPosition(Vector3 position)
	{
		// Eases toward the unlock point each frame; at 60 frames per second the factor is about
		// 0.13, covering roughly 13 percent of the remaining gap.
		cameraController.setPosition(Mathf.Lerp(cameraController.transform.position.x, position.x, Time.unscaledDeltaTime * 8f));
	}
	
	public override float advanceScenarioConnectionUnlockPosition(float currentPosition, float length)
	{
		// Adds a constant 1.5 units per second to an ease toward the end, so progress reaches the
		// end instead of only approaching it, clamped to 0..length. For length 10 and a 0.02 s
		// step from 0: lerp factor 0.03 gives 0.3, plus 0.03, so 0.33.
		return Mathf.Clamp(Mathf.Lerp(currentPosition, length, Time.unscaledDeltaTime / length * 15f) + Time.unscaledDeltaTime * 1.5f, 0, length);
	}

	public override IEnumerator animateScenarioMarkerReveal(ScenarioMarker rightmostVisibleMarker)
	{
		// No marker reveal animation on this map, only a fixed pause.
		yield return new WaitForSecondsRealtime(0.6f);
	}
	
	public override IEnumerator animateTransitionIn()
	{
		float endPosition = cameraController.defaultCameraHeight;
		// The camera rises from 4 units below its default height over one second.
		float startPosition = endPosition - 4.0f;
		
		float t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / 1.0f));
			Vector3 p = cameraController.transform.position;
			p.y = Mathfx.Berp(startPosition, endPosition, t);
			cameraController.transform.position = p;
			
			yield return null;
		}
	}
	
	public override IEnumerator animateTransitionOut()
	{
		Vector3 startPosition = cameraController.transform.position;
		// Lowers the camera 4 units over one second with cosine easing.
		Vector3 endPosition = startPosition - (Vector3.up * 4.0f);
		
		float t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / 1.0f));
			cameraController.transform.position = Vector3.Lerp(startPosition, endPosition, Mathfx.Coserp(0.0f, 1.0f, t));
			
			yield return null;
		}
	}

	/// <summary>
	/// Explosion at the unlock point with a camera shake, a 0.75 s pause, the canvas fading in over
	/// 0.5 s, the marker's unlock animation, a 0.5 s pause, spawn particles at the unlocked object
	/// aligned to the marker's up, then a 2 s fade-out before the canvas is hidden.
	/// </summary>
	public override IEnumerator animateOnScenarioConnectionUnlockComplete(ScenarioMarker scenarioMarker, Vector3 unlockPosition)
	{
		GameObject scenarioUnlockExplosionParticlesInstance = Instantiate(scenarioUnlockExplosionParticles);
		Vector3 explosionPosition = new Vector3(0.5f, 0.5f, 30.0f);
		scenarioUnlockExplosionParticlesInstance.transform.position = unlockPosition;
		scenarioUnlockExplosionParticlesInstance.transform.localScale = Vector3.one * 5.0f;
		
		cameraController.shake(1.0f, 0.3f);
		
		yield return new WaitForSecondsRealtime(0.75f);
		
		scenarioUnlockCompleteCanvas.gameObject.SetActive(true);
		float t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime * 2.0f));
			scenarioUnlockCompleteCanvasGroup.alpha = t;
			
			yield return null;
		}
		
		Destroy(scenarioUnlockExplosionParticlesInstance);
		scenarioMarker.animateUnlock();
		
		yield return new WaitForSecondsRealtime(0.5f);
		GameObject scenarioUnlockSpawnParticlesInstance = Instantiate(scenarioUnlockSpawnParticles);
		scenarioUnlockSpawnParticlesInstance.transform.position = scenarioMarker.unlockedObject.transform.position;
		scenarioUnlockSpawnParticlesInstance.transform.up = scenarioMarker.transform.up;
		
		scenarioUnlockSpawnParticlesSound.play2D();

		t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / 2.0f));
			scenarioUnlockCompleteCanvasGroup.alpha = Mathfx.Coserp(1.0f, 0.0f, t);
			
			yield return null;
		}
		
		scenarioUnlockCompleteCanvas.gameObject.SetActive(false);
	}
}
