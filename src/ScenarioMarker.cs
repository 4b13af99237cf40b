/*
 * Clickable campaign-map node for one scenario. Awake loads its save file and, if the scenario is
 * completed, sets the dot material from the token count; Start shows the marker only if it is
 * unlocked. A marker is unlocked when completed. Otherwise its DLC requirements must be met, and
 * either a source of an incoming connection is completed or the scenario is unlocked by default.
 * Being playable also needs enough main-campaign tokens. ScenarioConnection fills both connection
 * lists in its own Awake, so the unlock checks depend on those Awakes having run first.
 */
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioMarker : MonoBehaviour {
	public bool playAnimation = true;
	[ScenarioGUIDProperty]
	public string scenarioGUID;
	public int requiredTokens;
	public GameObject unlockedObject;
	public GameObject unlockedObjectAfterScenarioCompleted;
	public GameObject dot;
	public GameObject trophy;
	public float trophyAnimationYOffset;
	public Sprite[] screenshots;
	public bool requiresDLC1;
	public bool requiresDLC2;

	public bool hovered { get; private set; }

	public SavegameFile scenarioFile { get; private set; }

	[System.NonSerialized]
	public List<ScenarioConnection> incomingConnections = new List<ScenarioConnection>();
	[System.NonSerialized]
	public List<ScenarioConnection> outgoingConnections = new List<ScenarioConnection>();

	private Animator animator;

	private GameObject selectionHighlight;
	private GameObject scenarioCompleteSparkles;

	private ScenarioMarkerUnlockAnimation scenarioMarkerUnlockAnimation;

	public delegate void OnDestroyedHandler();
	public event OnDestroyedHandler OnDestroyed;

	private void Awake() {
		animator = dot.GetComponent<Animator>();

		scenarioMarkerUnlockAnimation = GetComponent<ScenarioMarkerUnlockAnimation>();

		// Defaulting to this object makes setVisible hide the whole marker.
		if (unlockedObject == null)
			unlockedObject = gameObject;

		scenarioFile = CampaignProgress.Instance.getScenarioFile(scenarioGUID);
		if (!isCompleted()) {
			if (trophy != null)
				trophy.gameObject.SetActive(false);

			if (unlockedObjectAfterScenarioCompleted != null) {
				unlockedObjectAfterScenarioCompleted.SetActive(false);
			}
		} else {
			setUnlockState(CampaignProgress.Instance.getTokenCount(scenarioGUID));
		}
	}

	private void OnDestroy() {
		OnDestroyed?.Invoke();
	}

	private void Start() {
		setVisible(isUnlocked());

		// Unlocked but short of tokens: the requirement tooltip is shown and left up.
		if (isUnlocked() && !canBePlayed()) {
			spawnTokenRequirementTooltip();
		}
	}

	/// <summary>
	/// Token count picks the dot material: 0 gives uncompleted, 1 completed, and 2 or more fully
	/// completed plus sparkles. Sparkles are created once and reused.
	/// </summary>
	public void setUnlockState(int tokenCount) {
		if (scenarioGUID == ScriptableSingleton<AssetManager>.Instance.tutorialGUID) {
			return; // tutorial is always static, no need to do any state changes
		}

		// Hidden first so a lower count leaves them off.
		if (scenarioCompleteSparkles != null) {
			scenarioCompleteSparkles.gameObject.SetActive(false);
		}

		if (unlockedObjectAfterScenarioCompleted != null) {
			unlockedObjectAfterScenarioCompleted.SetActive(tokenCount != 0);
		}

		if (tokenCount >= 2) {
			dot.GetComponent<MeshRenderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.scenarioMarkerFullyCompletedMaterial;

			if (scenarioCompleteSparkles == null) {
				scenarioCompleteSparkles = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.scenarioCompleteSparklesGO);
				scenarioCompleteSparkles.transform.parent = transform;
				scenarioCompleteSparkles.transform.localPosition = Vector3.zero;
			}
			scenarioCompleteSparkles.gameObject.SetActive(true);
			return;
		}

		if (tokenCount >= 1) {
			dot.GetComponent<MeshRenderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.scenarioMarkerCompletedMaterial;
			return;
		}

		dot.GetComponent<MeshRenderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.scenarioMarkerUncompletedMaterial;
	}

	public void setVisible(bool visible) {
		unlockedObject.SetActive(visible);
	}

	public void animateUnlock() {
		setVisible(true);
		if (playAnimation) {
			StartCoroutine(unlockAnimation());
		}
	}

	private IEnumerator unlockAnimation() {
		// Starts invisible and grows to full size over 0.25 real seconds.
		transform.localScale = Vector3.zero;

		TokenRequirementTooltip tokenRequirementTooltip = null;
		// When tokens are required and already held, the tooltip appears briefly and is hidden 2 s
		// after the marker has grown.
		if (requiredTokens > 0 && canBePlayed()) {
			tokenRequirementTooltip = spawnTokenRequirementTooltip();
		}

		// An optional subclass animation runs to completion before the marker appears.
		if (scenarioMarkerUnlockAnimation != null) {
			yield return scenarioMarkerUnlockAnimation.beforeMarkerAppear();
		}

		float t = 0;
		while (t < 1) {
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);

			transform.localScale = Vector3.one * t;
			yield return null;
		}

		if (tokenRequirementTooltip != null) {
			yield return new WaitForSecondsRealtime(2);
			tokenRequirementTooltip.hide();
		}
	}

	private TokenRequirementTooltip spawnTokenRequirementTooltip() {
		TokenRequirementTooltip tokenRequirementTooltip = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.tokenRequirementTooltipGO);
		tokenRequirementTooltip.setRequiredTokenCount(requiredTokens, transform.position);
		tokenRequirementTooltip.showInstantly();

		return tokenRequirementTooltip;
	}

	public bool isCompleted() {
		return CampaignProgress.Instance.isScenarioCompleted(scenarioGUID);
	}

	public bool isUnlocked() {
		if (isCompleted()) {
			return true;
		}

		// Checked after completion, so a completed scenario stays unlocked without its DLC.
		if (requiresDLC1 && !ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(DLC_ID.DLC1)) {
			return false;
		}
		if (requiresDLC2 && !ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(DLC_ID.DLC2)) {
			return false;
		}

		foreach(ScenarioConnection sc in incomingConnections) {
			if (sc.connectsFrom.isCompleted())
				return true;
		}

		return ScriptableSingleton<AssetManager>.Instance.isScenarioUnlockedByDefault(scenarioGUID);
	}

	private bool canBePlayed() {
		if (requiredTokens > 0 && CampaignProgress.Instance.getMainCampaignTokenCount() < requiredTokens) {
			return false;
		}
		return isUnlocked();
	}

	private void OnMouseEnter() {
		hovered = true;
		// The hover animation plays only for playable markers, while exit always clears it.
		if (canBePlayed()) {
			animator.SetBool("Hovered", true);
		}
	}

	private void OnMouseExit() {
		hovered = false;
		animator.SetBool("Hovered", false);
	}

	private void OnMouseDown() {
		// Clicks that land on UI are ignored.
		if (canBePlayed() && !UIUtility.isMouseOverUIElement()) {
			CampaignUIController.Instance.showScenarioMarkerTooltip(this);
		}
	}

	public void setClickedState(bool clicked) {
		animator.SetBool("Clicked", clicked);

		// Each true call adds a new highlight child; false destroys the current one.
		if (clicked) {
			selectionHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.selectedScenarioMarkerHighlightGO, transform);
			selectionHighlight.transform.localPosition = Vector3.zero;
		} else if (selectionHighlight != null) {
			Destroy(selectionHighlight);
		}
	}

}
