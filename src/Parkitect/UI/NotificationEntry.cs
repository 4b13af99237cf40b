/*
 * Base display for a notification: setNotification stores it, looks up the style for its type from
 * NotificationBar.Instance and applies the icon, colours and texts. Subclasses call the base first
 * and then add their own behaviour, and their click handlers use the stored notification.
 */
#pragma warning disable 649

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// Handles notification ui entities. does not handle any animation part.
	/// </summary>
	public abstract class NotificationEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI headerText;
		[SerializeField] private TextMeshProUGUI additionalText;
		[SerializeField] private Image background;
		[SerializeField] private Image icon;
		

		protected Notification notification;

		public virtual void setNotification(Notification notification, bool ongoingNotification)
		{
			this.notification = notification;

			NotificationStyle notificationStyle = NotificationBar.Instance.getNotificationStyle(notification.type);

			// A style without an icon hides the icon image.
			if (notificationStyle.icon != null)
			{
				this.icon.gameObject.SetActive(true);
				this.icon.sprite = notificationStyle.icon;
				this.icon.color = notificationStyle.iconColor;
			}
			else
			{
				this.icon.gameObject.SetActive(false);
			}

			// The background takes the style's colour but keeps its own alpha, e.g. a red style on
			// a prefab with alpha 0.8 gives red at 0.8.
			float backgroundAlpha = this.background.color.a;
			var backgroundAlphaChanged = notificationStyle.backgroundColor;
			backgroundAlphaChanged.a = backgroundAlpha;
			this.background.color = backgroundAlphaChanged;

			this.headerText.color = notificationStyle.textColor;
			this.additionalText.color = notificationStyle.textColor;

			this.headerText.text = notification.headerText;
			setAdditionalText(notification.additionalText);
		}

		public void setAdditionalText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				additionalText.gameObject.SetActive(false);
			}
			else
			{
				additionalText.gameObject.SetActive(true);
				additionalText.text = text;
			}
		}
	}
}
