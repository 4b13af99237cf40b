/*
 * Scrolls a credits list from top to bottom on its own in unscaled time, lets the player take over
 * with movement keys or the scroll view, and loads the campaign menu once the end has been shown
 * for ten seconds. LateUpdate compares the scroll position with the one it recorded last frame to
 * tell player input from its own movement. After any player input it pauses auto-scroll and shows
 * the scrollbar.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CreditsController : MonoBehaviour
    {
        public float duration = 90.0f;

        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private LayoutElement screenHeightSpacer;
        [SerializeField] private LayoutElement[] screenHeightHalfSpacers;

        [SerializeField] private CanvasGroup scrollbarCanvasGroup;

        [SerializeField] private CaldavoEvent backgroundMusic;
        public Color fadeBackgroundToColor;

        private bool showScrollbar = false;

        private float autoScrollTimer = 1000.0f;
        private float scrollSpeed;
        private float reachedEndTimer;
        private float lastAutoScrollPosition;
        
        private MHandle backgroundMusicInstance;
        private string[] keysMoveUpDown = new []{"CameraMoveUp", "CameraMoveDown"};

        private void Awake()
        {
            // Sized once from the screen height at wake, so the full spacer spans one screen and
            // each half spacer spans half a screen.
            screenHeightSpacer.minHeight = Screen.height;

            foreach (var spacer in screenHeightHalfSpacers)
            {
                var layoutElement = spacer;
                layoutElement.minHeight = Screen.height / 2.0f;
            }

            scrollbarCanvasGroup.alpha = 0.0f;
        }

        private void Start()
        {
            // 1 is the top of the content; recording it keeps the first LateUpdate from taking
            // this jump for player scrolling.
            scrollRect.verticalNormalizedPosition = 1.0f;
            lastAutoScrollPosition = scrollRect.verticalNormalizedPosition;

            HotkeyManager.setup();
            // Escape leads back to the campaign menu; OnDestroy removes the same delegate.
            EscapeHierarchy.Instance.push(returnToMapScreen);

            StartCoroutine(fadeBackgroundColor());
            backgroundMusicInstance = backgroundMusic.play2D(-1.0f);

            // The first auto-scroll begins after five unscaled seconds.
            autoScrollTimer = 5.0f;
        }

        private void OnDestroy()
        {
            if (backgroundMusicInstance != null)
                backgroundMusicInstance.Stop(10.0f);

            EscapeHierarchy.Instance.remove(returnToMapScreen);
        }

        private void LateUpdate()
        {
            if (InputManager.getKey(keysMoveUpDown))
            {
                // Key scrolling moves at most a tenth of the normalized range per second, so about
                // ten seconds for the whole list.
                float newScrollPosition = scrollRect.verticalNormalizedPosition + InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp") * Time.deltaTime/10.0f;
                scrollRect.verticalNormalizedPosition = Mathf.Clamp01(newScrollPosition);
            }
            
            // The auto-scroll below records its own result at the end of each frame, so any
            // movement found here came from the player.
            if (scrollRect.verticalNormalizedPosition != lastAutoScrollPosition)
            {
                autoScrollTimer = 2.0f;
                showScrollbar = true;
                scrollSpeed = 0.0f;
                reachedEndTimer = 0.0f;
                lastAutoScrollPosition = scrollRect.verticalNormalizedPosition;
            }

            if (showScrollbar)
            {
                // The scrollbar fades in over a quarter second and fades out over one second.
                scrollbarCanvasGroup.alpha = Mathf.Clamp01(scrollbarCanvasGroup.alpha + Time.deltaTime * 4.0f);
            }
            else
            {
                scrollbarCanvasGroup.alpha = Mathf.Clamp01(scrollbarCanvasGroup.alpha - Time.deltaTime);
            }

            if (autoScrollTimer > 0.0f)
            {
                autoScrollTimer -= Time.unscaledDeltaTime;
                return;
            }

            showScrollbar = false;

            // Speed ramps up by 0.05 per second and is capped at 1/duration, so the whole list
            // takes at least duration seconds (90 gives about 0.011 per second). The third cap
            // slows it near the bottom: with duration 90 it is three times the position, so speed
            // shrinks below about 0.0037. Its floor of 0.001 still lets the list reach the end.
            scrollSpeed += Time.unscaledDeltaTime / 20.0f;
            scrollSpeed = Mathf.Min(scrollSpeed, 1.0f/duration);
            scrollSpeed = Mathf.Min(scrollSpeed, Mathf.Max(0.001f, scrollRect.verticalNormalizedPosition * duration / 30.0f) );

            scrollRect.verticalNormalizedPosition =  Mathf.Clamp01(scrollRect.verticalNormalizedPosition - scrollSpeed * Time.unscaledDeltaTime);

            // Once the list has sat at the bottom for ten unscaled seconds, it returns to the
            // campaign menu.
            if (scrollRect.verticalNormalizedPosition <= 0.0001f)
            {
                reachedEndTimer += Time.unscaledDeltaTime;
            
                if(reachedEndTimer > 10.0f)
                    returnToMapScreen();
            }

            // Recording the auto-scrolled position keeps the check above from treating it as
            // player input.
            lastAutoScrollPosition = scrollRect.verticalNormalizedPosition;
        }

        private IEnumerator fadeBackgroundColor()
        {
            // Lerps the camera background from its current colour to fadeBackgroundToColor over
            // six unscaled seconds.
            Color startBackgroundColor = Camera.main.backgroundColor;

            float t = 0.0f;

            while (t < 1.0f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 6.0f);
                Camera.main.backgroundColor = Color.Lerp(startBackgroundColor, fadeBackgroundToColor, t);

                yield return null;
            }
        }

        private void returnToMapScreen()
        {
            LoadingScreen.transitionToScene("campaignMenu");
        }
    }
}
