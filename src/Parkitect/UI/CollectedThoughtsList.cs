/*
 * Builds and keeps up the list of recent guest thoughts, grouped by their shared text and shown as
 * one CollectedThoughtsEntry row per group. Enabling the list subscribes to new-thought events and
 * asks for a rebuild. Update rebuilds when asked, or when the countdown started by a new thought
 * runs out. A rebuild reuses rows keyed by group text, orders them by group size and hides rows
 * whose group is gone. Disabling destroys the rows and unsubscribes. An optional target limits the
 * list to thoughts about one object, and an optional emotion filter hides groups.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CollectedThoughtsList : MonoBehaviour
	{
		[SerializeField] private RectTransform content;
		[SerializeField] private CollectedThoughtsEntry collectedThoughtsEntryGO;
		
		[SerializeField] private Toggle[] emotionToggles;

		private List<CollectedThoughtsEntry> collectedThoughtsEntries = new List<CollectedThoughtsEntry>();
		private Dictionary<string, CollectedThoughtsEntry> collectedThoughtsEntryAssoc = new Dictionary<string, CollectedThoughtsEntry>();

		private SerializedMonoBehaviour thoughtsTarget;

		private float refreshCountdown;
		private ToggleGroup toggleGroup;
		private bool requiresRefresh;
		
		/// <summary>
		/// Static, so emotion filter choices are shared by every list and kept between lists. Every
		/// emotion starts enabled.
		/// </summary>
		private static Dictionary<Thought.Emotion, bool> enabledEmotions = new Dictionary<Thought.Emotion, bool>()
		{
			{Thought.Emotion.INFO, true},
			{Thought.Emotion.SICK, true},
			{Thought.Emotion.ANGRY, true},
			{Thought.Emotion.SAD, true},
			{Thought.Emotion.NEUTRAL, true},
			{Thought.Emotion.HAPPY, true},
		};

		private bool filterByEmotions;
		
		public void setFilterByEmotions(bool enabled = true)
		{
			filterByEmotions = enabled;
		}
		
		public void setEmotionEnabled(Thought.Emotion emotion, bool enabled)
		{
			enabledEmotions[emotion] = enabled;
			requiresRefresh = true;
		}

		public bool getEmotionEnabled(Thought.Emotion emotion)
		{
			return enabledEmotions[emotion];
		}

		private void Awake()
		{
			toggleGroup = GetComponent<ToggleGroup>();

			foreach (Toggle emotionToggle in emotionToggles)
			{
				var entry = new EventTrigger.Entry();
				// A right-click solos a toggle. If every other toggle is already off, they all
				// turn back on; otherwise they all turn off. The clicked toggle always ends on.
				// With A and B on and C off, right-clicking A turns B off; right-clicking A again
				// turns B and C on.
				entry.callback.AddListener(arg => {
					if ((arg as PointerEventData).button == PointerEventData.InputButton.Right)
					{
						bool allMatch = true;
						foreach (Toggle t in emotionToggles)
						{
							if (t != emotionToggle && t.isOn)
							{
								allMatch = false;
								break;
							}
						}
						
						foreach (Toggle t in emotionToggles)
						{
							if (t != emotionToggle)
							{
								t.isOn = allMatch;
							}
						}

						emotionToggle.isOn = true;
					}
				});
				entry.eventID = EventTriggerType.PointerClick;
				emotionToggle.gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
			}
		}

		public void setThoughtsTarget(SerializedMonoBehaviour thoughtsTarget)
		{
			this.thoughtsTarget = thoughtsTarget;
		}

		void OnEnable()
		{
			EventManager.Instance.OnNewThought += onNewThought;
			requiresRefresh = true;
		}

		void OnDisable()
		{
			if (GameController.Instance.isQuittingGame)
				return;
			
			foreach (var entry in collectedThoughtsEntries)
			{
				Destroy(entry.gameObject);
			}
			collectedThoughtsEntries.Clear();
			collectedThoughtsEntryAssoc.Clear();
			
			EventManager.Instance.OnNewThought -= onNewThought;
		}

		void Update()
		{
			if (refreshCountdown > 0)
			{
				refreshCountdown -= Time.unscaledDeltaTime;
				if (refreshCountdown < 0)
					requiresRefresh = true;
			}
			
			if (requiresRefresh)
			{
				requiresRefresh = false;
				refreshList();
			}
		}

		void onNewThought(Person person)
		{
			// refreshList sets the countdown to -1, so only the first new thought after a rebuild
			// starts a countdown. The initial 0 also blocks this until the first rebuild after
			// OnEnable has run.
			if (refreshCountdown >= 0)
				return;
			
			if (thoughtsTarget == null)
			{
				// Without a target, a rebuild waits 30 seconds of unscaled time after a new
				// thought; with a target, it waits only 5.
				refreshCountdown = 30;
				return;
			}
			
			refreshCountdown = 5;
		}

		void refreshList()
		{
			refreshCountdown = -1;
			
			Dictionary<string, List<Thought>> lists = new Dictionary<string, List<Thought>>();
			var people = GameController.Instance.park.getPeople();
			for (int i = 0; i < people.Count; i++)
			{
				var p = people[i];
				if (p.thoughts.Count == 0) 
					continue;

				// Only each guest's latest thought counts.
				var thought = p.thoughts[p.thoughts.Count - 1];

				if (thoughtsTarget != null && thought.thinkingAbout != thoughtsTarget)
					continue;

				const int thoughtExpireTime = 120;
				// Thoughts older than 120 in ParkTime are left out.
				if (ParkInfo.ParkTime - thought.timeStamp > thoughtExpireTime)
					continue;
				
				List<Thought> groupedThoughts;
				if (!lists.TryGetValue(thought.groupText, out groupedThoughts))
				{
					groupedThoughts = new List<Thought>();
					lists.Add(thought.groupText, groupedThoughts);
				}
				
				groupedThoughts.Add(thought);
			}

			var sortedLists = lists
				.Where(pair => !filterByEmotions || enabledEmotions[pair.Value.First().emotion])
				.OrderByDescending(pair => pair.Value.Count)
				.Select(pair => pair.Value);

			foreach (CollectedThoughtsEntry collectedThoughtsEntry in collectedThoughtsEntries)
			{
				collectedThoughtsEntry.isCurrentlyActive = false;
			}
			
			int index = 0;
			bool checkedToggle = false;
			
			foreach (var list in sortedLists)
			{
				CollectedThoughtsEntry entry;
				if (!collectedThoughtsEntryAssoc.TryGetValue(list[0].groupText, out entry))
				{
					entry = Instantiate(collectedThoughtsEntryGO);
					entry.toggle.group = toggleGroup;
					entry.transform.SetParent(content, false);
					collectedThoughtsEntries.Add(entry);
					collectedThoughtsEntryAssoc.Add(list[0].groupText, entry);
				}

				// Only the first row in sorted order whose toggle is already on keeps it on; later
				// rows are switched off. If B and C are both on and B sorts first, C is turned
				// off.
				entry.toggle.isOn &= !checkedToggle;
				checkedToggle |= entry.toggle.isOn;
				entry.setData(list);
				entry.transform.SetSiblingIndex(index);
				entry.isCurrentlyActive = true;

				index++;
			}

			foreach (CollectedThoughtsEntry collectedThoughtsEntry in collectedThoughtsEntries)
			{
				collectedThoughtsEntry.gameObject.SetActive(collectedThoughtsEntry.isCurrentlyActive);
			}
		}
	}
}
