/*
 * Groups every guest in the park by the description of their current behaviour and shows one row
 * per group, largest group first. The list is rebuilt when enabled and then about every ten
 * seconds of unscaled time while it stays enabled. Rows are keyed by action text and reused across
 * refreshes. Rows for actions no longer present are hidden, not destroyed, and all rows are
 * destroyed when the list is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CollectedActionsList : MonoBehaviour
	{
		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private CollectedActionsEntry collectedActionsEntryGO;
		
		private List<CollectedActionsEntry> collectedActionsEntries = new List<CollectedActionsEntry>();
		
		/// <summary>
		/// Maps an action text to its row, so a refresh updates the same row instead of creating a
		/// new one.
		/// </summary>
		private Dictionary<string,CollectedActionsEntry> collectedActionsEntryAssoc = new Dictionary<string, CollectedActionsEntry>();
		
		private SerializedMonoBehaviour thoughtsTarget;

		private float refreshCountdown;

		private ToggleGroup toggleGroup;

		private void Awake()
		{
			toggleGroup = GetComponent<ToggleGroup>();
		}

		public void setThoughtsTarget(SerializedMonoBehaviour thoughtsTarget)
		{
			this.thoughtsTarget = thoughtsTarget;
		}

		void OnEnable()
		{
			refreshList();
		}

		void OnDisable()
		{
			if (GameController.Instance.isQuittingGame)
				return;

			foreach (var collectedActionsEntry in collectedActionsEntries)
			{
				Destroy(collectedActionsEntry.gameObject);
			}
			
			collectedActionsEntries.Clear();
			collectedActionsEntryAssoc.Clear();
		}

		void Update()
		{
			if (refreshCountdown > 0)
			{
				// Unscaled time keeps the refresh running while the game is paused or sped up.
				refreshCountdown -= Time.unscaledDeltaTime;
				if (refreshCountdown < 0)
				{
					refreshList();
				}
			}
		}

		private void refreshList()
		{
			// Resetting the countdown first schedules the next refresh ten seconds after this one.
			refreshCountdown = 10;
			var actionAssoc = new Dictionary<string, List<ActionPersonAssoc>>();
			var people = GameController.Instance.park.getPeople();
			for (int i = 0; i < people.Count; i++)
			{
				var person = people[i];
				var action = person.currentBehaviour.getGeneralBehaviourDescription();

				List<ActionPersonAssoc> actionList;
				if (!actionAssoc.TryGetValue(action, out actionList))
				{
					actionList = new List<ActionPersonAssoc>();
					actionAssoc.Add(action, actionList);
				}

				var actionPersonAssoc = new ActionPersonAssoc();
				actionPersonAssoc.text = action;
				actionPersonAssoc.person = person;
				
				actionList.Add(actionPersonAssoc);
			}

			// Ordered by group size, largest first. The sibling index set below applies this order
			// to the layout.
			var actionPersonAssocs = actionAssoc.OrderByDescending(pair => pair.Value.Count)
				.Select(pair => pair.Value);

			foreach (var collectedActionsEntry in collectedActionsEntries)
			{
				collectedActionsEntry.isCurrentlyActive = false;
			}

			int index = 0;
			var anyTogglesOn = false;
			foreach (var personAssocList in actionPersonAssocs)
			{
				CollectedActionsEntry collectedActionsEntry;
				if (!collectedActionsEntryAssoc.TryGetValue(personAssocList[0].text,out collectedActionsEntry))
				{
					collectedActionsEntry = GameObject.Instantiate(collectedActionsEntryGO);
					collectedActionsEntry.toggle.group = toggleGroup;
					collectedActionsEntry.transform.SetParent(content,false);
					collectedActionsEntries.Add(collectedActionsEntry);
					collectedActionsEntryAssoc.Add(personAssocList[0].text,collectedActionsEntry);
				}

				// Only the first row, in display order, that is already on stays on. Later rows
				// that are on are switched off, so at most one row shows markers.
				collectedActionsEntry.toggle.isOn &= !anyTogglesOn;
				anyTogglesOn |= collectedActionsEntry.toggle.isOn;
				
				collectedActionsEntry.setData(personAssocList);
				collectedActionsEntry.transform.SetSiblingIndex(index);
				
				collectedActionsEntry.isCurrentlyActive = true;
				index++;
			}

			foreach (var collectedActionsEntry in collectedActionsEntries)
			{
				// Rows not touched in this pass are hidden but kept in the dictionary for reuse.
				collectedActionsEntry.gameObject.SetActive(collectedActionsEntry.isCurrentlyActive);
			}
		}

		public class ActionPersonAssoc
		{
			public string text;
			public Person person;
		}
	}
}
