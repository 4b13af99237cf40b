/*
 * Draws one effect entry as a block on a timeline lane and turns pointer input on it into calls on
 * the timeline editor. setTimelineEditor must be called before setEffectEntry, because the block's
 * width is computed from the entry's duration times the editor's pixels per second. Once bound,
 * the entry's assign, duration and settings events refresh the title, icon, colour, width and
 * resize handles, and the editor's events toggle the active highlight. Dragging the body moves the
 * entry through grabEntry, dragEntry and dropEntry. The two resize handles call the
 * OnBeginDragEntry*, OnDragEntry* and OnEndDragEntry* methods, which drive startResizeEntry,
 * resizeEntry and stopResizeEntry.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EffectTimelineEntry : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public EffectEntry effectEntry { get; private set; }

	private bool __overlaps = false;
	/// <summary>
	/// Setting this recolours the block at once, but the overlap colour only shows while the block
	/// is neither being dragged nor resized.
	/// </summary>
	public bool overlapping
	{
		get
		{
			return __overlaps;
		}
		set
		{
			__overlaps = value;

			updateColor();
		}
	}

	private Image imageComponent;

	public Color assignedColor;
	public Color unassignedColor;
	public Color overlapColor;
	public Color dragColor;

	public UnityEngine.UI.Image activeImage;

	public UnityEngine.UI.Image iconImage;
	public TMPro.TextMeshProUGUI titleText;

	public RectTransform resizeLeft;
	public RectTransform resizeRight;

	EffectTimelineEditor effectTimelineEditor;

	Vector2 dragScreenOffset;

	RectTransform rectTransform;

	/// <summary>
	/// Set by the width and title updates and consumed once per frame in Update, so several changes
	/// in one frame cost a single tooltip recalculation.
	/// </summary>
	bool tooltipDirty;

	Parkitect.UI.UITooltip tooltip;

	/// <summary>
	/// False while no entry is bound, which lets the title and colour code run from Awake before
	/// setEffectEntry.
	/// </summary>
	public bool isAssigned => effectEntry != null && effectEntry.isAssigned;

	/// <summary>
	/// Runs before any entry is bound; updateTitle and updateResizeHandles cope with a null entry,
	/// giving the Unassigned title and hidden handles.
	/// </summary>
	private void Awake()
	{
		imageComponent = GetComponent<UnityEngine.UI.Image>();
		rectTransform = GetComponent<RectTransform>();
		tooltip = GetComponent<Parkitect.UI.UITooltip>();
		tooltip.enabled = false;

		updateTitle();
		updateResizeHandles();
	}

	/// <summary>
	/// Unsubscribes from both the editor and the entry so their events no longer reach a destroyed
	/// component, and puts back any cursor this block replaced.
	/// </summary>
	private void OnDestroy()
	{
		if (effectTimelineEditor != null)
		{
			effectTimelineEditor.onStartEditTimelineEntry -= onStartEditTimelineEntry;
			effectTimelineEditor.onStopEditTimelineEntry -= onStopEditTimelineEntry;
		}

		if (effectEntry != null)
		{
			effectEntry.onAssign -= onAssign;
			effectEntry.onDurationChanged -= onDurationChanged;
			effectEntry.onAfterSettingsChanged -= onAfterSettingsChanged;
		}

		if (didModifyCursor)
		{
			CursorManager.Instance.setCursorType(originalCursorType);
		}
	}

	bool dragging = false;
	bool resizing = false;

	private CursorType originalCursorType;
	private bool didModifyCursor = false;

	private bool isHovering = false;

	private void Update()
	{
		// Ctrl over the body, outside a drag or resize, shows that dragging now will duplicate the
		// entry (see OnBeginDrag).
		bool showDuplicateIcon = !resizing && !dragging && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));

		if (isHovering && showDuplicateIcon)
		{
			// The current cursor is saved only when it isn't already ADD_OBJECT, so later frames
			// don't overwrite the saved cursor with ADD_OBJECT itself.
			if (CursorManager.Instance.cursorType != CursorType.ADD_OBJECT)
			{
				originalCursorType = CursorManager.Instance.cursorType;
			}
			CursorManager.Instance.setCursorType(CursorType.ADD_OBJECT);
			this.didModifyCursor = true;
		}
		else if (didModifyCursor)
		{
			CursorManager.Instance.setCursorType(originalCursorType);
			didModifyCursor = false;
		}

		if (tooltipDirty)
		{
			updateTooltip();
			tooltipDirty = false;
		}
	}


	/// <summary>
	/// Moves the subscriptions from any previous entry to the new one, so only one entry's events
	/// update this block, then refreshes everything derived from it. The argument is dereferenced
	/// directly, so it must not be null.
	/// </summary>
	public void setEffectEntry(EffectEntry effectEntry)
	{
		if (this.effectEntry != null)
		{
			this.effectEntry.onAssign -= onAssign;
			this.effectEntry.onDurationChanged -= onDurationChanged;
			this.effectEntry.onAfterSettingsChanged -= onAfterSettingsChanged;
		}
		this.effectEntry = effectEntry;
		effectEntry.onAssign += onAssign;
		effectEntry.onDurationChanged += onDurationChanged;
		effectEntry.onAfterSettingsChanged += onAfterSettingsChanged;

		applyDuration();
		updateTitle();
		updateIcon();
		updateResizeHandles();
	}

	private void onAssign(SerializedMonoBehaviour behaviour, IEffect effect)
	{
		updateTitle();
		updateColor();
		updateIcon();
		updateResizeHandles();
	}

	private void onDurationChanged(EffectEntry effectEntry, float duration)
	{
		applyDuration();
	}

	private void onAfterSettingsChanged()
	{
		updateTitle();
		updateResizeHandles();
	}

	/// <summary>
	/// Width is duration times pixels per second; for example, 2.5 s at 100 px per second gives a
	/// 250 px block. The height is kept.
	/// </summary>
	private void applyDuration()
	{
		rectTransform.sizeDelta = new Vector2(effectEntry.duration * effectTimelineEditor.timelineSecondWidth, rectTransform.sizeDelta.y);
		tooltipDirty = true;
	}

	public void setTimelineEditor(EffectTimelineEditor effectTimelineEditor)
	{
		if (this.effectTimelineEditor != null)
		{
			this.effectTimelineEditor.onStartEditTimelineEntry -= onStartEditTimelineEntry;
			this.effectTimelineEditor.onStopEditTimelineEntry -= onStopEditTimelineEntry;
		}

		this.effectTimelineEditor = effectTimelineEditor;

		this.effectTimelineEditor.onStartEditTimelineEntry += onStartEditTimelineEntry;
		this.effectTimelineEditor.onStopEditTimelineEntry += onStopEditTimelineEntry;
	}

	private void onStartEditTimelineEntry(EffectTimelineEntry entry)
	{
		if (entry == this)
		{
			activeImage.enabled = true;
		}
	}

	private void onStopEditTimelineEntry(EffectTimelineEntry entry)
	{
		if (entry == this)
		{
			activeImage.enabled = false;
		}
	}

	/// <summary>
	/// While resizing, the title shows the live duration instead of the effect's name, so the
	/// length can be read while a handle is dragged.
	/// </summary>
	private void updateTitle()
	{
		if (isAssigned)
		{
			if (resizing)
			{
				titleText.text = TextUtility.formatTimeSeconds(effectEntry.duration);
			}
			else
			{
				titleText.text = effectEntry.getEffect().getName(effectEntry);
			}
		}
		else
		{
			titleText.text = I18N.GetString("Unassigned");
		}
		tooltipDirty = true;
	}

	/// <summary>
	/// The tooltip carries the title text and is enabled only when the block is wider than three
	/// times the rendered title. With a 250 px block, an 80 px title (240) enables it and a 90 px
	/// title (270) disables it.
	/// </summary>
	private void updateTooltip()
	{
		float textWidth = titleText.bounds.size.x;

		if (effectTimelineEditor.timelineSecondWidth * effectEntry.duration > textWidth * 3)
		{
			tooltip.text = titleText.text;
			tooltip.enabled = true;
		}
		else
		{
			tooltip.enabled = false;
		}
	}

	/// <summary>
	/// Priority order: drag or resize colour first, then overlap, then assigned, then unassigned.
	/// </summary>
	private void updateColor()
	{
		if (dragging || resizing)
		{
			imageComponent.color = dragColor;
		}
		else if (overlapping)
		{
			imageComponent.color = overlapColor;
		}
		else if (isAssigned)
		{
			imageComponent.color = assignedColor;
		}
		else
		{
			imageComponent.color = unassignedColor;
		}
	}

	/// <summary>
	/// Falls back to the generic effect icon while the entry has no effect.
	/// </summary>
	private void updateIcon()
	{
		if (effectEntry.getEffect() != null)
		{
			iconImage.sprite = effectEntry.getEffect().getSprite(effectEntry);
		}
		else
		{
			iconImage.sprite = UIAssetManager.Instance.effectIconGeneric;
		}
	}

	/// <summary>
	/// Handles appear only for an assigned entry whose effect implements IResizableEffect and
	/// reports that it can be resized; in every other case both are hidden.
	/// </summary>
	private void updateResizeHandles()
	{
		bool showResize = false;
		if (effectEntry != null && effectEntry.isAssigned &&(effectEntry.getEffect() as IResizableEffect)?.canResizeEffect(effectEntry) == true)
		{
			showResize = true;
		}

		resizeLeft.gameObject.SetActive(showResize);
		resizeRight.gameObject.SetActive(showResize);
	}

	/// <summary>
	/// Returns the screen offset from the pointer to the block's left edge, or its right edge when
	/// toEnd, at half the block's height. Subtracting it from later pointer positions gives where
	/// that edge should go, so the block doesn't jump. For example, a pointer at x 430 over an edge
	/// at 400 gives 30, and a later pointer at 500 then yields 470.
	/// </summary>
	Vector2 calculateDragScreenOffset(PointerEventData eventData, bool toEnd = false)
	{
		RectTransform rectTransform = GetComponent<RectTransform>();

		Vector2 worldPosition;
		if (toEnd)
		{
			worldPosition = transform.TransformPoint(Vector3.right * rectTransform.sizeDelta.x + Vector3.up * rectTransform.sizeDelta.y / 2);
		}
		else
		{
			worldPosition = transform.TransformPoint(Vector3.zero + Vector3.up * rectTransform.sizeDelta.y / 2);
		}

		return eventData.position - (Vector2)worldPosition;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// With Ctrl held, the editor is asked to clone this entry before this one is grabbed and
		// dragged.
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			effectTimelineEditor.cloneEntry(this);
		}

		dragScreenOffset = calculateDragScreenOffset(eventData);

		effectTimelineEditor.grabEntry(this);
		dragging = true;
		updateColor();

		eventData.Use();
	}

	public void OnDrag(PointerEventData eventData)
	{
		effectTimelineEditor.dragEntry(this, eventData.position - dragScreenOffset);

		eventData.Use();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		effectTimelineEditor.dropEntry(this, eventData.position - dragScreenOffset);
		dragging = false;
		updateColor();

		eventData.Use();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			// A left click makes this the editing entry; an unassigned entry also starts the
			// pipette on the next frame.
			effectTimelineEditor.onEditEntry(this);
			if (!isAssigned)
			{
				effectTimelineEditor.startPipetteNextFrame();
			}
			eventData.Use();
		}

		if (eventData.button == PointerEventData.InputButton.Right)
		{
			// A right click makes this the editing entry before onDeleteEditingEntry is called, so
			// these two calls must stay in this order.
			effectTimelineEditor.onEditEntry(this);
			effectTimelineEditor.onDeleteEditingEntry();
			eventData.Use();
		}
	}

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		// Handling pointer-down here stops the event system from passing it further up, so it is
		// forwarded to the parent hierarchy by hand; pointer-up below works the same way.
		UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, eventData, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
	}

	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
		UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(this.transform.parent.gameObject, 	eventData, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		isHovering = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		isHovering = false;
	}

	public void OnBeginDragEntryEnd(PointerEventData eventData)
	{
		// The offset is measured from the right edge so the pointer tracks the block's end, and
		// the true arguments select end resizing in the editor.
		dragScreenOffset = calculateDragScreenOffset(eventData, true);

		effectTimelineEditor.startResizeEntry(this, true);
		resizing = true;
		updateColor();

		eventData.Use();

		// Called after resizing is set, so the title switches to the duration.
		updateTitle();
	}

	public void OnDragEntryEnd(PointerEventData eventData)
	{
		effectTimelineEditor.resizeEntry(this, eventData.position - dragScreenOffset, true);

		updateTitle();
	}

	public void OnEndDragEntryEnd(PointerEventData eventData)
	{
		effectTimelineEditor.stopResizeEntry(this, eventData.position - dragScreenOffset, true);
		resizing = false;
		updateColor();

		eventData.Use();

		// Called after resizing is cleared, so the title goes back to the effect's name.
		updateTitle();
	}

	public void OnBeginDragEntryStart(PointerEventData eventData)
	{
		// Start-edge resizing measures from the left edge, the same point used for moving.
		dragScreenOffset = calculateDragScreenOffset(eventData);

		effectTimelineEditor.startResizeEntry(this);
		resizing = true;
		updateColor();

		eventData.Use();

		updateTitle();
	}

	public void OnDragEntryStart(PointerEventData eventData)
	{
		effectTimelineEditor.resizeEntry(this, eventData.position - dragScreenOffset);

		updateTitle();
	}

	public void OnEndDragEntryStart(PointerEventData eventData)
	{
		effectTimelineEditor.stopResizeEntry(this, eventData.position - dragScreenOffset);
		resizing = false;
		updateColor();

		eventData.Use();

		updateTitle();
	}
}
