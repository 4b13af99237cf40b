/*
 * Hosts one UIWindow's content inside a movable frame and manages that content's size, on-screen
 * position, pin state, minimize animation and open/close lifecycle. setContent must run first: it
 * reparents the content, fills windowSettings and contentLayoutElement, and places the frame, and
 * most other methods read those fields. Placement clamps to the screen, asks UIWindowsController
 * to push the frame away from other windows, then clamps again. Minimizing moves the content into
 * a collapsing minimizer holder and un-minimizing moves it back. Closing either destroys the frame
 * or deactivates it for reuse, depending on destroyWhenClosed, and per-window size and position
 * are written back to Settings under the name from getName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Pointer down raises the window; pointer enter un-minimizes it and makes a pinned window
    /// opaque; pointer exit fades it back.
    /// </summary>
    public class UIWindowFrame : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate void OnCloseHandler(UIWindowFrame windowFrame);

        public delegate void OnCursorEnterHandler();

        public delegate void OnCursorExitHandler();

        public Sprite windowBackgroundMaximized;
        public Sprite windowBackgroundMinimized;
        /// <summary>
        /// Overlay that is faded in while the window is not foremost and faded out when it becomes
        /// foremost (see onForemostChanged).
        /// </summary>
        public Image inactiveWindowFadeout;

        public Image windowBackground;

        public RectTransform contentHolderTransform;

        public RectTransform leftButtonsContentHolderTransform;

        public RectTransform rightButtonsContentHolderTransform;
        public Button pinButton;

        public Button closeButton;

        public Sprite pinSprite;

        public Sprite pinnedSprite;

        public TMPro.TextMeshProUGUI titleText;

        public RectTransform minimizer;

        public LayoutElement minimizerLayoutElement;

        public RectTransform minimizerScrollView;

        public RectTransform minimizerContentHolder;

        /// <summary>
        /// Found among the children in Awake; minimizing and closing deactivate it and
        /// un-minimizing reactivates it only for resizable windows.
        /// </summary>
        private UIWindowResizer resizer;
        private string title;
        private string subtitle;

        public RectTransform rectTransform { get; private set; }

        public UIWindowSettings windowSettings { get; private set; }

        public UIWindowTitlebar windowTitlebar { get; private set; }

        public CanvasGroup canvasGroup { get; private set; }

        public bool pinned { get; private set; }

        public bool hovered { get; private set; }

        public UIWindow windowContent { get; private set; }

        private LayoutElement contentLayoutElement;
        /// <summary>
        /// Added to the frame's own GameObject only while minimized, to hold the collapsed frame at
        /// its old width and a 24 px minimum height; destroyed again in unMinimize.
        /// </summary>
        private LayoutElement minimizedLayoutElement;
        /// <summary>
        /// isClosing makes a repeated close() return early; isHidden does the same for hide() and
        /// show(). Both are separate from isClosed.
        /// </summary>
        private bool isClosing;
        private bool isHidden;

        private Coroutine delayedMinimizeCoroutine;
        private Coroutine unMinimizeCoroutine;
        private Coroutine closeCoroutine;
        private Coroutine openCoroutine;

        /// <summary>
        /// Minimize state machine: isAboutToMinimize while delayedMinimize waits, isMinimized once
        /// collapse has begun, and isUnMinimizing while the expand animation runs. isClosed starts
        /// true, so open() runs its first-open branch.
        /// </summary>
        private bool isAboutToMinimize;
        private bool isMinimized;
        private bool isUnMinimizing;
        private bool isClosed = true;

        public event OnCloseHandler OnClose;
        public event OnCursorEnterHandler OnCursorEnter;
        public event OnCursorExitHandler OnCursorExit;

        private void Awake()
        {
            this.resizer = this.GetComponentInChildren<UIWindowResizer>();
            this.windowTitlebar = this.GetComponentInChildren<UIWindowTitlebar>();
            this.rectTransform = this.GetComponent<RectTransform>();
            this.canvasGroup = this.GetComponent<CanvasGroup>();

            // The fade overlay is activated here; its visible alpha is driven only through
            // CrossFadeAlpha in onForemostChanged.
            this.inactiveWindowFadeout.gameObject.SetActive(true);
            this.minimizer.gameObject.SetActive(false);
        }


        /// <summary>
        /// Limits the windowContent to screen bounds.
        /// </summary>
        public void limitToScreenBounds()
        {
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Only the
            // titlebar is tested, so part of the titlebar stays on screen and can be grabbed: its
            // right edge stays at least 55 px from the left and its left edge at least 40 px short
            // of the right. For example, a titlebar whose right edge is at x = 20 moves the frame
            // 35 px right.
            Vector3[] corners = new Vector3[4];
            this.windowTitlebar.rectTransform.GetWorldCorners(corners);
            Vector3 pos = this.rectTransform.position;

            if (corners[2].x < 45.0f + 10.0f)
            {
                pos.x += 45.0f + 10.0f - corners[2].x;
            }

            if (corners[0].y < 0.0f)
            {
                pos.y += 0.0f - corners[0].y;
            }

            if (corners[1].x > Screen.width - 40)
            {
                pos.x += (Screen.width - 40) - corners[1].x;
            }

            if (corners[1].y > Screen.height)
            {
                pos.y += Screen.height - corners[1].y;
            }

            this.rectTransform.position = pos;

            // Flushes the new position at once so code that reads corners in the same frame sees
            // it.
            this.rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Places the window content corner to the given screen position.
        /// </summary>
        /// <param name="screenPosition">Screen position.</param>
        public void setToScreenPosition(Vector3 screenPosition)
        {
            // The offset is taken from transform.position, so the frame's pivot lands on
            // screenPosition; the whole frame moves by that offset.
            float offsetX = screenPosition.x - this.transform.position.x;
            float offsetY = screenPosition.y - this.transform.position.y;

            this.rectTransform.position += new Vector3(offsetX, offsetY, 0.0f);
            this.rectTransform.ForceUpdateRectTransforms();

            // Layout is rebuilt so the bounds checks below use the real, post-layout size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);

            pushIntoScreenBounds();
            // Pushing out of other windows can move the frame off screen, so the screen clamp runs
            // a second time.
            UIWindowsController.Instance.pushOutOfColliders(this);
            pushIntoScreenBounds();
        }

        /// <summary>
        /// Pushes the window into bounds.
        /// </summary>
        private void pushIntoScreenBounds()
        {
            // Clamps the whole frame. Each edge is compared with the corners measured before any
            // move, and corrections add up. For example, a bottom-left corner at (-30, 10) moves
            // the frame 30 px right. If the frame is wider than the screen, both horizontal
            // corrections are applied.
            var corners = new Vector3[4];
            this.rectTransform.GetWorldCorners(corners);
            var pos = this.rectTransform.position;

            if (corners[0].x < 0.0f)
            {
                pos.x += 0.0f - corners[0].x;
            }

            if (corners[0].y < 0.0f)
            {
                pos.y += 0.0f - corners[0].y;
            }

            if (corners[2].x > Screen.width)
            {
                pos.x += Screen.width - corners[2].x;
            }

            if (corners[2].y > Screen.height)
            {
                pos.y += Screen.height - corners[2].y;
            }

            this.rectTransform.position = pos;
            this.rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Must be called once before the frame is used. The order matters: the content is
        /// reparented and its settings and layout element are found or created before sizing, and
        /// the size is set before placement so rect sizes are correct.
        /// </summary>
        public void setContent(UIWindow windowContent)
        {
            this.windowContent = windowContent;

            // Holds the persisted per-window size and position for this name. Below, unqualified
            // windowSettings means this local, and this.windowSettings means the content's
            // UIWindowSettings component.
            WindowSettings windowSettings = Settings.Instance.getWindowSettings(this.getName());

            // A ContentSizeFitter on the content would fight the frame's LayoutElement-driven
            // sizing, so it is removed.
            ContentSizeFitter c = windowContent.GetComponent<ContentSizeFitter>();
            if (c != null)
            {
                Destroy(c);
            }

            windowContent.rectTransform.SetParent(this.contentHolderTransform, false);

            this.windowSettings = windowContent.GetComponent<UIWindowSettings>();
            if (this.windowSettings != null)
            {
                if (this.windowSettings.resizeability == 0)
                {
                    this.resizer.gameObject.SetActive(false);
                }

                if (this.windowSettings.pinnable == false)
                {
                    this.pinButton.gameObject.SetActive(false);
                }

                if (this.windowSettings.closable == false)
                {
                    this.closeButton.gameObject.SetActive(false);
                }

                this.setTitle(I18N.GetString(this.windowSettings.title));

                // A window that is kept after closing needs a unique tag. Without one,
                // destroyWhenClosed is forced back to true.
                if (this.windowSettings.destroyWhenClosed == false &&
                    string.IsNullOrEmpty(this.windowSettings.uniqueTagString))
                {
                    this.windowSettings.destroyWhenClosed = true;
                    Debug.LogWarning(
                        "uniqueTagString property on UIWindowSettings component can't be empty when disabling destroyWhenClosed");
                }
            }
            else
            {
                // Content without a UIWindowSettings gets a component with its default values, so
                // this.windowSettings is never null after this point.
                this.windowSettings = windowContent.gameObject.AddComponent<UIWindowSettings>();
            }

            this.contentLayoutElement = windowContent.gameObject.GetComponent<LayoutElement>();
            if (this.contentLayoutElement == null)
            {
                this.contentLayoutElement = windowContent.gameObject.AddComponent<LayoutElement>();
            }

            if (this.windowSettings.contentDeterminesWindowSize)
            {
                updateMinimumWindowSize();
            }
            else
            {
                // The content's authored size becomes the minimum, and also the preferred size
                // when it rounds to more than 0. The saved size then overrides the preferred size
                // only on resizable axes.
                this.contentLayoutElement.minWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
                this.contentLayoutElement.minHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);

                if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x) > 0)
                {
                    this.contentLayoutElement.preferredWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
                }

                if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y) > 0)
                {
                    this.contentLayoutElement.preferredHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
                }

                if ((this.windowSettings.resizeability & UIWindowSettings.Resizeability.Horizontal) != 0)
                {
                    // Saved width, limited to the controller's width minus 20 and never below the
                    // minimum. For example, with min 300, saved 2000 and a controller 1280 wide,
                    // the result is max(300, min(2000, 1260)) = 1260.
                    this.contentLayoutElement.preferredWidth =
                        Mathf.Max(this.contentLayoutElement.minWidth, Mathf.Min(windowSettings.size.x,
                            UIWindowsController.Instance.rectTransform.rect.width - 20.0f));
                }

                if ((this.windowSettings.resizeability & UIWindowSettings.Resizeability.Vertical) != 0)
                {
                    this.contentLayoutElement.preferredHeight =
                        Mathf.Max(this.contentLayoutElement.minHeight,
                            Mathf.Min(windowSettings.size.y, UIWindowsController.Instance.rectTransform.rect.height - 20.0f));
                }

                // The max limits are applied after the saved size, so they take precedence over
                // it.
                if (this.windowSettings.hasMaxWidth)
                {
                    this.contentLayoutElement.preferredWidth =
                        Mathf.Min(this.contentLayoutElement.preferredWidth, this.windowSettings.maxWidth);
                }

                if (this.windowSettings.hasMaxHeight)
                {
                    this.contentLayoutElement.preferredHeight =
                        Mathf.Min(this.contentLayoutElement.preferredHeight, this.windowSettings.maxHeight);
                }
            }

            // Lets the content react to being attached before the frame is positioned.
            windowContent.onAttachedToWindowFrame(this);

            // Vector2.zero means no position has been saved; otherwise the saved anchored position
            // is reused as it is, with no bounds clamp.
            if (windowSettings.position != Vector2.zero)
            {
                this.rectTransform.anchoredPosition = windowSettings.position;
            }
            else
            {
                if (this.windowSettings.spawnLocation == UIWindowSettings.SpawnLocation.BottomMenu)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);
                    // The spawn point is offset up by the frame height, so its bottom edge ends
                    // near y = 45 when the pivot sits at the top edge.
                    this.setToScreenPosition(new Vector3(155.0f, 45.0f + this.rectTransform.rect.size.y));
                }
                else if (this.windowSettings.spawnLocation == UIWindowSettings.SpawnLocation.LeftMenu)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);
                    this.setToScreenPosition(new Vector3(45 + 10.0f, 145.0f + this.rectTransform.rect.size.y));
                }
                else
                {
                    setToCenteredScreenPosition(this.windowSettings.defaultWindowPosition);
                }
            }
        }

        /// <summary>
        /// Centers the window frame on the screen.
        /// </summary>
        public void centerToScreen()
        {
            this.setToCenteredScreenPosition(Vector2.one / 2.0f);
        }

        /// <summary>
        /// Centers the window content to the given position on screen (0.0f - 1.0f).
        /// </summary>
        /// <param name="positionOnScreen"></param>
        public void setToCenteredScreenPosition(Vector2 positionOnScreen)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);

            // positionOnScreen is a fraction of the controller rect. For example, with a 1920x1080
            // controller, (0.5, 0.5) and a 400x300 frame, the anchored position becomes (960 -
            // 200, 540 + 150) = (760, 690), so the frame's centre lands on the target point when
            // it is anchored at its top-left.
            Vector2 pos = UIWindowsController.Instance.rectTransform.rect.size;
            pos.x *= positionOnScreen.x;
            pos.y *= positionOnScreen.y;

            pos.x -= this.rectTransform.rect.size.x / 2.0f;
            pos.y += this.rectTransform.rect.size.y / 2.0f;
            this.rectTransform.anchoredPosition = pos;

            this.rectTransform.ForceUpdateRectTransforms();
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);
            pushIntoScreenBounds();
            UIWindowsController.Instance.pushOutOfColliders(this);
            pushIntoScreenBounds();
        }

        /// <summary>
        /// Resize to the given delta size.
        /// </summary>
        /// <param name="deltaSize">Size of the delta.</param>
        public void resize(Vector2 deltaSize)
        {
            // deltaSize.x widens the frame, and a positive deltaSize.y shrinks its height because
            // it is subtracted. Each delta is cut so the size stops at its minimum. For example,
            // with preferred width 300, min 250 and delta.x -80, delta.x becomes -50 and the width
            // ends at 250.
            if (this.contentLayoutElement.preferredWidth + deltaSize.x < this.contentLayoutElement.minWidth)
            {
                deltaSize.x = this.contentLayoutElement.minWidth - this.contentLayoutElement.preferredWidth;
            }

            if (this.contentLayoutElement.preferredHeight - deltaSize.y < this.contentLayoutElement.minHeight)
            {
                deltaSize.y = this.contentLayoutElement.preferredHeight - this.contentLayoutElement.minHeight;
            }

            this.contentLayoutElement.preferredWidth += deltaSize.x;
            this.contentLayoutElement.preferredHeight -= deltaSize.y;

            if (this.windowSettings.hasMaxWidth)
            {
                this.contentLayoutElement.preferredWidth =
                    Mathf.Min(this.contentLayoutElement.preferredWidth, this.windowSettings.maxWidth);

            }
            if (this.windowSettings.hasMaxHeight)
            {
                this.contentLayoutElement.preferredHeight =
                    Mathf.Min(this.contentLayoutElement.preferredHeight, this.windowSettings.maxHeight);

            }

            // Every resize step is written into the persisted settings object at once.
            this.saveSettings();
        }

        /// <summary>
        /// Recalculates the minimal amount of pixels the window has to be to hold all it's content comfortable.
        /// This is only doing something when windowSettings.contentDeterminesWindowSize is set to true.
        /// </summary>
        public void updateMinimumWindowSize()
        {
            if (!this.windowSettings.contentDeterminesWindowSize)
            {
                return;
            }

            // A value of -1 unsets these LayoutElement properties, so the rebuild lays the content
            // out at its natural size and the frame's old limits don't affect it.
            this.contentLayoutElement.minWidth = -1.0f;
            this.contentLayoutElement.minHeight = -1.0f;
            this.contentLayoutElement.preferredWidth = -1.0f;
            this.contentLayoutElement.preferredHeight = -1.0f;
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);

            // The natural size just measured becomes the new minimum, and also the preferred size
            // on each axis that rounds to more than 0.
            this.contentLayoutElement.minWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
            this.contentLayoutElement.minHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
            if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x) > 0)
            {
                this.contentLayoutElement.preferredWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
            }

            if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y) > 0)
            {
                this.contentLayoutElement.preferredHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            UIWindowsController.Instance.requestBringWindowToFront(this);
        }

        /// <summary>
        /// Opens a tab by using the tags defined in UITabSettings.
        /// </summary>
        /// <param name="tag"></param>
        public void openTabByTag(UITabSettings.TabTag tag)
        {
            // Both searches include inactive children, so tabs that are not currently shown are
            // found too.
            UITabGroup tabGroup = this.GetComponentInChildren<UITabGroup>(true);
            if (tabGroup == null)
            {
                Debug.LogWarning("This window doesn't have a UITabGroup component, can't open tab by tag.", this);
                return;
            }

            bool foundTag = false;
            UITabSettings[] tabSettingsComponents = this.GetComponentsInChildren<UITabSettings>(true);
            foreach (UITabSettings settings in tabSettingsComponents)
            {
                // The first UITabSettings with a matching tag wins; later duplicates are ignored.
                if (settings.tabTag == tag)
                {
                    tabGroup.openTab(settings.transform);
                    foundTag = true;
                    break;
                }
            }
            if (!foundTag)
            {
                Debug.LogWarning("This window doesn't have a tab with tag \"" + tag.ToString() + "\"", this);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.hovered = true;
            if (this.pinned)
            {
                // A pinned window is drawn at half alpha and turns fully opaque while hovered.
                this.StartCoroutine(this.animateFadeTo(1.0f, 0.2f));
            }

            // Hovering cancels a pending minimize and expands a minimized window.
            this.unMinimize();

            if (this.OnCursorEnter != null)
            {
                this.OnCursorEnter();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.hovered = false;
            if (this.pinned)
            {
                this.StartCoroutine(this.animateFadeTo(this.getTargetAlpha(), 0.2f));
            }

            // OnCursorExit is raised only if the mouse position is really outside the frame's
            // rect.
            if (!RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, Input.mousePosition))
            {
                if (this.OnCursorExit != null)
                {
                    this.OnCursorExit();
                }
            }
        }

        public void minimize()
        {
            // isAboutToMinimize keeps repeated calls from starting a second delayed coroutine
            // while one is waiting.
            if (this.windowSettings.minimizable && !this.isMinimized && !this.isClosed && !this.isAboutToMinimize)
            {
                this.isAboutToMinimize = true;
                this.delayedMinimizeCoroutine = this.StartCoroutine(this.delayedMinimize());
            }
        }

        /// <summary>
        /// Doesn't collapse while the left mouse button is held or the cursor is over the frame,
        /// then waits a further 0.25 s of real time. Calling unMinimize during the wait stops this
        /// coroutine.
        /// </summary>
        private IEnumerator delayedMinimize()
        {
            while (Input.GetMouseButton(0) || RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, Input.mousePosition))
            {
                yield return null;
            }

            yield return new WaitForSecondsRealtime(0.25f);
            this.isAboutToMinimize = false;
            this.isMinimized = true;

            // Locks the frame's width and gives it a 24 px floor, so the layout doesn't shrink it
            // sideways once the content leaves contentHolderTransform.
            this.minimizedLayoutElement = this.gameObject.AddComponent<LayoutElement>();
            this.minimizedLayoutElement.preferredWidth = this.rectTransform.rect.width;
            this.minimizedLayoutElement.minHeight = 24.0f;

            this.minimizer.gameObject.SetActive(true);

            // The minimizer starts at the content holder's exact size, so the content doesn't jump
            // when it is reparented.
            this.minimizerLayoutElement.preferredWidth = this.contentHolderTransform.rect.width;
            this.minimizerLayoutElement.preferredHeight = this.contentHolderTransform.rect.height;

            this.windowContent.rectTransform.SetParent(this.minimizerContentHolder, false);
            this.contentHolderTransform.gameObject.SetActive(false);

            if (this.resizer != null)
            {
                this.resizer.gameObject.SetActive(false);
            }

            ScriptableSingleton<SoundAssetManager>.Instance.uiWindowCollapse.play2D();

            float startHeight = this.minimizerLayoutElement.preferredHeight;
            float targetHeight = 0.0f;
            float t = 0.0f;

            while (t < 1.0f)
            {
                // A rate of 5 per second collapses the window in about 0.2 s of unscaled time, so
                // it also works while the game is paused. Raising offsetMax.y by the collapsed
                // amount slides the content up as it shrinks.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5.0f);
                float height = Mathfx.Coserp(startHeight, targetHeight, t);
                this.minimizerLayoutElement.preferredHeight = height;
                this.minimizerScrollView.offsetMax = new Vector2(this.minimizerScrollView.offsetMax.x, startHeight - height);

                // The background switches to the minimized sprite once the height drops below 30
                // px.
                if (height < 30.0f)
                {
                    this.windowBackground.sprite = this.windowBackgroundMinimized;
                }

                yield return null;
            }
        }


        /// <summary>
        /// UnMinimize
        /// </summary>
        /// <param name="instantly">When true, doesn't animate.</param>
        public void unMinimize(bool instantly = false)
        {
            // Always cancels a pending minimize, even when the window is not minimized yet.
            this.isAboutToMinimize = false;
            if (this.delayedMinimizeCoroutine != null)
            {
                this.StopCoroutine(this.delayedMinimizeCoroutine);
                this.delayedMinimizeCoroutine = null;
            }

            if (this.isMinimized)
            {
                if (this.minimizedLayoutElement != null)
                {
                    Destroy(this.minimizedLayoutElement);
                    this.minimizedLayoutElement = null;
                }

                // The expand sound is skipped for closed windows and while an expand is already
                // running.
                if (!this.isClosed && !this.isUnMinimizing)
                {
                    ScriptableSingleton<SoundAssetManager>.Instance.uiWindowExpand.play2D();
                }

                // The instant path stops any running expand animation and restores at once; close
                // uses this path through animateClose. When not instant, a closed window is not
                // animated.
                if (instantly)
                {
                    if (this.unMinimizeCoroutine != null)
                    {
                        this.StopCoroutine(this.unMinimizeCoroutine);
                        this.unMinimizeCoroutine = null;
                    }

                    this.unMinimizeInstantly();
                }
                else if (!this.isClosed && !this.isUnMinimizing)
                {
                    this.unMinimizeCoroutine = this.StartCoroutine(this.animateUnMinimize());
                }
            }
        }

        private IEnumerator animateUnMinimize()
        {
            this.isUnMinimizing = true;

            float startHeight = this.minimizerLayoutElement.preferredHeight;
            // Grows back to the content's own height at a rate of 10 per second, which takes about
            // 0.1 s, then restores the normal layout.
            float targetHeight = this.minimizerContentHolder.rect.height;
            float t = 0.0f;

            while (t < 1.0f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10.0f);
                float height = Mathfx.Sinerp(startHeight, targetHeight, t);
                this.minimizerLayoutElement.preferredHeight = height;
                this.minimizerScrollView.offsetMax = new Vector2(this.minimizerScrollView.offsetMax.x, targetHeight - height);

                if (height > 30.0f)
                {
                    this.windowBackground.sprite = this.windowBackgroundMaximized;
                }

                yield return null;
            }

            this.unMinimizeInstantly();
        }

        /// <summary>
        /// Shared end step for the instant and animated paths. It resets both flags and moves the
        /// content back under contentHolderTransform.
        /// </summary>
        private void unMinimizeInstantly()
        {
            this.isMinimized = false;
            this.isUnMinimizing = false;

            this.windowBackground.sprite = this.windowBackgroundMaximized;
            this.contentHolderTransform.gameObject.SetActive(true);
            this.windowContent.rectTransform.SetParent(this.contentHolderTransform, false);
            this.minimizer.gameObject.SetActive(false);

            // The resizer comes back only for windows that can actually be resized.
            if (this.resizer != null && this.windowSettings.resizeability != 0)
            {
                this.resizer.gameObject.SetActive(true);
            }
        }

        public void onForemostChanged(bool isForemost)
        {
            if (!isForemost)
            {
                this.inactiveWindowFadeout.CrossFadeAlpha(1.0f, 0.125f, true);
                // For windows with the builder mask bit, losing focus switches the construct
                // cursor back to default, unless a Builder is the active mouse tool. Regaining
                // focus switches a default cursor back to construct.
                if ((this.windowSettings.mask & UIWindowSettings.MASK_BUILDER) != 0 &&
                    ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.CONSTRUCT &&
                    !(GameController.Instance.getActiveMouseTool() is Builder))
                {
                    ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
                }
            }
            else
            {
                this.inactiveWindowFadeout.CrossFadeAlpha(0.0f, 0.0625f, true);
                if ((this.windowSettings.mask & UIWindowSettings.MASK_BUILDER) != 0 &&
                    ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.DEFAULT)
                {
                    ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.CONSTRUCT);
                }
            }
        }

        /// <summary>
        /// Alpha that fades return to: 0.5 for pinned windows, 1 otherwise.
        /// </summary>
        public float getTargetAlpha()
        {
            if (this.pinned)
            {
                return 0.5f;
            }

            return 1.0f;
        }

        public void setTitle(string text)
        {
            this.title = text;

            this.updateWindowTitle();
        }

        public void setSubtitle(string text)
        {
            this.subtitle = text;

            this.updateWindowTitle();
        }

        private void updateWindowTitle()
        {
            if (this.title != null)
            {
                this.titleText.text = this.title;
            }

            // The subtitle is appended to whatever the text holds after the title step. For
            // example, title "Shops" and subtitle "Burger" give "Shops - Burger".
            if (this.subtitle != null && this.subtitle.Length > 0)
            {
                this.titleText.text += " - " + this.subtitle;
            }
        }

        /// <summary>
        /// Toggles the pin state. The controller is told to recompute the foremost window because
        /// pinned state is involved there.
        /// </summary>
        public void pin()
        {
            this.pinned = !this.pinned;
            if (this.pinned)
            {
                this.pinButton.GetComponent<Image>().sprite = this.pinnedSprite;
            }
            else
            {
                this.pinButton.GetComponent<Image>().sprite = this.pinSprite;
            }

            UIWindowsController.Instance.updateForemostWindow();
        }

        public void close()
        {
            if (this.isClosing)
            {
                return;
            }

            // Builder windows are deregistered from GameController on close and registered again
            // in open and show.
            if (this.windowSettings.isBuilderWindow)
            {
                GameController.Instance.disableBuilderWindow(this.windowContent);
            }

            ScriptableSingleton<SoundAssetManager>.Instance.uiWindowDisappear.play2D();

            // Running open and expand coroutines are stopped so they cannot touch a frame that is
            // being closed or destroyed.
            if (this.openCoroutine != null)
            {
                this.StopCoroutine(this.openCoroutine);
                this.openCoroutine = null;
            }

            if (this.unMinimizeCoroutine != null)
            {
                this.StopCoroutine(this.unMinimizeCoroutine);
                this.unMinimizeCoroutine = null;
            }

            // Both flags are set before OnClose, so handlers see the window as closed. isClosing
            // goes back to false at the end of animateClose.
            this.isClosing = true;
            this.isClosed = true;

            if (this.OnClose != null)
            {
                this.OnClose(this);
            }

            // The second argument is true when the frame will be kept for reuse rather than
            // destroyed.
            UIWindowsController.Instance.removeWindow(this, !this.windowSettings.destroyWhenClosed);
            this.animateClose();
        }

        public void open()
        {
            if (this.windowSettings.isBuilderWindow)
            {
                GameController.Instance.enableBuilderWindow(this.windowContent);
            }

            if (this.isClosed)
            {
                // Opening a closed window closes every other window that shares a mask bit with
                // it. Pinned windows are closed too only if closeOthersEvenIfPinned is set. The
                // loop runs from the last index down, so it stays valid if closing a window
                // removes it from that list.
                if (this.windowSettings.mask != 0)
                {
                    IList<UIWindowFrame> activeWindows = UIWindowsController.Instance.getWindows();
                    for (int i = activeWindows.Count - 1; i >= 0; --i)
                    {
                        UIWindowFrame window = activeWindows[i];
                        if (window != this &&
                            (window.windowSettings.mask & this.windowSettings.mask) != 0 &&
                            (window.pinned == false || (window.pinned &&
                                                        this.windowSettings.closeOthersEvenIfPinned)))
                        {
                            window.close();
                        }
                    }
                }

                this.gameObject.SetActive(true);
                // Scale is reset in case a reused frame was left scaled.
                this.transform.localScale = Vector3.one;
                ScriptableSingleton<SoundAssetManager>.Instance.uiWindowAppear.play2D();
            }

            this.isClosing = false;
            this.isClosed = false;

            // This runs on every open, including a window that is already open, so collisions are
            // resolved again.
            this.openCoroutine = base.StartCoroutine(this.animateOpen());
        }

        public void hide()
        {
            if (this.isHidden)
            {
                return;
            }

            if (this.windowSettings.isBuilderWindow)
            {
                GameController.Instance.disableBuilderWindow(this.windowContent);
            }

            // Hiding only makes the frame invisible and click-through; it stays active and keeps
            // its open state, so show() can undo it.
            this.isHidden = true;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.alpha = 0.0f;
        }

        public void show()
        {
            if (!this.isHidden)
            {
                return;
            }

            if (this.windowSettings.isBuilderWindow)
            {
                GameController.Instance.enableBuilderWindow(this.windowContent);
            }

            this.isHidden = false;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.alpha = 1.0f;
        }

        /// <summary>
        /// Only updates the in-memory settings object for this window's name; nothing here writes
        /// it to storage.
        /// </summary>
        public void saveSettings()
        {
            WindowSettings windowSettings = Settings.Instance.getWindowSettings(this.getName());
            windowSettings.position = this.rectTransform.anchoredPosition;
            windowSettings.size = new Vector2(this.contentLayoutElement.preferredWidth, this.contentLayoutElement.preferredHeight);
        }

        public virtual string getName()
        {
            // Cuts the name at the first "(", which removes a Unity clone suffix. For example,
            // "ShopWindow(Clone)" becomes "ShopWindow", and a name without "(" is kept whole.
            int i = this.windowContent.gameObject.name.IndexOf("(");
            if (i < 0)
            {
                i = this.windowContent.gameObject.name.Length;
            }

            string s = this.windowContent.gameObject.name.Substring(0, i);
            return s;
        }

        public void addTitlebarButtonLeft(GameObject titlebarButton)
        {
            titlebarButton.transform.SetParent(this.leftButtonsContentHolderTransform, false);
            // Each new button is put first among its siblings, so the most recently added button
            // comes first.
            titlebarButton.transform.SetAsFirstSibling();
        }

        public void addTitlebarButtonRight(GameObject titlebarButton)
        {
            titlebarButton.transform.SetParent(this.rightButtonsContentHolderTransform, false);
            titlebarButton.transform.SetAsFirstSibling();
        }

        public void highlight()
        {
            this.StartCoroutine(this.animateHighlight());
        }

        private IEnumerator animateHighlight()
        {
            // Blinks by fading to 0.75, 1, 0.75 and then the resting alpha, at 0.1 s per step.
            float blinkDuration = 0.1f;
            yield return this.StartCoroutine(this.animateFadeTo(0.75f, blinkDuration));
            yield return this.StartCoroutine(this.animateFadeTo(1.0f, blinkDuration));
            yield return this.StartCoroutine(this.animateFadeTo(0.75f, blinkDuration));
            yield return this.StartCoroutine(this.animateFadeTo(this.getTargetAlpha(), blinkDuration));
        }

        private IEnumerator animateFadeTo(float alpha, float duration = 0.2f)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                // Each frame moves alpha from its current value toward the target by the growing
                // fraction t, which gives an ease-out. Lerp clamps t at 1, so the last step lands
                // exactly on the target.
                t += Time.unscaledDeltaTime * (1.0f / duration);
                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, alpha, t);
                yield return null;
            }
        }

        /// <summary>
        /// Not animated: closing takes effect at once. A kept frame is un-minimized instantly so it
        /// opens again at full size.
        /// </summary>
        private void animateClose()
        {
            this.canvasGroup.blocksRaycasts = false;

            if (this.windowSettings.destroyWhenClosed)
            {
                Destroy(this.gameObject);
            }
            else
            {
                this.unMinimize(true);
                this.gameObject.SetActive(false);
            }

            this.isClosing = false;
        }

        private IEnumerator animateOpen()
        {
            this.canvasGroup.blocksRaycasts = true;
            // Waits until the end of the frame so layout has settled before collisions with other
            // windows are resolved.
            yield return new WaitForEndOfFrame();
            UIWindowsController.Instance.resolveWindowCollisions(this);
        }

        private IEnumerator animateHide()
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                // A rate of 3 per second runs the fade for about a third of a second, easing from
                // the current alpha toward 0.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3.0f);
                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 0.0f, t);
                yield return null;
            }
        }

        private IEnumerator animateShow()
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                // Same curve as animateHide, easing toward full alpha.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3.0f);
                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 1.0f, t);
                yield return null;
            }
        }
    }
}
