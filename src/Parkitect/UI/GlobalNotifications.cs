/*
 * Rate-limits notifications per string key: each notify overload shows its notification through
 * NotificationBar.Instance only when hasCooldownOn is false, then stores the current
 * ThreadTime.realTime as that key's last shown time.
 */
using System;
using System.Collections.Generic;

namespace Parkitect.UI
{
	public class GlobalNotifications
	{
		private readonly Dictionary<string, float> identifierCooldowns = new Dictionary<string, float>();
		private const float COOLDOWN = 600f;

		/// <summary>
		/// True only if the key was shown before and less than cooldown has passed since; e.g.
		/// shown at 100 with cooldown 600, a call at 500 (gap 400) is blocked and one at 700 (gap
		/// 600) goes through.
		/// </summary>
		public bool hasCooldownOn(string notificationIdentifier, float cooldown = COOLDOWN)
		{
			if (this.identifierCooldowns.TryGetValue(notificationIdentifier, out float time))
			{
				if (ThreadTime.realTime - time < cooldown)
				{
					return true;
				}
			}
			
			return false;
		}

		public void notify(string notificationIdentifier, Notification notification)
		{
			this.notify(notificationIdentifier, COOLDOWN, notification);
		}
		
		public void notify(string notificationIdentifier, float cooldown, Notification notification)
		{
			if (hasCooldownOn(notificationIdentifier, cooldown))
			{
				return;
			}

			this.identifierCooldowns[notificationIdentifier] = ThreadTime.realTime;

			NotificationBar.Instance.addNotification(notification, false);
		}
	
		public void notify(string notificationIdentifier, Func<Notification> notificationProvider)
		{
			this.notify(notificationIdentifier, COOLDOWN, notificationProvider);
		}
		
		public void notify(string notificationIdentifier, float cooldown, Func<Notification> notificationProvider)
		{
			if (hasCooldownOn(notificationIdentifier, cooldown))
			{
				return;
			}

			this.identifierCooldowns[notificationIdentifier] = ThreadTime.realTime;

			// Invoking the provider only here means a call blocked by the cooldown never builds
			// its Notification.
			NotificationBar.Instance.addNotification(notificationProvider.Invoke(), false);
		}
	}
}
