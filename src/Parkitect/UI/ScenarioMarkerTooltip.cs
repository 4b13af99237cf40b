/*
 * A tooltip for a campaign map scenario marker. setScenarioMarker fills name, description, token
 * icons and the continue button from the marker and the savegames, and subscribes to the marker's
 * OnDestroyed so the tooltip fades out with it. LateUpdate pins it to the marker's screen
 * position; show flips its pivot and picks an arrow when it overflows the screen, and canvas alpha
 * fades it in, or out before destruction. Start begins an endless slideshow in which two images
 * pan randomly and cross-fade between screenshots. setScenarioMarker has to run before Start and
 * the first Update, which use the marker without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ScenarioMarkerTooltip : MonoBehaviour
    {
        /// <summary>
        /// Seconds per cross-fade; each new pan starts this long before the previous one ends.
        /// </summary>
        const float fadeDuration = 0.5f;
        const float panDuration = 8f;
        /// <summary>
        /// Screenshots are sized to the larger container side times panRange times 3, i.e. 1.5x,
        /// leaving room to pan.
        /// </summary>
        const float panRange = 0.5f;

        public ScenarioMarker scenarioMarker { get; private set; }

        [SerializeField]
        private TMPro.TextMeshProUGUI scenarioNameText;
        [SerializeField]
        private TMPro.TextMeshProUGUI scenarioDescriptionText;

        [SerializeField]
        private RectTransform scenarioImageContainer;
        [SerializeField]
        private Image[] scenarioImages;

        [SerializeField]
        private Transform arrowTop;
        [SerializeField]
        private Transform arrowBottom;
        [SerializeField]
        private Transform arrowRight;

        [SerializeField]
        private RectTransform continueButton;
        [SerializeField]
        private Image[] tokens;

        [SerializeField]
        private Button startButtonDropdownButton;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private Vector3[] worldCorners = new Vector3[4];
        /// <summary>
        /// Zero means not yet set; the first updatePosition stores the marker's screen position
        /// here.
        /// </summary>
        private Vector3 initializedPosition = Vector3.zero;

        private int visibleScreenshotIndex;
        /// <summary>
        /// Lets the first screenshot appear at once instead of fading.
        /// </summary>
        private bool firstScreenshot = true;

        void Awake()
        {
            this.rectTransform = GetComponent<RectTransform>();
            this.canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnDestroy()
        {
            if (this.scenarioMarker != null)
            {
                this.scenarioMarker.OnDestroyed -= this.onScenarioMarkerDestroyed;
            }
        }

        void Update()
        {
            // A left click outside the tooltip hides it, but only while the marker isn't hovered
            // and is the selected one.
            if (this.scenarioMarker.hovered == false
                && Input.GetMouseButtonDown(0)
                && CampaignUIController.Instance.selectedScenarioMarker == this.scenarioMarker
                && RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, Input.mousePosition) == false)
            {
                CampaignUIController.Instance.hideScenarioMarkerTooltip();
            }
        }

        void onScenarioMarkerDestroyed()
        {
            this.kill();
        }

        // align tooltip with camera
        // cameras get movee during the intro
        // and we only want the y position for adjustment
        // and keep the x positioning from setup
        void updatePosition()
        {
            this.rectTransform.position = Camera.main.WorldToScreenPoint(this.scenarioMarker.transform.position);

            // After the first call only x follows the marker; y stays at the first stored value.
            if (this.initializedPosition == Vector3.zero)
            {
                this.initializedPosition = this.rectTransform.position;
            }
            else
            {
                // keep x since we don't move in x axis
                this.rectTransform.position = new Vector3(this.rectTransform.position.x, this.initializedPosition.y, this.rectTransform.position.z);
            }

            this.rectTransform.GetWorldCorners(this.worldCorners);
            this.rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Alternates images 0 and 1, starting a new pan every panDuration minus fadeDuration, 7.5
        /// s of real time, so each new image fades in during the last half second of the previous
        /// pan; it runs until the object is destroyed.
        /// </summary>
        IEnumerator imageAnim()
        {
            int activeImageIndex = 0;

            while (true)
            {
                this.StartCoroutine(this.imageAnim(activeImageIndex));

                yield return new WaitForSecondsRealtime(panDuration - fadeDuration);

                activeImageIndex = 1 - activeImageIndex;
            }
        }

        IEnumerator imageAnim(int activeImageIndex)
        {
            // Half the size difference is how far the centred image can move before the container
            // shows past its edge; with a 200 square container the image is 300, giving a range of
            // ±50.
            var xPositionMax = (this.scenarioImages[activeImageIndex].rectTransform.sizeDelta.x - this.scenarioImageContainer.sizeDelta.x) / 2f;
            var yPositionMax = (this.scenarioImages[activeImageIndex].rectTransform.sizeDelta.y - this.scenarioImageContainer.sizeDelta.y) / 2f;

            this.StartCoroutine(this.imageFadeAnim(activeImageIndex));

            var lerpFrom = new Vector3(UnityEngine.Random.Range(-xPositionMax, xPositionMax), UnityEngine.Random.Range(-yPositionMax, yPositionMax), 0);
            var lerpTo = new Vector3(UnityEngine.Random.Range(-xPositionMax, xPositionMax), UnityEngine.Random.Range(-yPositionMax, yPositionMax), 0);

            float t = 0f;
            while (t < 1f)
            {
                // Moves between two random offsets across the whole panDuration of real time.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime / panDuration);
                this.scenarioImages[activeImageIndex].rectTransform.localPosition = Vector3.Lerp(lerpFrom, lerpTo, t);

                yield return null;
            }
        }

        /// <summary>
        /// A random step of 1 to Length-1, taken modulo the count, always picks a different
        /// screenshot when there are at least two; e.g. index 2 of 4 plus 3 gives 1. With one
        /// screenshot the step is 1 and the index stays 0.
        /// </summary>
        IEnumerator imageFadeAnim(int activeImageIndex, float fadeTo = 1f)
        {
            // choose next screenshot 
            visibleScreenshotIndex = (visibleScreenshotIndex + UnityEngine.Random.Range(1, scenarioMarker.screenshots.Length)) % scenarioMarker.screenshots.Length;

            // put it on the overlaying image
            this.scenarioImages[activeImageIndex].sprite = scenarioMarker.screenshots[visibleScreenshotIndex];
            var canvasGroup = this.scenarioImages[activeImageIndex].GetComponent<CanvasGroup>();

            // set transparent and bring to front
            canvasGroup.alpha = 0f;
            // Started transparent and moved to the front, the image fades in over the other one,
            // which stays unchanged beneath it.
            this.scenarioImages[activeImageIndex].rectTransform.SetAsLastSibling();

            if (this.firstScreenshot == false)
            {
                float t = 0f;
                while (t < 1f)
                {
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime / fadeDuration);
                    // With the default fadeTo of 1 the alpha runs from 0 to 1.
                    canvasGroup.alpha = Mathf.Lerp(1f - fadeTo, fadeTo, t);
                    yield return null;
                }
            }
            else
            {
                canvasGroup.alpha = fadeTo;
                this.firstScreenshot = false;
            }
        }

        void LateUpdate()
        {
            this.updatePosition();
        }

        public void setScenarioMarker(ScenarioMarker scenarioMarker)
        {
            if (this.scenarioMarker != null)
            {
                this.scenarioMarker.OnDestroyed -= this.onScenarioMarkerDestroyed;
            }

            this.scenarioMarker = scenarioMarker;

            // Paired with the unsubscribe above and in OnDestroy so only the current marker can
            // kill this tooltip.
            this.scenarioMarker.OnDestroyed += this.onScenarioMarkerDestroyed;

            this.scenarioNameText.text = scenarioMarker.scenarioFile.getName();
            this.scenarioDescriptionText.text = scenarioMarker.scenarioFile.getDescription();

            // Zero, one or two tokens: one for completion and a second when CampaignProgress
            // reports the scenario fully completed.
            var achievedTokenCount = 0;
            if (scenarioMarker.isCompleted())
            {
                achievedTokenCount += 1;

                if (CampaignProgress.Instance.isScenarioFullyCompleted(scenarioMarker.scenarioGUID))
                {
                    achievedTokenCount += 1;
                }
            }

            // don't show tokens on tutorial
            if (scenarioMarker.scenarioGUID == ScriptableSingleton<AssetManager>.Instance.tutorialGUID)
            {
                // The tutorial also has its start dropdown locked.
                startButtonDropdownButton.interactable = false;

                for (int i = this.tokens.Length - 1; i >= 0; i--)
                {
                    this.tokens[i].gameObject.SetActive(false);
                }
            }
            else
            {
                // Tokens from achievedTokenCount up get the inactive sprite with their animation
                // off; with 1 of 3 achieved, token 0 is untouched and tokens 1 and 2 are greyed.
                for (int i = this.tokens.Length - 1; i >= achievedTokenCount; i--)
                {
                    this.tokens[i].sprite = ScriptableSingleton<UIAssetManager>.Instance.tokenInactive;
                    this.tokens[i].GetComponent<Animator>().enabled = false;
                }
            }

            // The continue button shows only if at least one savegame belongs to this scenario.
            this.continueButton.gameObject.SetActive(false);
            foreach (var savegameFile in SavegameManager.Savegames.getFiles())
            {
                if (this.isScenarioSavegame(savegameFile))
                {
                    this.continueButton.gameObject.SetActive(true);
                    break;
                }
            }

        }

        private void Start ()
        {
            // Without screenshots neither the sizing nor the slideshow runs, since both index into
            // screenshots.
            if (scenarioMarker.screenshots.Length == 0)
                return;

            // images needs to always fill the whole container
            var screenshotWidth = Mathf.Max(this.scenarioImageContainer.sizeDelta.x, this.scenarioImageContainer.sizeDelta.y) * panRange * 3f;
            var sizeDelta = new Vector2(screenshotWidth, screenshotWidth);

            // Both images start on the first screenshot, transparent, at the size computed above.
            foreach (Image image in this.scenarioImages)
            {
                image.rectTransform.sizeDelta = sizeDelta;
                image.sprite = scenarioMarker.screenshots[0];
                image.GetComponent<CanvasGroup>().alpha = 0f;
            }

            this.StartCoroutine(this.imageAnim());
        }

        public void show()
        {
            this.updatePosition();

            // update layout immediately to avoid visible layout flickering
            this.rectTransform.ForceUpdateRectTransforms();
            // Forcing the layout before reading the corners makes the overflow checks use the
            // current size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);

            Vector3[] corners = new Vector3[4];
            this.rectTransform.GetWorldCorners(corners);

            this.arrowBottom.gameObject.SetActive(false);
            this.arrowTop.gameObject.SetActive(false);
            this.arrowRight.gameObject.SetActive(false);

            // corners[1] is the top-left corner; flipping the pivot, e.g. 0 to 1, makes the
            // tooltip hang below the marker instead of above it.
            if (corners[1].y > Screen.height) // if overflowed on top
            {
                // flip vertical pivot
                var pivot = this.rectTransform.pivot;
                pivot.y = 1-pivot.y;
                this.rectTransform.pivot = pivot;

                LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);
                this.rectTransform.GetWorldCorners(corners);

                if (corners[0].y < 0) // if overflowed on bottom too
                {
                    // change pivot to right
                    pivot.x = 1.1f;
                    pivot.y = 0.5f;
                    this.rectTransform.pivot = pivot;

                    this.arrowRight.gameObject.SetActive(true);
                }
                else
                {
                    this.arrowTop.gameObject.SetActive(true);
                }
            }
            else
            {
                this.arrowBottom.gameObject.SetActive(true);
            }

            this.StartCoroutine(this.animateShow());
        }

        IEnumerator animateShow()
        {
            ScriptableSingleton<SoundAssetManager>.Instance.campaignMapHover.play2D(-1f);

            float t = 0f;
            while (t < 1f)
            {
                // Fades in over a quarter second of real time.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
                this.canvasGroup.alpha = t;
                yield return null;
            }
        }

        public void kill()
        {
            this.StartCoroutine(this.animateKill());
        }

        IEnumerator animateKill()
        {
            float t = 0f;
            while (t < 1f)
            {
                // Fades out over a quarter second of real time, then destroys the tooltip.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
                this.canvasGroup.alpha = 1 - t;
                yield return null;
            }

            GameObject.Destroy(this.gameObject);
        }

        // scenario row buttons

        public void onStart()
        {
            Loader.Instance.loadSavegame(this.scenarioMarker.scenarioFile.path, GameController.GameMode.NO_OVERRIDE, null, false, true);
        }

        public void onStartInMultiplayer()
        {
            this.startLobbyForSavegame(this.scenarioMarker.scenarioFile);
        }

        public void onContinue()
        {
            this.doContinue(false);
        }

        public void onContinueInMultiplayer()
        {
            this.doContinue(true);
        }

        private void startLobbyForSavegame(SavegameFile savegameFile)
        {
            CampaignMapController.Instance.splashMenu.launchMultiplayerLobbyWindow().createRoomForSavegame(savegameFile);
        }

        private void doContinue(bool inMultiplayerMode)
        {
            SavegameFile lastFile = null;
            bool autoLoad = true;

            // Stops at the second match: a single match is loaded or hosted directly, while two or
            // more open a LoadGameWindow filtered to this scenario.
            foreach (var savegameFile in SavegameManager.Savegames.getFiles())
            {
                if (this.isScenarioSavegame(savegameFile))
                {
                    if (lastFile != null)
                    {
                        autoLoad = false;
                        break;
                    }
                    lastFile = savegameFile;
                }
            }

            if (autoLoad)
            {
                if (inMultiplayerMode)
                {
                    this.startLobbyForSavegame(lastFile);
                }
                else
                {
                    this.loadSavegame(lastFile);
                }
            }
            else
            {
                var window =
                    UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(
                        ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);

                window.windowFrame.centerToScreen();
                // The picker reuses isScenarioSavegame, so it lists the same files counted above.
                window.savegamePicker.showFileFilter = this.isScenarioSavegame;
                window.savegamePicker.setSavegameManager(SavegameManager.Savegames);
                if (inMultiplayerMode)
                {
                    window.OnLoad += this.startLobbyForSavegame;
                }
                else
                {
                    window.OnLoad += this.loadSavegame;
                }
            }
        }

        private bool isScenarioSavegame(SavegameFile savegameFile)
        {
            // Null-conditionals make files without a header, scenario or guid count as
            // non-matching.
            return savegameFile != null && savegameFile.savegameHeader?.scenario?.guid != null &&
                   savegameFile.savegameHeader.scenario.guid.Equals(this.scenarioMarker.scenarioGUID);
        }

        private void loadSavegame(SavegameFile savegameFile)
        {
            // The fourth argument is true unless the file's content source is EXTERNAL.
            Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NO_OVERRIDE, null,
                savegameFile.contentSource != AbstractGameContent.ContentSource.EXTERNAL, false, true);
        }
    }
}
