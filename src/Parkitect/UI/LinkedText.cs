/*
 * Makes TMP link tags clickable. A click on a link whose ID equals a serialized object's instance
 * ID opens that object's info window. Clicks that hit no link, or a link with no matching object,
 * are passed up to the parent hierarchy.
 */
using TMPro;
using UnityEngine.EventSystems;

namespace Parkitect.UI    {

public class LinkedText: UIBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	private TMP_Text text;
	
	protected override void Awake()
	{
		base.Awake();
		this.text = GetComponent<TMP_Text>();
	}

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		// Returns -1 when no link lies under the mouse.
		var linkIndex = TMP_TextUtilities.FindIntersectingLink(this.text, UnityEngine.Input.mousePosition, eventData.pressEventCamera);
		if (linkIndex >= 0)
		{
			TMP_LinkInfo linkInfo = this.text.textInfo.linkInfo[linkIndex];
			// int.Parse throws if the link ID is not an integer.
			var linkInstanceID = int.Parse(linkInfo.GetLinkID());

			foreach (SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects())
			{
				if (serializedObject.GetInstanceID() == linkInstanceID)
				{
					serializedObject.onOpenInfoWindow();

					return;
				}
			}
		}
		
		// Starts at the parent so this component's own click handler isn't run again.
		ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
	}
}

}
