/*
 * Stands for one timeline lane and reports pointer activity on it to the editor. Clicks place an
 * entry or stop editing, and hovering is reported as a start, a per-frame update with the mouse
 * position, and an end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EffectTimelineLane : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public EffectTimelineEditor effectTimelineEditor;

	public RectTransform rectTransform { get; private set; }
	bool hovering;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	/// <summary>
	/// Counts the active EffectTimelineEntry components anywhere below this lane, nested ones
	/// included.
	/// </summary>
	public int getItemCount()
	{
		return GetComponentsInChildren<EffectTimelineEntry>().Length;
	}

	public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			// The click is marked used only when the editor reports that an entry was placed;
			// otherwise it is left unused.
			if (effectTimelineEditor.placeEntryAt(this, eventData.position))
			{
				eventData.Use();
			}
		}
		else
		{
			// Any button other than left ends editing.
			effectTimelineEditor.onStopEditEntry();
			eventData.Use();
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

	public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
	{
		hovering = true;
        effectTimelineEditor.onHoverLaneStart(this, eventData.position);
    }

	void Update()
	{
		if(hovering)
		{
			// Input.mousePosition is read each frame because this component gets no pointer event
			// for movement inside the lane.
			effectTimelineEditor.onHoverLane(this, Input.mousePosition);
		}
	}

	public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
	{
		effectTimelineEditor.onHoverLaneEnd(this, eventData.position);
		hovering = false;
    }
}
