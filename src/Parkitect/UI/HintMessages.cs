/*
 * Shows tutorial hints in one panel that fades in when its first entry appears and fades out when
 * the last is removed. Messages come from the serialized array and are indexed by identifier in
 * Awake. setVisible creates or destroys one HintMessageEntry per message under content, and does
 * nothing while the tutorial setting is off. hideAll fades the panel out but leaves the entries
 * until the next show destroys them. While the panel is shown, hovering dims it to a quarter
 * alpha, and leaving restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    public class HintMessages : MonoBehaviour, IExtractString
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; setVisible returns null while it is unset.
        /// </summary>
        public static HintMessages Instance {
            get;
            private set;
        }

        public Canvas canvas;
        [SerializeField]
        private RectTransform content;
        private CanvasGroup canvasGroup;

        [Serializable]
        public class Message
        {
            /// <summary>
            /// Key used by setVisible; when identifiers repeat, Awake keeps the later array entry.
            /// </summary>
            public string identifier;
            public string title;
            [Multiline]
            public string text;
    
            /// <summary>
            /// Yields the two localizable strings, title then text.
            /// </summary>
            public IEnumerable<string> extractString()
            {
                yield return title;
                yield return text;
            }
        }

        public Message[] messages;
        private readonly Dictionary<string, Message> messagesByIdentifier = new Dictionary<string, Message>();
        /// <summary>
        /// Its count decides when the panel fades: an empty map lets show start animateShow, and
        /// emptying it makes setVisible call hideAll.
        /// </summary>
        private Dictionary<Message, HintMessageEntry> visibleMessages = new Dictionary<Message, HintMessageEntry>();

        private RectTransform rectTransform;
        /// <summary>
        /// Set by hideAll so that the next show destroys the entries that faded out with the panel.
        /// </summary>
        private bool destroyAllOnShow;
        /// <summary>
        /// Lets a new hide or show animation stop the running one first.
        /// </summary>
        private Coroutine animateHideShowCoroutine;

        private bool hovered;
        /// <summary>
        /// True from the start of animateShow until animateHide begins; hover dimming reacts only
        /// while it is set.
        /// </summary>
        private bool active;

        private void Awake()
        {
            Instance = this;
            canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = GetComponent<RectTransform>();

            // Removes entries placed under content in the editor, so visibleMessages accounts for
            // every entry.
            var oldEntries = content.GetComponentsInChildren<HintMessageEntry>();
            foreach (var entry in oldEntries)
            {
                Destroy(entry.gameObject);
            }

            if (messages != null)
            {
                foreach (var message in messages)
                {
                    messagesByIdentifier[message.identifier] = message;
                }
            }
        }
        
        private void Start()
        {
            canvasGroup.alpha = 0;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            bool containsPoint = RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
            if (containsPoint != hovered)
            {
                // hovered can only become true while active, so while inactive it stays false and
                // no callback fires.
                hovered = containsPoint && active;
                if (active)
                {
                    if (hovered)
                    {
                        onPointerEnter();
                    }
                    else
                    {
                        onPointerExit();
                    }
                }
            }
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Returns Instance so calls can be chained. An unknown identifier gives a null message:
        /// showing it still activates the panel, and hiding it changes nothing.
        /// </summary>
        public HintMessages setVisible(string messageIdentifier, bool visible = true)
        {
            if (Instance == null)
            {
                return null;
            }

            if (!Settings.Instance.tutorialEnabled)
            {
                return Instance;
            }

            if (visible)
            {
                Instance.show(Instance.getMessageByIdentifier(messageIdentifier));
            }
            else
            {
                Instance.hide(Instance.getMessageByIdentifier(messageIdentifier));
                
                if (visibleMessages.Count <= 0)
                {
                    hideAll();
                }
            }

            return Instance;
        }

        public void hideAll()
        {
            // Coroutines can only start on an active object, so an inactive panel just gets alpha
            // 0 and its entries are not marked for removal.
            if (gameObject.activeInHierarchy)
            {
                destroyAllOnShow = true;
                    
                if (animateHideShowCoroutine != null)
                {
                    StopCoroutine(animateHideShowCoroutine);
                }
                animateHideShowCoroutine = StartCoroutine(animateHide());
            }
            else
            {
                canvasGroup.alpha = 0;
            }
        }

        public void hintMessagesEnabledChanged()
        {
            // Turning the setting on fades the panel back in only if its canvas is inactive and
            // entries remain; turning it off fades out without touching the entries.
            if (Settings.Instance.tutorialEnabled)
            {
                if (!canvas.gameObject.activeSelf && visibleMessages.Count > 0)
                {
                    if (animateHideShowCoroutine != null)
                    {
                        StopCoroutine(animateHideShowCoroutine);
                    }
                    animateHideShowCoroutine = StartCoroutine(animateShow());
                } 
            }
            else
            {
                if (animateHideShowCoroutine != null)
                {
                    StopCoroutine(animateHideShowCoroutine);
                }
                animateHideShowCoroutine = StartCoroutine(animateHide());
            }
        }

        private Message getMessageByIdentifier(string messageIdentifier)
        {
            Message message = null;
            // A missing identifier logs a warning and returns null, which both show and hide
            // accept.
            if (!messagesByIdentifier.TryGetValue(messageIdentifier, out message))
            {
                Debug.LogWarning("Can't find hint message " + messageIdentifier);
            }

            return message;
        }

        private void show(Message message)
        {
            // Activation comes first so the coroutines below can start.
            gameObject.SetActive(true);
            if (destroyAllOnShow)
            {
                foreach (HintMessageEntry entry in visibleMessages.Values)
                {
                    Destroy(entry.gameObject);
                }
                visibleMessages.Clear();
                destroyAllOnShow = false;
            }

            // Each message gets at most one entry, so showing it again does nothing.
            if (message != null && !visibleMessages.ContainsKey(message))
            {
                HintMessageEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.hintMessageEntryGO);
                entry.transform.SetParent(content, false);
                entry.Message = message;

                // Checked before the entry is added, so only the first entry of an empty panel
                // starts the fade-in.
                if (visibleMessages.Count <= 0)
                {
                    if (animateHideShowCoroutine != null)
                    {
                        StopCoroutine(animateHideShowCoroutine);
                    }
                    StartCoroutine(animateShow());
                }
                
                visibleMessages[message] = entry;
            }
        }

        private void hide(Message message)
        {
            if (message == null) return;

            HintMessageEntry entry;
            if (!visibleMessages.TryGetValue(message, out entry))
            {
                return;
            }
            
            Destroy(entry.gameObject);
            visibleMessages.Remove(message);
        }

        public IEnumerable<object> extractString()
        {
            foreach (Message message in messages)
            {
                foreach (string str in message.extractString())
                {
                    yield return str;
                }
            }
        }

        /// <summary>
        /// Time advances by three times the unscaled delta, so the fade takes about a third of a
        /// second even while game time is paused. Lerping from the current alpha with a growing t
        /// eases out and reaches 0 at t = 1; then the panel is deactivated.
        /// </summary>
        private IEnumerator animateHide()
        {
            active = false;
            float time = 0;
            while (time < 1)
            {
                time = Mathf.Clamp01(time + Time.unscaledDeltaTime * 3);
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, time);
                yield return null;
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Same timing as animateHide, ending at alpha 1 with the panel active.
        /// </summary>
        private IEnumerator animateShow()
        {
            active = true;
            gameObject.SetActive(true);

            float time = 0;
            while (time < 1)
            {
                time = Mathf.Clamp01(time + Time.unscaledDeltaTime * 3);
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, time);
                yield return null;
            }
        }

        public void onPointerEnter()
        {
            if (animateHideShowCoroutine != null)
            {
                StopCoroutine(animateHideShowCoroutine);
            }
            StartCoroutine(animateFadeOut());
        }

        public void onPointerExit()
        {
            if (animateHideShowCoroutine != null)
            {
                StopCoroutine(animateHideShowCoroutine);
            }
            StartCoroutine(animateFadeIn());
        }
        
        /// <summary>
        /// Interpolates from the alpha captured at start at six times the unscaled delta, so it
        /// takes about a sixth of a second.
        /// </summary>
        private IEnumerator animateFadeOut()
        {
            float startAlpha = canvasGroup.alpha;
            float time = 0;
            while (time < 1)
            {
                time = Mathf.Clamp01(time + Time.unscaledDeltaTime * 6);
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 0.25f, time);
                yield return null;
            }
        }
        
        private IEnumerator animateFadeIn()
        {
            float startAlpha = canvasGroup.alpha;
            float time = 0;
            while (time < 1)
            {
                time = Mathf.Clamp01(time + Time.unscaledDeltaTime * 6);
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 1f, time);
                yield return null;
            }
        }
    }
}
