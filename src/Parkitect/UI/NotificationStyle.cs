/*
 * Serializable per-type look of a notification: background, text and icon colours, plus an
 * optional icon and sound; text defaults to a dark grey of 50/255 per channel.
 */
using System;
using UnityEngine;

namespace Parkitect.UI
{
	[Serializable]
	public class NotificationStyle
	{
		public Notification.Type notificationType;

		public Color backgroundColor = UnityEngine.Color.white;
		public Color textColor = new Color(50.0f / 255.0f, 50.0f / 255.0f, 50.0f / 255.0f);
		public Color iconColor = Color.white;

		public Sprite icon;

		public CaldavoEvent sound;
	}
}
