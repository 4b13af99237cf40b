/*
 * Shows one on-screen notification. setValues fills in or hides the header and body texts. Once
 * the object is first active, Start runs animate: it fades the CanvasGroup in over about 0.1 s,
 * holds for 5 s, then fades out over 0.5 s while rising 10 units, and finally destroys the object.
 * All timing uses unscaled time, so it ignores Time.timeScale.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class SystemNotification : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI headerText;

		[SerializeField]
		private TextMeshProUGUI contentText;

		public RectTransform rectTransform
		{
			get;
			private set;
		}

		private const float fadeOutCountdown = 5f;

		private const float offsetDistance = 10f;

		private CanvasGroup canvasGroup;

		private void Awake()
		{
			this.canvasGroup = base.GetComponent<CanvasGroup>();
			this.rectTransform = base.GetComponent<RectTransform>();
		}

		private void Start()
		{
			base.StartCoroutine(this.animate());
		}

		public void setValues(string header, string content)
		{
			// A null or empty header hides its text object rather than leaving a blank line;
			// content below is handled the same way.
			if (!string.IsNullOrEmpty(header))
			{
				this.headerText.text = header;
			}
			else
			{
				this.headerText.gameObject.SetActive(false);
			}
			if (!string.IsNullOrEmpty(content))
			{
				this.contentText.text = content;
				return;
			}
			this.contentText.gameObject.SetActive(false);
		}

		private IEnumerator animate()
		{
			float t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10f);
				this.canvasGroup.alpha = t;
				yield return null;
			}
			yield return base.StartCoroutine(this.fadeOut(5f));
		}

		private IEnumerator fadeOut(float countdownDuration)
		{
			yield return base.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(countdownDuration));
			// startY is read once after the wait, so the 10-unit rise starts from wherever the
			// manager placed the notification.
			float startY = base.transform.position.y;
			float t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2f);
				this.canvasGroup.alpha = 1f - t;
				Vector3 position = base.transform.position;
				position.y = Mathf.Lerp(startY, startY + 10f, t);
				base.transform.position = position;
				yield return null;
			}
			UnityEngine.Object.Destroy(base.gameObject);
			yield break;
		}
	}
}
