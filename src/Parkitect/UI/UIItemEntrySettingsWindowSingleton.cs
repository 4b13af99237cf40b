/*
 * Base for small popup settings windows, with at most one open window per subclass type.
 * getInstance instantiates the given prefab under the windows controller on the first call and
 * returns the existing window afterwards. close raises onClose, clears the instance slot at once,
 * then fades and vertically shrinks the window before destroying it. Opening fades and grows the
 * window after the first layout pass, and any left click outside it closes it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class UIItemEntrySettingsWindowSingleton<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler where T : UIItemEntrySettingsWindowSingleton<T>, new()
    {
        /// <summary>
        /// Static in a generic class, so each T has its own slot.
        /// </summary>
        protected static UIItemEntrySettingsWindowSingleton<T> instance;

        private bool hovered;

        private CanvasGroup canvasGroup;

        public delegate void OnCloseHandler();
        public event OnCloseHandler onClose;

        protected virtual void Awake()
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
            StartCoroutine(animateOpen());
        }

        protected static T getInstance(T tGO)
        {
            if (instance == null)
            {
                instance = Instantiate(tGO);
                instance.transform.SetParent(UIWindowsController.Instance.transform, false);
                instance.transform.SetAsLastSibling();
            }
            
            return (T)instance;
        }

        public static void closeOpenInstance()
        {
            if (instance != null)
            {
                instance.close();
            }
        }

        public void close()
        {
            onClose?.Invoke();

            // Cleared before the close animation, so getInstance can create a new window while
            // this one is still fading out.
            instance = null;
            StartCoroutine(animateClose());
        }

        private IEnumerator animateClose()
        {
            float animateStep = 0f;
            while (animateStep < 1f)
            {
                // At 10 per second of unscaled time, the animation lasts about a tenth of a second
                // and still runs while the game's time scale is zero.
                animateStep += Time.unscaledDeltaTime * 10f;
                canvasGroup.alpha = 1f - animateStep;
                transform.localScale = new Vector3(1f, 1f - animateStep, 1f);
                yield return null;
            }

            Destroy(gameObject);
        }

        private IEnumerator animateOpen()
        {
            canvasGroup.alpha = 0f;

            // can only clamp when rect bounds are final => wait for layout update
            yield return new WaitForEndOfFrame();
            GetComponent<RectTransform>().ClampToScreenBounds();

            float animateStep = 0f;
            while (animateStep < 1f)
            {
                animateStep += Time.unscaledDeltaTime * 10f;
                animateStep = Mathf.Min(animateStep, 1f);
                canvasGroup.alpha = animateStep;
                transform.localScale = new Vector3(1f, animateStep, 1f);
                yield return null;
            }
            canvasGroup.alpha = 1f;
            transform.localScale = Vector3.one;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && !hovered)
            {
                close();
            }
        }
    }
}
