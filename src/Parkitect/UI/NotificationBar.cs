/*
 * Singleton side bar that owns two lists of entries, recent and ongoing, and a queue of
 * notifications waiting to be shown one at a time in the peek entry. addNotification and
 * addOngoingNotification instantiate entries and, unless silent, enqueue the notification. Update
 * pops the queue whenever the peek entry is free. Styles are looked up by Notification.Type,
 * falling back to the DEFAULT style, and onToggleVisibility slides the bar in and out along its
 * anchored x.
 */
#pragma warning disable 649

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class NotificationBar : MonoBehaviour
	{
		public static NotificationBar Instance { get; private set; }
		public RectTransform rectTransform { get; private set; }

		public GlobalNotifications global { get; private set; }

		[SerializeField] private CaldavoEvent soundSlideIn;
		[SerializeField] private CaldavoEvent soundSlideOut;

		[SerializeField] private NotificationPeekEntry peekNotification;
		[SerializeField] private RectTransform recentContent;
		[SerializeField] private RectTransform ongoingContent;
		[SerializeField] private Image contentBackground;
		[SerializeField] private NotificationBarToggleButton notificationBarToggleButton;
		[SerializeField] private GameObject ongoingNotificationsCounter;
		[SerializeField] private TextMeshProUGUI ongoingNotificationsCounterText;

		[SerializeField] private NotificationStyle[] notificationStyles;

		private Canvas canvas;

		private List<Notification> peekAtNotificationsQueue = new List<Notification>();

		private Color contentColor;
		private Color contentColorHovered;
		private Coroutine animatePositionCoroutine;

		private Dictionary<Notification.Type, NotificationStyle> notificationTypeStyleAssoc = new Dictionary<Notification.Type, NotificationStyle>(NotificationTypeComparer.Instance);
		private NotificationStyle defaultNotificationStyle;

		private bool visible;

		private void Awake()
		{
			// A second instance only logs an error and then replaces the first as Instance.
			if (Instance != null)
			{
				Debug.LogError("There already is an existing NotificationBar instance!");
			}

			Instance = this;

			this.global = new GlobalNotifications();
			this.rectTransform = GetComponent<RectTransform>();

			this.contentColor = contentBackground.color;
			this.contentColorHovered = contentColor;
			this.contentColorHovered.a = 0.95f;

			// Dictionary.Add throws if two styles share a type, and the fallback stays null when
			// no DEFAULT style is configured.
			foreach (var notificationStyle in notificationStyles)
			{
				this.notificationTypeStyleAssoc.Add(notificationStyle.notificationType, notificationStyle);
				if (notificationStyle.notificationType == Notification.Type.DEFAULT)
				{
					defaultNotificationStyle = notificationStyle;
				}
			}
			
			// The bar starts hidden, shifted right by its own width; animateOut slides it back to
			// this same x.
			var pos = rectTransform.anchoredPosition;
			pos.x = rectTransform.rect.width;
			rectTransform.anchoredPosition = pos;
			
			updateOngoingNotificationsCounter();
		}

		private void OnDestroy()
		{
			Instance = null;
		}

		public void clearNotifications()
		{
			// Only recent entries and pending peeks are cleared; ongoing entries remain.
			foreach (Transform child in this.recentContent)
			{
				Destroy(child.gameObject);
			}
			peekAtNotificationsQueue.Clear();
		}

		/// <summary>
		/// An ongoing notification gets an entry in the ongoing list and, unless silent, goes
		/// through addNotification as well, which adds a second entry to the recent list and queues
		/// a peek.
		/// </summary>
		public NotificationBarEntry addOngoingNotification(Notification notification, bool silent = false)
		{
			var item = instantiateNotificationBarEntry(notification, true);

			addOngoingEntry(item);

			if (!silent)
			{
				addNotification(notification);
			}

			return item;
		}

		public NotificationBarEntry addNotification(Notification notification, bool silent = false)
		{
			var item = instantiateNotificationBarEntry(notification);

			addEntry(item);

			if (!silent)
			{
				peekAtNotificationsQueue.Add(notification);
			}

			return item;
		}

		private NotificationBarEntry instantiateNotificationBarEntry(Notification notification,
			bool ongoingNotification = false)
		{
			var go = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.notificationBarEntryGO);
			
			go.setNotification(notification, ongoingNotification);
			return go;
		}

		private void addEntry(NotificationBarEntry entry)
		{
			entry.transform.SetParent(recentContent, false);
			// Making it the first sibling puts the newest entry at the top of the list.
			entry.transform.SetAsFirstSibling();
		}

		private void addOngoingEntry(NotificationBarEntry entry)
		{
			entry.transform.SetParent(ongoingContent, false);
			entry.transform.SetAsFirstSibling();

			updateOngoingNotificationsCounter();
		}

		/// <summary>
		/// The entry's cancel has already detached it from ongoingContent, so childCount here no
		/// longer counts it.
		/// </summary>
		public void onNotificationBarEntryCanceled(NotificationBarEntry entry)
		{
			updateOngoingNotificationsCounter();
		}

		private void updateOngoingNotificationsCounter()
		{
			// The alert background is started or stopped only when the counter's visibility
			// changes: going from 0 to 1 ongoing entries starts it, going from 1 to 0 stops it,
			// and 1 to 2 only updates the text.
			bool previouslyVisible = this.ongoingNotificationsCounter.activeSelf;
			
			this.ongoingNotificationsCounterText.text = ongoingContent.childCount.ToString();
			this.ongoingNotificationsCounter.SetActive(ongoingContent.childCount > 0);

			if (this.ongoingNotificationsCounter.activeSelf != previouslyVisible)
			{
				if (this.ongoingNotificationsCounter.activeSelf)
				{
					this.notificationBarToggleButton.startAnimateAlertBackground();
				}
				else
				{
					this.notificationBarToggleButton.stopAnimateAlertBackground();
				}
			}
		}

		private void Update()
		{
			// The queue is first in, first out, and a new peek starts only after the previous one
			// has slid away and cleared isVisible.
			if (peekAtNotificationsQueue.Count > 0 && peekNotification.isVisible == false)
			{
				var notification = peekAtNotificationsQueue[0];
				peekAtNotificationsQueue.RemoveAt(0);
				
				peekNotification.setNotification(notification, false);
				notificationBarToggleButton.animateNewNotification();
			}
		}

		public NotificationStyle getNotificationStyle(Notification.Type notificationType)
		{
			if (!this.notificationTypeStyleAssoc.TryGetValue(notificationType, out var notificationStyle))
			{
				notificationStyle = defaultNotificationStyle;
			}

			return notificationStyle;
		}

		public void onToggleVisibility(bool visible)
		{
			this.visible = visible;

			// Stopping the running slide first keeps two coroutines from writing the position at
			// once.
			if (animatePositionCoroutine != null)
			{
				StopCoroutine(animatePositionCoroutine);
			}

			if (visible)
			{
				this.animatePositionCoroutine = StartCoroutine(this.animateIn());
			}
			else
			{
				this.animatePositionCoroutine = StartCoroutine(this.animateOut());
			}
		}

		private IEnumerator animateIn()
		{
			this.soundSlideIn.play2D();
			var pos = rectTransform.anchoredPosition;

			// Starting from the current x lets a reversed toggle continue from mid-slide; t gains
			// 4 per unscaled second, so a full slide takes 0.25 s.
			float startX = pos.x;

			var t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);
				pos.x = Mathfx.Sinerp(startX, 0, t);
				rectTransform.anchoredPosition = pos;
				yield return null;
			}
		}

		private IEnumerator animateOut()
		{
			this.soundSlideOut.play2D();
			var pos = rectTransform.anchoredPosition;

			float startX = pos.x;

			var t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);
				pos.x = Mathfx.Coserp(startX, rectTransform.rect.width, t);
				rectTransform.anchoredPosition = pos;
				yield return null;
			}
		}
	}
}
