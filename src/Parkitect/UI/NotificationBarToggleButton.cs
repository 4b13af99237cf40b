/*
 * Button that opens the notification bar. Its alpha eases to full while hovered and to a faded
 * value otherwise, and stays fully opaque while the alert counter is active. It pops its scale for
 * each new peek and loops an expanding, fading ring while NotificationBar reports ongoing entries.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class NotificationBarToggleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private GameObject alertCounter;
		[SerializeField] private Image alertBackground;

		Coroutine animateCoroutine;
		private Coroutine fadeAlphaCoroutine;
		private Coroutine alertBackgroundCoroutine;
		private CanvasGroup canvasGroup;

		const float fadedAlpha = 0.25f;
		private float targetAlpha = fadedAlpha;

		private bool hovered;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = fadedAlpha;

			this.alertBackground.gameObject.SetActive(false);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.targetAlpha = 1f;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.targetAlpha = fadedAlpha;
		}

		public void animateNewNotification()
		{
			// A pop that is still running is not restarted, so several notifications in quick
			// succession produce a single pop.
			if (animateCoroutine == null)
			{
				animateCoroutine = StartCoroutine(animate());
			}
		}

		private IEnumerator animate()
		{
			float t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.deltaTime * 6);
				// Scale follows a half sine that peaks at 1.125 when t is 0.5; t gains 6 per
				// scaled second, so the pop lasts about 0.17 s.
				gameObject.transform.localScale = Vector3.one + Vector3.one / 8 * Mathf.Sin(Mathf.PI * t);
				yield return null;
			}

			animateCoroutine = null;
		}

		private void Update()
		{
			float alpha = targetAlpha;
			if (alertCounter.activeSelf)
			{
				alpha = 1f;
			}

			// Lerping by 20 times deltaTime closes about a third of the remaining gap each frame
			// at 60 fps.
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, alpha, Time.deltaTime * 20f);
		}

		public void startAnimateAlertBackground()
		{
			if (this.alertBackgroundCoroutine == null)
			{
				this.alertBackgroundCoroutine = StartCoroutine(this.animateAlertBackground());
			}
		}

		public void stopAnimateAlertBackground()
		{
			if (this.alertBackgroundCoroutine != null)
			{
				StopCoroutine(this.alertBackgroundCoroutine);
				this.alertBackground.gameObject.SetActive(false);
				this.alertBackgroundCoroutine = null;
			}
		}

		private IEnumerator animateAlertBackground()
		{
			this.alertBackground.gameObject.SetActive(true);

			while (true)
			{
				float t = 0f;
				while (t < 1f)
				{
					// Each cycle takes 2 unscaled seconds, growing the ring from scale 0 to 1
					// while its alpha falls from 1 to 0. The outer loop repeats until
					// stopAnimateAlertBackground stops the ring and hides it.
					t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 0.5f);
					var c = this.alertBackground.color;
					c.a = 1f - t;
					this.alertBackground.color = c;
					this.alertBackground.transform.localScale = Vector3.one * t;
					yield return null;
				}
			}
		}
	}
}
