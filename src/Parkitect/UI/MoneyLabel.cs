/*
 * A floating money amount on the world overlay, colored by sign, that tracks either a world point
 * or a fixed screen position. Its position, offset and amount live in a
 * MoneyLabelMerger.MoneyLabel record that the properties forward to. LateUpdate repositions it
 * each frame. floatAwayFast and floatAwaySlow activate it, replace any running animation, drift it
 * up for positive amounts or down for negative ones, fade it and destroy the object.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MoneyLabel : MonoBehaviour
    {
        public MoneyLabelMerger.MoneyLabel label;
        
        [SerializeField] private TextMeshProUGUI moneyText;
        [SerializeField] private TextMeshProUGUI additionalText;
        [SerializeField] private Color positiveColor;
        [SerializeField] private Color negativeColor;

        public bool useWorldPosition
        {
            get => label.useWorldPosition;
            set => label.useWorldPosition = value;
        }
        public Vector3 screenOffset
        {
            get => label.screenOffset;
            set => label.screenOffset = value;
        }
        public Vector3 worldPosition
        {
            get => label.worldPosition;
            set => label.worldPosition = value;
        }
        public Vector3 screenPosition
        {
            get => label.screenPosition;
            set => label.screenPosition = value;
        }
        public float money
        {
            get => label.money;
            set => label.money = value;
        }

        private CanvasGroup canvasGroup;
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            
            // Starts hidden; setMoney or the floatAway methods show it.
            gameObject.SetActive(false);
            additionalText.gameObject.SetActive(false);

            useWorldPosition = true;
            screenOffset = Vector3.zero;
        }

        private void Start()
        {
            rectTransform.SetParent(UIWorldOverlayController.Instance.transform, false);

            updatePosition();
        }

        /// <summary>
        /// Drift distance per animation; Mathf.Sign gives 1 for zero, so a zero amount drifts up
        /// like a positive one.
        /// </summary>
        private Vector3 screenOffsetTarget = Vector3.up * 30;
        
        private void LateUpdate()
        {
            updatePosition();
        }

        public void floatAwayFast()
        {
            updateMoneyColor();
            gameObject.SetActive(true);
            // Stopping first means a second call replaces the running animation instead of running
            // two at once.
            StopAllCoroutines();
            StartCoroutine(animateFast());
        }
        
        public void floatAwaySlow()
        {
            updateMoneyColor();
            gameObject.SetActive(true);
            StopAllCoroutines();
            StartCoroutine(animateSlow());
        }

        IEnumerator animateFast()
        {
            var startScreenOffset = screenOffset;
            var targetScreenOffset = startScreenOffset + screenOffsetTarget * Mathf.Sign(money);
            float t = 0;

            while (t < 1f)
            {
                // t gains 2 per real second, so the drift and the fade run together over 0.5 s.
                t += Time.unscaledDeltaTime * 2;

                screenOffset = Vector3.Lerp(startScreenOffset, targetScreenOffset, Mathfx.Sinerp(0, 1, t));
                canvasGroup.alpha = Mathfx.Coserp(1, 0, t);
                
                yield return null;
            }
            
            Destroy(gameObject);
        }
        
        IEnumerator animateSlow()
        {
            var startScreenOffset = screenOffset;
            var targetScreenOffset = startScreenOffset + screenOffsetTarget * Mathf.Sign(money);
            float t = 0;

            while (t < 1f)
            {
                // Drift takes 0.2 s, then the label holds for 0.5 s of real time and fades over
                // 0.125 s.
                t += Time.unscaledDeltaTime * 5;
                
                screenOffset = Vector3.Lerp(startScreenOffset, targetScreenOffset, Mathfx.Sinerp(0, 1, t));
                yield return null;
            }
            
            yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.5f));

            t = 0;

            while (t < 1f)
            {
                t += Time.unscaledDeltaTime * 8;
                canvasGroup.alpha = Mathfx.Coserp(1, 0, t);
                yield return null;
            }
            
            Destroy(gameObject);
        }


        private void updatePosition()
        {
            var cam = Camera.main;
            // Without a main camera the position is left unchanged.
            if (cam == null)
            {
                return;
            }

            if (useWorldPosition)
            {
                var screenPosition = cam.WorldToScreenPoint(worldPosition) + screenOffset;
                // Depth is divided by 100 before the overlay position is set.
                screenPosition.z /= 100f; 
                rectTransform.position = screenPosition;
            }
            else
            {
                // Screen mode uses the stored screen position plus the offset directly.
                rectTransform.position = screenPosition + screenOffset;
            }
            rectTransform.ForceUpdateRectTransforms();
        }

        public void setMoney(float money)
        {
            gameObject.SetActive(true);
            this.money = money;

            updateMoneyColor();
            updatePosition();
        }

        public void updateMoneyColor()
        {
            // Zero uses the positive color.
            if (money < 0f)
            {
                moneyText.color = negativeColor;
            }
            else
            {
                moneyText.color = positiveColor;
            }
            moneyText.text = TextUtility.formatMoney(money);
        }

        public void setAdditionalText(string text)
        {
            // Null or empty text hides the extra line.
            if (string.IsNullOrEmpty(text))
            {
                additionalText.gameObject.SetActive(false);
                return;
            }
            
            additionalText.gameObject.SetActive(true);
            additionalText.text = text;
        }
    }
}
