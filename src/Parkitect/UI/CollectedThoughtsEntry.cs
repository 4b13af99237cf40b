/*
 * Shows one group of guest thoughts that share the same text as a list row, with the group's size
 * and the emotion icon of its first thought. While the row's toggle is on, it spawns one world
 * tooltip marker for each thought that has a person, and it destroys them when the toggle goes off
 * or the row is disabled. Hovering activates the marker of the highlighted thought. Each click
 * moves the highlight to the next thought, wrapping at the end, pans the camera there and
 * activates that marker. Clicks always index the list, and hovering does while markers show, so
 * setData must first have supplied a non-empty list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Parkitect.UI
{
	public class CollectedThoughtsEntry : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private TextMeshProUGUI text;
		[SerializeField] private Image emotionIcon;
		
		public bool isCurrentlyActive;
		public List<Thought> thoughts;
		public Toggle toggle { get; private set; }
		
		/// <summary>
		/// Position in thoughts for cycling. It can grow past the list size and is wrapped only
		/// when read through getValidCurrentThoughtIndex.
		/// </summary>
		private int currentlyHighlightedIndex;
		/// <summary>
		/// Kept so the highlight survives a list refresh: setData looks it up in the new list and
		/// restores its index if it is still there.
		/// </summary>
		private Thought currentlyHighlightedThought;
		
		private bool isShowingMarkers;
		private List<PersonThoughtTooltip> thoughtTooltips = new List<PersonThoughtTooltip>();

		private void Awake()
		{
			toggle = GetComponent<Toggle>();
		}

		private void OnDisable()
		{
			if (GameController.Instance.isQuittingGame)
				return;
			
			cleanUpThoughtMarkers();
		}
		
		public void setData(List<Thought> thoughts)
		{
			this.thoughts = thoughts;
			// The list must be non-empty, because its first thought supplies the shared text and
			// the icon.
			Thought thought = thoughts[0];
			text.text = I18N.GetString("{0}x \"{1}\"", thoughts.Count, thought.groupText);
			emotionIcon.sprite = UIAssetManager.Instance.thoughtEmotionIcons[(int) thought.visibleEmotion];

			if (currentlyHighlightedThought != null)
			{
				int i = thoughts.IndexOf(currentlyHighlightedThought);
				if (i >= 0)
					currentlyHighlightedIndex = i;
			}

			// Synced before markers are built, so a later onToggleChanged with the same state does
			// nothing.
			isShowingMarkers = toggle.isOn;

			if (toggle.isOn)
			{
				createThoughtMarkers();
				updateActiveTooltip();
			}
		}

		public void onToggleChanged(bool enabled)
		{
			if (enabled == isShowingMarkers)
				return;
			
			isShowingMarkers = enabled;
				
			if (enabled)
				createThoughtMarkers();
			else
				cleanUpThoughtMarkers();
		}

		private void cleanUpThoughtMarkers()
		{
			foreach (PersonThoughtTooltip tooltip in thoughtTooltips)
			{
				Destroy(tooltip.gameObject);
			}
			thoughtTooltips.Clear();
		}
		
		private void createThoughtMarkers()
		{
			cleanUpThoughtMarkers();
			
			foreach (var thought in thoughts)
			{
				if (thought.person == null)
					continue;
				
				PersonThoughtTooltip tooltip = Instantiate(UIAssetManager.Instance.personThoughtTooltipGO);
				tooltip.setThought(thought, null);
				thoughtTooltips.Add(tooltip);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			updateActiveTooltip();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			WorldTooltipController.Instance.setActive(null);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!isShowingMarkers)
			{
				isShowingMarkers = true;
				createThoughtMarkers();
			}
			
			// Increment, then wrap. With three thoughts and index 2, a click gives 3, which
			// getValidCurrentThoughtIndex turns into 0.
			currentlyHighlightedIndex++;
			currentlyHighlightedThought = thoughts[getValidCurrentThoughtIndex()];
			GameController.Instance.cameraController.panTo(thoughts[getValidCurrentThoughtIndex()].location, false);
			updateActiveTooltip();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}
		
		private void updateActiveTooltip()
		{
			if (!isShowingMarkers)
				return;
			
			// Thoughts without a person have no marker, so the marker is found by its thought.
			Thought thought = thoughts[getValidCurrentThoughtIndex()];
			// If that thought has no person, Find returns null and no marker is active.
			WorldTooltipController.Instance.setActive(thoughtTooltips.Find(tooltip => tooltip.thought == thought));
		}
		
		private int getValidCurrentThoughtIndex()
		{
			currentlyHighlightedIndex %= thoughts.Count;
			return currentlyHighlightedIndex;
		}
	}
}
