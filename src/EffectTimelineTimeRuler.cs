/*
 * Draws the seconds scale of the timeline and lets the user click or drag on it to set the
 * indicator, using the same lane-then-time conversion as the indicator head. Its labels are copies
 * of a template, kept in step with the ruler's width every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EffectTimelineTimeRuler : MonoBehaviour, IDragHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	public TMPro.TextMeshProUGUI secondsLabelGO;
	public Vector2Int labelOffset = Vector2Int.zero;

	RectTransform rectTransform;

	System.Collections.Generic.List<TMPro.TextMeshProUGUI> labels = new System.Collections.Generic.List<TMPro.TextMeshProUGUI>();

	EffectTimelineEditor effectTimelineEditor;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();

		// Clears any text children present at load, so only labels made by updateLabels remain.
		foreach (var label in GetComponentsInChildren<TMPro.TextMeshProUGUI>())
		{
			Object.Destroy(label.gameObject);
		}
		effectTimelineEditor = GetComponentInParent<EffectTimelineEditor>();
	}

	private void Start()
	{
		// Moves the template to x 0 plus the offset; the labels are copied from it.
		var rect = secondsLabelGO.GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y) + (Vector2)labelOffset;

		updateLabels();
	}

	private void Update()
	{
		updateLabels();
	}

	/// <summary>
	/// One label per started second across the ruler: a 950 px ruler at 100 px per second needs
	/// ceil(9.5) = 10 labels.
	/// </summary>
	private int calculateRequiredLabels()
	{
		return Mathf.CeilToInt(rectTransform.rect.width / effectTimelineEditor.timelineSecondWidth);
	}

	private void updateLabels()
	{
		int requiredLabelCount = calculateRequiredLabels();

		// Labels are only removed or added at the end of the list, so label i always stands for
		// second i.
		while (labels.Count > requiredLabelCount)
		{
			Object.Destroy(labels[labels.Count - 1].gameObject);
			labels.RemoveAt(labels.Count - 1);
		}

		while (labels.Count < requiredLabelCount)
		{
			var instantiate = GameObject.Instantiate(secondsLabelGO, transform);
			var instantiateRect = instantiate.GetComponent<RectTransform>();

			// Each label reads minutes:seconds from its index; index 75 gives 1 minute and 15
			// seconds, shown as 1:15.
			int seconds = labels.Count;
			int minutes = Mathf.FloorToInt(seconds / 60f);
			seconds -= minutes * 60;

			instantiate.text = minutes.ToString("D1") + ":" + seconds.ToString("D2");

			// Label i sits i seconds' width from the left, plus the offset.
			instantiateRect.anchoredPosition = new Vector2(labels.Count * effectTimelineEditor.timelineSecondWidth, instantiateRect.anchoredPosition.y) + (Vector2)labelOffset;
			labels.Add(instantiate);
		}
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
		EffectTimelineLane lane = effectTimelineEditor.screenPositionToLane(eventData.position);
		float time = effectTimelineEditor.screenPositionToTime(lane, eventData.position);

		effectTimelineEditor.dragIndicatorToTime(time);
	}
}
