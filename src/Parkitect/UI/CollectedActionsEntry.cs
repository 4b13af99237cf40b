/*
 * Shows one row in a grouped list of guest actions, giving the count and the action text. When its
 * toggle is on, a highlight marker is spawned under each person in the group. Clicking the row
 * moves the camera to the next person in the group in turn. isShowingMarkers tracks whether
 * markers exist, so toggle changes and clicks do not spawn them twice.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CollectedActionsEntry : MonoBehaviour,IPointerClickHandler,IPointerDownHandler,IPointerUpHandler
	{
		[SerializeField]
		private TextMeshProUGUI text;
		
		public Toggle toggle { get; private set; }

		/// <summary>
		/// Set by the owning list during a refresh to mark rows still in use. Rows left false are
		/// hidden.
		/// </summary>
		public bool isCurrentlyActive;
		
		public List<CollectedActionsList.ActionPersonAssoc> actions;

		private List<GameObject> actionMarkers = new List<GameObject>();

		private int currentlyHighlightedIndex;
		
		private void Awake()
		{
			toggle = GetComponent<Toggle>();
		}

		private bool isShowingMarkers;

		void OnDisable()
		{
			if (GameController.Instance.isQuittingGame)
			   return;

			cleanUpActionMarkers();
		}
		
		public void setData(List<CollectedActionsList.ActionPersonAssoc> actions)
		{
			this.actions = actions;
			// The group is assumed to be non-empty. Its first item supplies the text shown for the
			// whole row.
			var action = actions[0];
			this.text.text = I18N.GetString("{0}x {1}", new object[]
			{
				actions.Count,
				action.text
			});

			// Refreshing the data rebuilds the markers for the new people when the toggle is on,
			// because createActionMarkers clears the old ones first.
			isShowingMarkers = toggle.isOn;
			if (toggle.isOn)
			{
				createActionMarkers();
			}
		}

		public void onToggleChanged(bool enabled)
		{
			if (enabled != isShowingMarkers)
			{
				isShowingMarkers = enabled;
				if (enabled)
				{
					createActionMarkers();
				}
				else
				{
					cleanUpActionMarkers();
				}
			}
		}

		private void cleanUpActionMarkers()
		{
			foreach (var actionMarker in actionMarkers)
			{
				if (actionMarker != null)
				{
					// Markers are recycled, not destroyed. Null checks skip markers whose object
					// no longer exists.
					actionMarker.Recycle();
				}
			}
			actionMarkers.Clear();
		}

		private void createActionMarkers()
		{
			cleanUpActionMarkers();
			
			foreach (var personAssoc in actions)
			{
				var actionMarker =ScriptableSingleton<UIAssetManager>.Instance.personHighlighterGO.Spawn();
				actionMarker.transform.parent = personAssoc.person.transform;
				// The marker sits slightly above the person's origin and keeps the person's
				// rotation.
				actionMarker.transform.localPosition = new Vector3(0f,0.01f,0f);
				actionMarker.transform.localRotation = Quaternion.identity;
				
				SpriteRenderer spriteRenderer = actionMarker.GetComponentInChildren<SpriteRenderer>();
				spriteRenderer.color = Color.white;
				
				
				actionMarkers.Add(actionMarker);
			}
		}
		
		public void OnPointerClick( PointerEventData eventData )
		{
			if (!isShowingMarkers)
			{
				isShowingMarkers = true;
				createActionMarkers();
			}
			
			// The index is advanced before use, so the first click goes to the second person. With
			// three people, clicks visit indices 1, 2, 0, 1 and so on.
			currentlyHighlightedIndex++;
			GameController.Instance.cameraController.lockOnto(actions[getValidCurrentActionIndex()].person.gameObject);
		}

		public void OnPointerDown( PointerEventData eventData )
		{
		}

		public void OnPointerUp( PointerEventData eventData )
		{
		}

		private int getValidCurrentActionIndex()
		{
			// Wrapping is done here, so the index stays in range even after the group shrinks on a
			// refresh.
			currentlyHighlightedIndex = currentlyHighlightedIndex%actions.Count;
			return currentlyHighlightedIndex;
		}
	}
}
