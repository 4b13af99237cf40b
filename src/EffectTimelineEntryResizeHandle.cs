/*
 * Acts as a resize grip on a timeline entry. It highlights itself and shows a horizontal-resize
 * cursor while hovered or dragged, and forwards its drag events to the entry's start-edge or
 * end-edge resize methods, depending on isEnd. Pointer down and up are passed on to its parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EffectTimelineEntryResizeHandle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public EffectTimelineEntry timelineEntry;

	public bool isEnd;

	public Image activeImage;

	bool dragging;
	bool hovering;

	public Color activeImageHoverColor;
	public Color activeImageDefaultColor;

	bool didModifyCursor;
	CursorType originalCursorType;

	private void OnDestroy()
	{
		if (didModifyCursor)
		{
			CursorManager.Instance.setCursorType(CursorType.DEFAULT);
		}
	}

	/// <summary>
	/// Dragging counts as well as hovering, so the highlight and cursor stay while the pointer
	/// leaves the grip mid-drag. The cursor is saved only when it isn't already RESIZE_HORIZONTAL,
	/// and it is restored once both flags are false.
	/// </summary>
	void LateUpdate()
	{
		if (hovering || dragging)
		{
			activeImage.color = activeImageHoverColor;

			if (CursorManager.Instance.cursorType != CursorType.RESIZE_HORIZONTAL)
			{
				originalCursorType = CursorManager.Instance.cursorType;
			}
			CursorManager.Instance.setCursorType(CursorType.RESIZE_HORIZONTAL);
			this.didModifyCursor = true;
		}
		else if (didModifyCursor)
		{
			activeImage.color = activeImageDefaultColor;
			CursorManager.Instance.setCursorType(originalCursorType);
			didModifyCursor = false;
		}
	}

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
	}

	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
		UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, 	eventData, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		hovering = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		hovering = false;
	}

	/// <summary>
	/// dragging is set before forwarding so the cursor logic covers the whole drag, and OnEndDrag
	/// clears it.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData)
	{
		dragging = true;

		if (isEnd)
		{
			timelineEntry.OnBeginDragEntryEnd(eventData);
		}
		else
		{
			timelineEntry.OnBeginDragEntryStart(eventData);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (isEnd)
		{
			timelineEntry.OnDragEntryEnd(eventData);
		}
		else
		{
			timelineEntry.OnDragEntryStart(eventData);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		dragging = false;

		if (isEnd)
		{
			timelineEntry.OnEndDragEntryEnd(eventData);
		}
		else
		{
			timelineEntry.OnEndDragEntryStart(eventData);
		}
	}
}
