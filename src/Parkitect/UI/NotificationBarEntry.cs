/*
 * Bar list entry that adds a completion slider and a cancel action on top of the shared
 * notification display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class NotificationBarEntry : NotificationEntry
	{
		[SerializeField] private Slider completionSlider;

		public override void setNotification(Notification notification, bool ongoingNotification)
		{
			base.setNotification(notification, ongoingNotification);

			// The slider shows only for ongoing notifications that have a progress callback;
			// otherwise the component is disabled, so Update stops polling.
			bool visibleCancelButton = ongoingNotification && notification.getCompletionPercent != null;
			this.completionSlider.gameObject.SetActive(visibleCancelButton);
			if (!visibleCancelButton)
			{
				this.enabled = false;
			}
		}

		public void onClick()
		{
			this.notification.handleClick();
		}

		public void cancel()
		{
			// Deactivating and unparenting come before the bar recounts, since Destroy takes
			// effect only at the end of the frame.
			gameObject.SetActive(false);
			gameObject.transform.SetParent(null, false);
			
			NotificationBar.Instance.onNotificationBarEntryCanceled(this);
			
			Destroy(this.gameObject);
		}

		public void Update()
		{
			if (notification.getCompletionPercent != null)
			{
				completionSlider.normalizedValue = notification.getCompletionPercent.Invoke();
			}
		}
	}
}
