/*
 * Single pop-up that slides a notification in from the right and holds it for a time that grows
 * with the length of its text. It keeps waiting while hovered and then slides the notification
 * out. NotificationBar hands it the next queued notification only while isVisible is false.
 */
#pragma warning disable 649

using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{

	public class NotificationPeekEntry : NotificationEntry, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		private bool hovered;

		private RectTransform rectTransform;
		public bool isVisible { get; private set; }

		private CanvasGroup canvasGroup;

		private void Awake()
		{
			this.rectTransform = GetComponent<RectTransform>();
			this.canvasGroup = GetComponent<CanvasGroup>();

			var pos = this.rectTransform.anchoredPosition;
			pos.x = rectTransform.rect.width;
			this.rectTransform.anchoredPosition = pos;

			this.canvasGroup.alpha = 0f;
		}

		/// <summary>
		/// StartCoroutine runs animateSlideOut up to its first yield immediately, so isVisible is
		/// already true when this returns and the bar hands over no other notification that frame.
		/// </summary>
		public override void setNotification(Notification notification, bool ongoingNotification)
		{
			base.setNotification(notification, ongoingNotification);

			notification.onPeek();
			StartCoroutine(this.animateSlideOut());
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.hovered = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			this.notification.handleClick();
		}

		private IEnumerator animateSlideOut()
		{
			isVisible = true;

			var notificationStyle = NotificationBar.Instance.getNotificationStyle(notification.type);

			yield return new WaitForEndOfFrame();

			if (notificationStyle.sound != null)
			{
				notificationStyle.sound.play2D();
			}

			var pos = rectTransform.anchoredPosition;

			var t = 0f;
			// Slides in over 0.5 s while fading from transparent to opaque.
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);
				pos.x = Mathfx.QuinticOut(rectTransform.rect.width, 0, t);
				rectTransform.anchoredPosition = pos;
				canvasGroup.alpha = Mathfx.QuinticOut(0, 1, t);
				yield return null;
			}

			int totalLength = 0;
			if (notification.headerText != null)
			{
				totalLength += notification.headerText.Length;
			}

			if (notification.additionalText != null)
			{
				totalLength += notification.additionalText.Length;
			}

			// Holds for 5 s plus one second per 35 characters, e.g. 40 header and 30 extra
			// characters give 7 s.
			yield return new WaitForSecondsRealtime(5f + (float) totalLength / 35);

			while (hovered)
			{
				yield return null;
			}

			t = 0f;
			// Slides out in 0.1 s; clearing isVisible afterwards lets the next queued notification
			// in.
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10);
				pos.x = Mathfx.QuinticIn(0, rectTransform.rect.width, t);
				rectTransform.anchoredPosition = pos;
				yield return null;
			}

			this.canvasGroup.alpha = 0f;
			this.isVisible = false;
		}
	}
}
