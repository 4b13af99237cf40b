/*
 * Queues notifications and shows them as a vertical stack inside this RectTransform.
 * spawnNotification builds each one hidden and enqueues it. Update moves at most one per frame
 * into the stack, and only when it fits below the lowest visible one. Each notification destroys
 * itself after fading, which turns its list entry null so it gets pruned. Update switches the
 * component off when the queue is empty, and spawnNotification switches it back on.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SystemNotificationManager : MonoBehaviour
	{
		public static SystemNotificationManager Instance
		{
			get;
			private set;
		}

		private void Awake()
		{
			if (SystemNotificationManager.Instance != null)
			{
				Debug.LogError("There already is an existing SystemNotificationManager instance!");
			}
			SystemNotificationManager.Instance = this;
			this.rectTransform = base.GetComponent<RectTransform>();
		}

		private void Update()
		{
			if (this.notificationQueue.Count <= 0)
			{
				base.enabled = false;
				return;
			}
			// Destroyed notifications compare equal to null, and walking backwards keeps indices
			// valid while removing them.
			for (int i = this.visibleNotifications.Count - 1; i >= 0; i--)
			{
				if (this.visibleNotifications[i] == null)
				{
					this.visibleNotifications.RemoveAt(i);
				}
			}
			float stackBottom = 0f;
			if (this.visibleNotifications.Count > 0)
			{
				SystemNotification lowestNotification = this.visibleNotifications[this.visibleNotifications.Count - 1];
				// Entries are placed top-down with negative y. For example, y -40 and height 30
				// give a bottom of 70, so with 4 padding the next one goes at 74.
				stackBottom = Mathf.Abs(lowestNotification.rectTransform.anchoredPosition.y) + lowestNotification.rectTransform.rect.height;
			}
			float nextTop = stackBottom + notificationPadding;
			SystemNotification nextNotification = this.notificationQueue.Peek();
			float height = nextNotification.rectTransform.rect.height;
			// If it doesn't fit, it stays queued and is retried next frame, after older
			// notifications have been destroyed.
			if (nextTop + height < this.rectTransform.rect.height)
			{
				this.notificationQueue.Dequeue();
				nextNotification.transform.SetParent(this.rectTransform, false);
				nextNotification.rectTransform.anchoredPosition = new Vector3(-4f, -nextTop);
				nextNotification.gameObject.SetActive(true);
				this.visibleNotifications.Add(nextNotification);
			}
		}

		private void OnDestroy()
		{
			SystemNotificationManager.Instance = null;
		}

		public void spawnNotification(string header, string content)
		{
			SystemNotification systemNotification = UnityEngine.Object.Instantiate<SystemNotification>(ScriptableSingleton<UIAssetManager>.Instance.systemNotificationGO);
			systemNotification.setValues(header, content);
			// Forces layout now, so the height that Update reads reflects the filled-in text.
			LayoutRebuilder.ForceRebuildLayoutImmediate(systemNotification.rectTransform);
			systemNotification.gameObject.SetActive(false);
			this.notificationQueue.Enqueue(systemNotification);
			base.enabled = true;
		}

		private const float notificationPadding = 4f;

		private Queue<SystemNotification> notificationQueue = new Queue<SystemNotification>();

		private List<SystemNotification> visibleNotifications = new List<SystemNotification>();

		private RectTransform rectTransform;
	}
}
