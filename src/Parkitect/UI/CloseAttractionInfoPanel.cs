/*
 * Makes a link inside an info text clickable. A click on the link with ID
 * "action_close_attraction" queues a command that closes the attraction, and every click is then
 * passed to the parent hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Parkitect.UI
{
	public class CloseAttractionInfoPanel : UIBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		public TMP_Text infoText;

		[System.NonSerialized]
		public Attraction attraction;

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			// This returns a negative index when no link lies under the mouse position, so such
			// clicks skip straight to forwarding.
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(infoText, Input.mousePosition, eventData.pressEventCamera);
			if (linkIndex >= 0) 
			{
				TMP_LinkInfo linkInfo = infoText.textInfo.linkInfo[linkIndex];
				string id = linkInfo.GetLinkID();
				if (attraction != null && id == "action_close_attraction")
				{
					CommandController.Instance.addCommand(new AttractionChangeStateCommand(attraction, Attraction.State.CLOSED));
				}
			}

			// Forwarding lets parent handlers still receive the click that this component
			// consumed.
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
		}

		public void OnPointerDown(PointerEventData eventData) { }
		public void OnPointerUp(PointerEventData eventData) { }
	}
}
