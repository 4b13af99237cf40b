/*
 * Lets the user drag or click the time indicator's head to move it. The pointer position is turned
 * into a lane and then a time by the timeline editor, which is found among the parents in Awake
 * and then moves the indicator to that time. Pointer down and up are forwarded to the parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EffectTimelineTimeIndicatorHead : MonoBehaviour, IDragHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	private EffectTimelineEditor effectTimelineEditor;

	private void Awake()
	{
		effectTimelineEditor = GetComponentInParent<EffectTimelineEditor>();
	}

	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		setTimeFromPointerEvent(eventData);
	}

	public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
	{
		setTimeFromPointerEvent(eventData);
	}

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
	}

	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
		UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, 	eventData, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
	}

	private void setTimeFromPointerEvent(PointerEventData eventData)
	{
		// The lane found under the pointer is passed on because the time conversion takes a lane.
		EffectTimelineLane lane = effectTimelineEditor.screenPositionToLane(eventData.position);
		float time = effectTimelineEditor.screenPositionToTime(lane, eventData.position);

		effectTimelineEditor.dragIndicatorToTime(time);
	}
}
