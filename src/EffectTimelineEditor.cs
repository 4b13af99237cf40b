/*
 * Drives an editor for one effect timeline: lanes of entries laid out horizontally at
 * timelineSecondWidth pixels per second, a ruler, playback time indicators and an editing panel
 * for the selected entry. Start or setEffectBox hands a timeline to loadTimeline, which builds
 * lanes and subscribes to the timeline's add, remove and move events. Those handlers, not the
 * pointer methods, update the view once commands sent through CommandController have run. Each
 * LateUpdate recomputes overlap flags for dirty entries, works out which time and lane range is
 * scrolled into view, and spawns or recycles entry widgets to match. The dragging and resizing
 * flags keep the hover preview hidden while an entry is being moved or resized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EffectTimelineEditor : MonoBehaviour
{
	public delegate void OnTimelineChanged(EffectTimeline timeline);
	public delegate void OnStartEditTimelineEntry(EffectTimelineEntry timelineEntry);
	public delegate void OnStopEditTimelineEntry(EffectTimelineEntry timelineEntry);
	
	/// <summary>
	/// Shortest step for times and durations; roundTime snaps with it, and focusTimeIndicator uses
	/// it as a small tolerance before scrolling left.
	/// </summary>
	public const float minEffectDuration = 0.1f;
	
	[Header("Runner settings")]
	public Parkitect.UI.EffectTimelineStatusToggles statusToggles;
	
	[Header("Stats settings")]
	public EffectBoxStatsPanel statsPanel;
	
	[Header("Ruler settings")]
	[Tooltip("Rect transfrom of ruler")]
	public RectTransform rulerTransform;
	public ScrollRect rulerScrollRect;
	
	[Header("Time indicator settings")]
	public float timeIndicatorFollowBufferRightPercent = 0.25f;
	public float timeIndicatorFollowBufferLeftPercent = 0.15f;
	public RectTransform[] timeIndicators;
	
	[Header("Lane settings")]
	[Tooltip("Lane prefab")]
	public EffectTimelineLane laneGO;
	[Tooltip("Transform to create lanes")]
	public Transform lanesTransform;
	[Tooltip("Additional lanes to create")]
	public int additionalLanes = 1;
	[Tooltip("Minimum width of lanes in seconds")]
	public float minimumLaneSeconds = 6f;
	[Tooltip("Buffer to keep on right side of last entry in seconds")]
	public float secondsBufferEnd = 1f;
	public ScrollRect laneScrollRect;
	public RectMask2D laneRectMask;
	
	[Header("Entry settings")]
	[Tooltip("Entry prefab")]
	public GameObject previewEntryGO;
	public EffectTimelineEntry entryGO;
	
	[Header("Layout settings")]
	public float timelineSecondWidth;
	
	/// <summary>
	/// Index in this list is the lane number stored in EffectEntry.lane, so order must match the
	/// lanes' order under lanesTransform.
	/// </summary>
	private List<EffectTimelineLane> lanes = new List<EffectTimelineLane>();
	/// <summary>
	/// Holds only entries that currently have a spawned widget; entries out of view have no key
	/// here, so lookups must tolerate a miss.
	/// </summary>
	private Dictionary<EffectEntry, EffectTimelineEntry> effectEntries = new Dictionary<EffectEntry, EffectTimelineEntry>();
	/// <summary>
	/// Widgets whose overlapping flag must be recomputed in the next LateUpdate; the list is
	/// cleared after each pass.
	/// </summary>
	private List<EffectTimelineEntry> dirtyEntries = new List<EffectTimelineEntry>();
	/// <summary>
	/// Reused buffer for sortLaneEntries, so sorting a lane does not allocate a new list each time.
	/// </summary>
	private List<EffectTimelineEntry> sortEntries = new List<EffectTimelineEntry>();
	
	private EffectTimeline timeline;
	public EffectBox effectBox { get; private set; }
	public EffectRunner effectRunner { get; private set; }
	
	/// <summary>
	/// Anchored position of each time indicator at time zero, captured in Start; LateUpdate adds
	/// the playback offset to these.
	/// </summary>
	private Vector2[] timeIndicatorOffsets;
	
	[Header("Entry settings")]
	public RectTransform entryEditorPanel;
	public RectTransform entryInfoPanel;
	public RectTransform entryUnassignedPanel;
	public RectTransform entryEffectEditorPanel;
	public Parkitect.UI.EffectObjectPipetteButton effectObjectPipetteButton;
	private EffectTimelineEntry editingEntry;
	
	private ConnectionsVisualization connectionsVisualization;
	private HighlightOverlayController.HighlightHandle highlightHandle;
	
	public event OnStartEditTimelineEntry onStartEditTimelineEntry;
	public event OnStopEditTimelineEntry onStopEditTimelineEntry;

	/// <summary>
	/// Set in Start; before that loadTimeline only stores its argument in timelineToLoad, because
	/// the time indicators and preview entry are set up in Start.
	/// </summary>
	private bool started;
	private EffectTimeline timelineToLoad;

	private RectTransform lanesRectTransform;
	private VerticalLayoutGroup lanesVerticalLayoutGroup;

	private void Awake()
	{
		// Spawn and Recycle on entryGO, used when entries scroll in and out of view, pair with
		// this CreatePool call.
		entryGO.CreatePool();

		lanesRectTransform = lanesTransform.GetComponent<RectTransform>();
		lanesVerticalLayoutGroup = lanesTransform.GetComponent<VerticalLayoutGroup>();
	}

	private void Start()
	{
		started = true;
		
		if (timelineToLoad == null)
		{
			// With no box assigned yet, an empty timeline lets LateUpdate and updateLanes run
			// against a non-null timeline.
			timelineToLoad = new EffectTimeline(); // load dummy timeline
		}

		timeIndicatorOffsets = new Vector2[timeIndicators.Length];
		for (int i = 0; i < timeIndicators.Length; i++)
		{
			timeIndicatorOffsets[i] = timeIndicators[i].anchoredPosition;
		}

		loadTimeline(timelineToLoad);

		// The preview is created after loadTimeline, so the lane cleanup there skips it on this
		// first load; its width is one second.
		previewEntry = Instantiate(previewEntryGO, transform);
		previewEntry.gameObject.SetActive(false);
		RectTransform previewTransform = previewEntry.GetComponent<RectTransform>();
		previewTransform.sizeDelta = new Vector2(timelineSecondWidth, previewTransform.sizeDelta.y);
	}

	private void LateUpdate()
	{
		// Overlap is recomputed only for entries marked dirty, not the whole timeline, each frame.
		foreach (var entry in dirtyEntries)
		{
			var effectTime = entry.effectEntry.time;
			var effectEndTime = entry.effectEntry.endTime;
			var overlapping = false;
			
			foreach (EffectEntry otherEntry in timeline.entries)
			{
				if (otherEntry == entry.effectEntry) continue;
				if (otherEntry.lane != entry.effectEntry.lane) continue;
				// An entry counts as overlapping when another entry on the same lane starts
				// strictly after it starts and strictly before it ends.
				if (otherEntry.time >= effectEndTime || otherEntry.time <= effectTime) continue;

				overlapping = true;
				break;
			}
			
			entry.overlapping = overlapping;
		}
		
		dirtyEntries.Clear();
		
		// The visible range is recomputed before spawning or recycling, so scrolling this frame is
		// reflected immediately.
		calculateVisibilityRange();
		updateVisibleEntries();

		if (effectRunner.state == EffectRunner.State.STOPPED) {
			foreach (var indicator in timeIndicators)
			{
				indicator.gameObject.SetActive(false);
			}
		}
		else
		{
			// Example: with interpolatedTime 2.5 and timelineSecondWidth 100, each indicator sits
			// 250 pixels right of its stored base position.
			var offset = new Vector2(effectRunner.interpolatedTime * timelineSecondWidth, 0);
			for (var i = 0; i < timeIndicators.Length; i++)
			{
				timeIndicators[i].gameObject.SetActive(true);
				timeIndicators[i].anchoredPosition = timeIndicatorOffsets[i] + offset;
			}
		}
		
		// Auto-scroll follows the indicator only while playing, so a paused timeline can be
		// scrolled freely.
		if (effectRunner.state == EffectRunner.State.PLAYING) {
			focusTimeIndicator();
		}
	}

	/// <summary>
	/// The queue keeps spawn order; the set records which queued entries are still wanted, so an
	/// entry that leaves view before its turn is skipped, and an entry already waiting is not
	/// queued twice.
	/// </summary>
	private Queue<EffectEntry> toMakeVisibleEntriesQueue = new Queue<EffectEntry>();
	private HashSet<EffectEntry> toMakeVisibleEntries = new HashSet<EffectEntry>();

	/// <summary>
	/// Compares each entry's visibility with whether it has a widget: newly visible entries are
	/// queued for spawning, entries that left view are recycled at once, and invisible entries lose
	/// any pending spawn request.
	/// </summary>
	private void updateVisibleEntries()
	{
		foreach (var effectEntry in timeline.entries)
		{
			bool visible = isEntryVisible(effectEntry);
			bool entryVisible = effectEntries.TryGetValue(effectEntry, out var entry);

			if (visible && !entryVisible)
			{
				if (!toMakeVisibleEntries.Contains(effectEntry))
				{
					toMakeVisibleEntriesQueue.Enqueue(effectEntry);
					toMakeVisibleEntries.Add(effectEntry);
				}
			} 
			else if (!visible && entryVisible) {
				toMakeVisibleEntries.Remove(effectEntry);
				effectEntries.Remove(effectEntry);
				// The widget goes back through Recycle, so it must also leave dirtyEntries, or the
				// next LateUpdate would update a recycled object.
				dirtyEntries.Remove(entry);
				entry.Recycle();
			}
			else if (!visible)
			{
				toMakeVisibleEntries.Remove(effectEntry);
			}
		}
		
		// Only one spawning coroutine runs at a time; entries queued while it runs are picked up
		// by its loop.
		if (makeEntriesVisibleCoroutine == null && toMakeVisibleEntriesQueue.Count > 0)
		{
			makeEntriesVisibleCoroutine = StartCoroutine(makeEntriesVisible());
		}
	}

	private Coroutine makeEntriesVisibleCoroutine;
	/// <summary>
	/// Spawns queued entries under their lane at time times timelineSecondWidth, yielding a frame
	/// after every 30 so a large timeline scrolled into view does not spawn everything in one
	/// frame.
	/// </summary>
	private IEnumerator makeEntriesVisible()
	{
		var entryCount = 0;
		while (toMakeVisibleEntriesQueue.Count > 0)
		{
			var effectEntry = toMakeVisibleEntriesQueue.Dequeue();

			// Remove returns false when updateVisibleEntries cancelled the request after it was
			// queued, so that entry is skipped.
			if (!toMakeVisibleEntries.Remove(effectEntry)) 
				continue;
			
			var lane = lanes[effectEntry.lane];
			var entry = entryGO.Spawn(lane.transform);
			entry.setTimelineEditor(this);
			entry.setEffectEntry(effectEntry);
			
			entry
				.GetComponent<RectTransform>().anchoredPosition = new Vector2(effectEntry.time * timelineSecondWidth, 0);
			effectEntries.Add(effectEntry, entry);
			// Marking the new widget dirty gets its overlapping flag computed in the next
			// LateUpdate.
			dirtyEntries.Add(entry);
			
			if (++entryCount % 30 == 0)
				yield return null;
		}

		// Cleared at the end so updateVisibleEntries can start a new coroutine for later requests.
		makeEntriesVisibleCoroutine = null;
	}

	private bool isEntryVisible(EffectEntry entry)
	{
		// Because && binds tighter than ||, the edited entry is always reported visible, keeping
		// its widget alive while scrolled away; any other entry must intersect the time range and
		// lie in the inclusive lane range.
		return entry == editingEntry?.effectEntry ||
		        entry.endTime >= rulerTimeLeft 
		        && entry.time <= rulerTimeRight 
		        && entry.lane >= rulerLaneTop 
		        && entry.lane <= rulerLaneBottom;
	}

	private void OnEnable()
	{
		// Enabling, disabling and destroying all reset to the info panel and drop the edit
		// highlight and connection line.
		onStopEditEntry();
	}

	private void OnDisable()
	{
		onStopEditEntry();
	}

	private void OnDestroy()
	{
		onStopEditEntry();
		// unloadTimeline detaches this editor's handlers from the timeline and its entries, so
		// events no longer reach a destroyed component.
		unloadTimeline();
	}

	private float roundTime(float time)
	{
		// All pointer-derived times, and the times and durations of a loaded timeline, pass
		// through here with minEffectDuration, so changing that constant changes the values they
		// snap to.
		return MathUtility.roundToNearest(time, minEffectDuration);
	}

	public void dragIndicatorToTime(float time)
	{
		// A positive target time pauses the runner there; zero or less stops it, which hides the
		// indicators in LateUpdate.
		if (time > 0)
		{
			effectRunner.setState(EffectRunner.State.PAUSED);
		}
		else
		{
			effectRunner.setState(EffectRunner.State.STOPPED);
		}

		effectRunner.jumpToTime(time);
		// Recomputed here so focusTimeIndicator compares against the current scroll range rather
		// than last frame's.
		calculateVisibilityRange();

		focusTimeIndicator();
	}

	#region Ruler/Visibility

	/// <summary>
	/// Height of one lane plus the layout spacing, set in updateLanes and used to turn vertical
	/// scroll offsets into lane indices.
	/// </summary>
	private float laneHeight;
	private int rulerLaneTop;
	private int rulerLaneBottom;
	private float rulerTimeLeft;
	private float rulerTimeRight;
	private float scrollableSeconds;
	private float rectMaskSeconds;

	/// <summary>
	/// Turns scroll positions into the visible time window and lane range. Example: ruler 1200 px,
	/// mask 800 px, 100 px per second gives 12 s total, 8 s visible and 4 s scrollable; at
	/// horizontal position 0.5 the window is 2 s to 10 s. With a 300 px viewport, 50 px lanes and
	/// vertical position 1, lanes 0 through 6 count as visible.
	/// </summary>
	private void calculateVisibilityRange()
	{
		var rulerSeconds = rulerTransform.sizeDelta.x / timelineSecondWidth;
		var rectMaskWidth = laneRectMask.rectTransform.rect.width;

		rectMaskSeconds = rectMaskWidth / timelineSecondWidth;
		scrollableSeconds = rulerSeconds - rectMaskSeconds;

		rulerTimeLeft = laneScrollRect.horizontalNormalizedPosition * scrollableSeconds;
		rulerTimeRight = rulerTimeLeft + rectMaskSeconds;

		var visibleLanes = laneScrollRect.viewport.rect.height / laneHeight;
		// verticalNormalizedPosition is 1 at the top, so it is inverted to give the pixel distance
		// scrolled down from the top.
		var scrollOffset = (1 - laneScrollRect.verticalNormalizedPosition) * (laneScrollRect.content.rect.height - laneScrollRect.viewport.rect.height);

		rulerLaneTop = Mathf.FloorToInt(scrollOffset / laneHeight);
		// The bottom index is inclusive and rounded up, so a partly shown lane is still covered.
		rulerLaneBottom = rulerLaneTop + Mathf.CeilToInt(visibleLanes);
	}

	#endregion

	private void focusTimeIndicator()
	{
		// scroll to time indicator
		float bufferRight = timeIndicatorFollowBufferRightPercent * rectMaskSeconds;
		// Example: an 8 s visible window gives a 2 s right buffer and a 1.2 s left buffer with the
		// default percentages.
		float bufferLeft = timeIndicatorFollowBufferLeftPercent * rectMaskSeconds;
		float time = effectRunner.interpolatedTime;
		
		// The minEffectDuration tolerance avoids scrolling left again when the indicator sits
		// right at the left buffer edge.
		if (time < rulerTimeLeft + bufferLeft - minEffectDuration)
		{
			var normalizedTime = Mathf.Clamp01((time - bufferLeft) / scrollableSeconds);
			laneScrollRect.horizontalNormalizedPosition = normalizedTime;
			rulerScrollRect.horizontalNormalizedPosition = normalizedTime;
			
			return;
		}

		if (time > rulerTimeRight - bufferRight)
		{
			// Places the indicator bufferRight from the right edge. Example: time 9.5, 8 s window,
			// 2 s buffer, 4 s scrollable gives (9.5 - 8 + 2) / 4 = 0.875, so the window becomes
			// 3.5 s to 11.5 s.
			var normalizedTime = Mathf.Clamp01((time - rectMaskSeconds + bufferRight) / scrollableSeconds);
			laneScrollRect.horizontalNormalizedPosition = normalizedTime;
			rulerScrollRect.horizontalNormalizedPosition = normalizedTime;
		}
	}

	public EffectTimelineLane screenPositionToLane(Vector2 screenPosition)
	{
		EffectTimelineLane candidate = null;
		foreach (var lane in lanes)
		{
			candidate = lane;
			var rectTransform = lane.rectTransform;
			
			// Lanes are walked top to bottom, and the first lane whose bottom edge is at or below
			// the pointer wins. A pointer below every lane falls through to the last
			// lane, so null is returned only when there are no lanes.
			if (screenPosition.y >= rectTransform.TransformPoint(rectTransform.rect.min).y)
			{
				return lane;
			}
		}
		return candidate;
	}

	/// <summary>
	/// Converts a screen point to seconds along the lane, snapped and never negative. Example: a
	/// local x of 253 at 100 px per second gives 2.53 before roundTime snaps it.
	/// </summary>
	public float screenPositionToTime(EffectTimelineLane lane, Vector2 screenPosition)
	{
		var localPosition = lane.transform.InverseTransformPoint(screenPosition);
		
		return Mathf.Max(0, roundTime(localPosition.x / timelineSecondWidth));
	}
	
	private void onBeforeEntryDurationChanged(EffectEntry effectEntry, float duration)
	{
	}

	/// <summary>
	/// A duration change can make the last entry end later or free trailing lanes, so lanes and
	/// their width are rebuilt.
	/// </summary>
	private void onEntryDurationChanged(EffectEntry effectEntry, float duration)
	{
		updateLanes();
	}

	private EffectTimelineLane hoveringLane;
	private GameObject previewEntry;
	private bool dragging;
	private bool resizing;

	public void onHoverLaneStart(EffectTimelineLane lane, Vector2 screenPosition) {
		// No preview is shown while an entry is being dragged or resized.
		if (dragging || resizing)
		{
			onHoverLaneEnd(lane, screenPosition);
			return;
		}

		previewEntry.transform.SetParent(lane.transform);
		// First sibling keeps the preview behind the lane's entry widgets.
		previewEntry.transform.SetAsFirstSibling();
		
		onHoverLane(lane, screenPosition);
	}

	public void onHoverLane(EffectTimelineLane lane, Vector2 screenPosition)
	{
		if (dragging || resizing)
		{
			onHoverLaneEnd(lane, screenPosition);
			return;
		}

		var time = screenPositionToTime(lane, screenPosition);
		var laneIndex = lanes.IndexOf(lane);

		// The preview is hidden when the pointer time falls inside an existing entry on this lane,
		// where startTime <= time < endTime.
		foreach (var otherEntry in timeline.entries)
		{
			if (otherEntry.lane != laneIndex) continue;
			if (otherEntry.time > time) continue;
			if (otherEntry.endTime <= time) continue;

			onHoverLaneEnd(lane, screenPosition);
			return;
		}
		
		hoveringLane = lane;
		
		repositionPreviewEntry(screenPosition);
		previewEntry.gameObject.SetActive(true);
	}

	public void onHoverLaneEnd(EffectTimelineLane lane, Vector2 screenPosition)
	{
		previewEntry.gameObject.SetActive(false);
		hoveringLane = null;
	}

	private void repositionPreviewEntry(Vector2 screenPosition)
	{
		var time = screenPositionToTime(hoveringLane, screenPosition);
		previewEntry.GetComponent<RectTransform>().anchoredPosition = new Vector2(time * timelineSecondWidth, 0);
	}
	
	/// <summary>
	/// Returns false without creating anything when the lane already has an entry covering the
	/// pointer time. Otherwise a one-second entry is sent as a place command; the widget appears
	/// when the timeline raises onEntryAdded.
	/// </summary>
	public bool placeEntryAt(EffectTimelineLane lane, Vector2 screenPosition)
	{
		var time = screenPositionToTime(lane, screenPosition);
		var laneIndex = lanes.IndexOf(lane);

		foreach (var otherEntry in timeline.entries)
		{
			if (otherEntry.lane != laneIndex) continue;
			if (otherEntry.time > time) continue;
			if (otherEntry.time+otherEntry.duration < time) continue;

			return false;
		}

		var effectEntry = new EffectEntry();
		effectEntry.generateAndSetUUID(RandomGenerator.NonSynchronized);
		effectEntry.time = time;
		effectEntry.duration = 1f;
		effectEntry.lane = laneIndex;

		// Remembered so onEffectEntryAdded can recognise this entry by uuid and open it for
		// editing.
		creatingEffectEntry = effectEntry;
		var command = new EffectBoxPlaceEntryCommand(effectBox, effectEntry);
		CommandController.Instance.addCommand(command);
		
		return true;
	}

	private EffectEntry creatingEffectEntry;

	/// <summary>
	/// Spawns a widget at once, whether or not it is in view, updates overlap flags and lanes, and
	/// subscribes to the entry's duration events so later resizes rebuild lanes.
	/// </summary>
	private void onEffectEntryAdded(EffectEntry effectEntry)
	{
		var entry = entryGO.Spawn(lanes[effectEntry.lane].transform);
		entry.setTimelineEditor(this);
		entry.setEffectEntry(effectEntry);
		repositionEntry(entry);
		
		effectEntries.Add(effectEntry, entry);
		markDirty(entry);
		updateLanes();
		timeline.markAsDirty();

		// Only the entry placed through placeEntryAt gets opened in the editor with the pipette
		// armed; entries added by other commands are just shown.
		if (creatingEffectEntry != null && creatingEffectEntry.uuid == effectEntry.uuid)
		{
			onEditEntry(entry);
			startPipetteNextFrame();
		}

		effectEntry.onBeforeDurationChanged += onBeforeEntryDurationChanged;
		effectEntry.onDurationChanged += onEntryDurationChanged;
	}

	public void startPipetteNextFrame() 
	{
		StartCoroutine(enablePipetteNextFrame());
	}

	#region entryInteraction

	private IEnumerator enablePipetteNextFrame()
	{
		// Waiting for the end of the frame keeps the pipette from starting during the same frame's
		// input handling that created the entry.
		yield return new WaitForEndOfFrame();
		effectObjectPipetteButton.enablePipette();
	}

	/// <summary>
	/// Marks the widget and every widget on its lane that overlaps its current span, so neighbours'
	/// flags are recomputed too.
	/// </summary>
	private void markDirty(EffectTimelineEntry entry)
	{
		dirtyEntries.Add(entry);
		markDirty(entry.effectEntry);
	}
	
	/// <summary>
	/// Called before and after a move or resize, so neighbours at both the old and new position are
	/// refreshed. Only neighbours that have a widget are marked.
	/// </summary>
	private void markDirty(EffectEntry effectEntry)
	{
		var time = effectEntry.time;
		var endTime = effectEntry.endTime;
		
		foreach (var otherEntry in timeline.entries)
		{
			if (otherEntry == effectEntry) continue;
			if (otherEntry.lane != effectEntry.lane) continue;
			if (otherEntry.time >= endTime) continue;
			if (otherEntry.endTime <= time) continue;
			if (!effectEntries.TryGetValue(otherEntry, out var otherTimelineEntry)) continue;

			dirtyEntries.Add(otherTimelineEntry);
		}
	}
	
	/// <summary>
	/// Keeps one pending clone command per source entry; cloning again replaces the earlier
	/// command's bookkeeping and handler, and the entry counts as cloning until its latest command
	/// reports it has run.
	/// </summary>
	public void cloneEntry(EffectTimelineEntry entry)
    {
        var uuid = entry.effectEntry.generateUUID(RandomGenerator.NonSynchronized);
        
        var command = new EffectBoxCloneEntryCommand(effectBox, entry.effectEntry, uuid);
        if (cloneCommands.TryGetValue(entry.effectEntry, out var prevCloneCommand))
        {
	        prevCloneCommand.onAfterCommandRun -= onCloneCommandRun;
	        cloneCommandEntries.Remove(prevCloneCommand);
        }
        
        cloneCommands[entry.effectEntry] = command;
        cloneCommandEntries[command] = entry.effectEntry;
        command.onAfterCommandRun += onCloneCommandRun;
        CommandController.Instance.addCommand(command);
    }

	private Dictionary<EffectEntry, AbstractCommand> cloneCommands = new Dictionary<EffectEntry, AbstractCommand>();
	private Dictionary<AbstractCommand, EffectEntry> cloneCommandEntries = new Dictionary<AbstractCommand, EffectEntry>();

	private bool isCloningEntry(EffectTimelineEntry entry)
	{
		return isCloningEntry(entry.effectEntry);
	}

	private bool isCloningEntry(EffectEntry effectEntry)
	{
		return cloneCommands.ContainsKey(effectEntry);
	}

	private void onCloneCommandRun(AbstractCommand command)
	{
		// The handler detaches itself so each clone command notifies this editor at most once.
		command.onAfterCommandRun -= onCloneCommandRun;
		if (cloneCommandEntries.TryGetValue(command, out var effectEntry))
		{
			cloneCommands.Remove(effectEntry);
			cloneCommandEntries.Remove(command);
		}
	}

	#region resizing

	/**
	 * isEnd: true if right side (end of entry)
	 * false if left side (start of entry)
	 */
	public void startResizeEntry(EffectTimelineEntry entry, bool isEnd = false)
	{
		// Marking before the change refreshes neighbours at the entry's starting position.
		markDirty(entry);
		// Last sibling draws the entry above the others on its lane while it is resized;
		// stopResizeEntry restores time order.
		entry.transform.SetAsLastSibling();
		timeline.markAsDirty();

		resizing = true;
	}
		
	public void resizeEntry(EffectTimelineEntry entry, Vector2 screenPosition, bool isEnd = false)
    {
	    // Only effects implementing IResizableEffect that accept resizing this entry can be
	    // resized; otherwise the call does nothing.
	    var resizableEffect = entry.effectEntry?.getEffect() as IResizableEffect;
	    if (resizableEffect == null || !resizableEffect.canResizeEffect(entry.effectEntry))
	    {
		    return;
	    }
	    
	    markDirty(entry);

        var lane = screenPositionToLane(screenPosition);
        var time = screenPositionToTime(lane, screenPosition);

        if (isEnd)
        {
	        // resize from the right side
	        var clampedDuration = resizableEffect.clampDuration(entry.effectEntry, time - entry.effectEntry.time);
	        
	        if (entry.effectEntry.duration != clampedDuration) {
		        entry.effectEntry.setDuration(clampedDuration);
	        }
        }
        else
        {
	        // resize from the left side
	        
	        var endTime = entry.effectEntry.endTime;
	        // Left-side resizing keeps the end fixed. Example: time 2, duration 3, end 5, pointer
	        // at 1.5 asks for 3.5; if clampDuration allows it, the entry becomes time 1.5,
	        // duration 3.5.
	        var clampedDuration = resizableEffect.clampDuration(entry.effectEntry, endTime - time);

	        if (entry.effectEntry.duration != clampedDuration) {
		        entry.effectEntry.setDuration(clampedDuration);
		        entry.effectEntry.time = endTime - clampedDuration;
	        }
        }
        
        repositionEntry(entry);
        markDirty(entry);
        // Only the width is updated during the gesture; lanes are rebuilt once in stopResizeEntry.
        updateLanesWidth();
        timeline.markAsDirty();
        
        // onEditEntry returns early for the entry already being edited, so calling it on every
        // resize step is cheap.
        onEditEntry(entry);
	}
	
	public void stopResizeEntry(EffectTimelineEntry entry, Vector2 screenPosition, bool isEnd = false)
	{
		// Applies the final pointer position first, so the command records the entry's final time
		// and duration.
		resizeEntry(entry, screenPosition, isEnd);

		var command = new EffectBoxResizeEntryCommand(effectBox, entry.effectEntry, entry.effectEntry.time, entry.effectEntry.duration);
		CommandController.Instance.addCommand(command);
		
		updateLanes();
		sortLaneEntries(lanes[entry.effectEntry.lane]);
		timeline.markAsDirty();

		resizing = false;
	}
	
    #endregion

    #region moving
    	/// <summary>
    	/// Starts a drag: neighbour overlap flags are refreshed, the widget is drawn on top, and
    	/// the hover preview is suppressed until dropEntry.
    	/// </summary>
    	public void grabEntry(EffectTimelineEntry entry)
    	{
    		markDirty(entry);
    		entry.transform.SetAsLastSibling();
    		timeline.markAsDirty();

    		dragging = true;
    	}
    	
    	/**
    	 * Only called while dragging
    	 */
    	public void dragEntry(EffectTimelineEntry entry, Vector2 screenPosition)
    	{
    		// While a clone of this entry is pending, the source entry stays put.
    		if (isCloningEntry(entry))
    		{
    			return;
    		}
    		
    		markDirty(entry);
    		
    		var lane = screenPositionToLane(screenPosition);
    		var time = screenPositionToTime(lane, screenPosition);

    		// The entry's lane and time are written directly during the drag; only dropEntry
    		// records a command.
    		entry.effectEntry.lane = lanes.IndexOf(lane);
    		entry.effectEntry.time = time;
            
    		repositionEntry(entry);
    		markDirty(entry);
    		updateLanesWidth();
    		timeline.markAsDirty();
            
            onEditEntry(entry);
    	}

        private EffectEntry draggingEffectEntry;

        public void dropEntry(EffectTimelineEntry entry, Vector2 screenPosition)
        {
            var lane = screenPositionToLane(screenPosition);
            var time = screenPositionToTime(lane, screenPosition);
            
            // Lets onEffectEntryMoved recognise this entry's move event and refresh the editor for
            // it.
            draggingEffectEntry = entry.effectEntry;
            
            var command =
                new EffectBoxMoveEntryCommand(effectBox, entry.effectEntry, entry.effectEntry.time, lanes.IndexOf(lane));
            CommandController.Instance.addCommand(command);
            dragging = false;
        }

        /// <summary>
        /// Marks neighbours at the position the entry is leaving; a widget-less entry still
        /// refreshes neighbours that have widgets.
        /// </summary>
        private void onBeforeEffectEntryMoved(EffectEntry effectEntry)
        {
            if (effectEntries.TryGetValue(effectEntry, out EffectTimelineEntry timelineEntry))
            {
                markDirty(timelineEntry);
            }
            else
            {
                markDirty(effectEntry);
            }
        }
        
        /// <summary>
        /// Updates the view after a move, whether from a drop or another command: neighbour flags,
        /// lane width and set, the widget's lane and position, then sibling order on the
        /// destination lane.
        /// </summary>
        private void onEffectEntryMoved(EffectEntry effectEntry)
        {
            bool updateEntryEditor = false;
            // Stays null when the moved entry has no widget because it is out of view, which the
            // checks below rely on.
            EffectTimelineEntry entry;
            if (effectEntries.TryGetValue(effectEntry, out entry))
            {
                updateEntryEditor |= dragging && effectEntry == draggingEffectEntry; 
                markDirty(entry);
            }
            else
            {
                markDirty(effectEntry);
            }
            updateLanesWidth();
            if (updateEntryEditor)
            {
                onEditEntry(entry);
            }
            
            updateLanes();
            
            if (entry != null)
            {
                repositionEntry(entry);
            }
            sortLaneEntries(lanes[effectEntry.lane]);
        }
        #endregion

        /// <summary>
        /// Moves the widget under the lane matching its entry's lane index if it is elsewhere, then
        /// sets its x from the entry's time.
        /// </summary>
        private void repositionEntry(EffectTimelineEntry entry)
        {
            var currentLane = entry.GetComponentInParent<EffectTimelineLane>();
            var currentLaneIndex = lanes.IndexOf(currentLane);
            if (entry.effectEntry.lane != currentLaneIndex)
            {
                entry.transform.SetParent(lanes[entry.effectEntry.lane].transform);
                entry.transform.SetAsLastSibling();
            }
            
            entry.GetComponent<RectTransform>().anchoredPosition = new Vector2(entry.effectEntry.time * timelineSecondWidth, 0);
        }
        
        private void sortLaneEntries(EffectTimelineLane lane)
        {
            lane.GetComponentsInChildren(sortEntries);
            // Sorted latest first, then each is moved to first sibling in turn, so the earliest
            // entry ends up first and widgets sit in ascending time order.
            sortEntries.Sort((a, b) => b.effectEntry.time.CompareTo(a.effectEntry.time));
            foreach (var entry in sortEntries)
            {
                entry.transform.SetAsFirstSibling();
            }
            sortEntries.Clear();
        }
        
    /// <summary>
    /// effectRunner must be set before loadTimeline, which assigns the timeline to it.
    /// </summary>
    public void setEffectBox(EffectBox effectBox)
	{
		this.effectBox = effectBox;
		
		effectRunner = effectBox.effectRunner;
		statusToggles.setEffectRunner(effectBox.effectRunner);
		statsPanel.setEffectBox(effectBox);
		
		loadTimeline(effectBox.timeline);
	}

	private void loadTimeline(EffectTimeline timeline)
	{
		if (!started)
		{
			timelineToLoad = timeline;
			return;
		}
		
		// Detaches handlers from the previous timeline before switching, so its events stop
		// reaching this editor.
		if (this.timeline != null)
		{
			unloadTimeline();
		}

		this.timeline = timeline;

		// Lanes are detached before Destroy because Destroy is deferred; otherwise the old lanes
		// would still be counted as children this frame. The preview is moved out first so it is
		// not destroyed with its lane.
		if (previewEntry != null)
		{
			previewEntry.transform.SetParent(transform);
			previewEntry.gameObject.SetActive(false);
		}
		while (lanesTransform.childCount > 0)
		{
			var child = lanesTransform.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		lanes.Clear();
		effectEntries.Clear();
		// Widgets of the old timeline were destroyed with their lanes; clearing these maps lets
		// updateVisibleEntries spawn fresh ones for the new timeline.
		dirtyEntries.Clear();

		foreach (var effectEntry in timeline.entries)
		{
			effectEntry.time = roundTime(effectEntry.time);
			effectEntry.duration = roundTime(effectEntry.duration);
		}

		foreach (var effectEntry in timeline.entries)
		{
			// Creates lanes up to the highest lane index used by any entry, so lanes[entry.lane]
			// is valid for every entry; updateLanes then adds or trims empty ones.
			while (lanes.Count <= effectEntry.lane)
			{
				var lane = Instantiate(laneGO, lanesTransform);
				lane.effectTimelineEditor = this;
				lanes.Add(lane);
			}
			
			effectEntry.onBeforeDurationChanged += onBeforeEntryDurationChanged;
			effectEntry.onDurationChanged += onEntryDurationChanged;
		}
		
		updateLanes();

		effectRunner.timeline = timeline;

		timeline.onEntryAdded += onEffectEntryAdded;
		timeline.onEntryRemoved += onEffectEntryRemoved;
		timeline.onBeforeEntryMoved += onBeforeEffectEntryMoved;
		timeline.onEntryMoved += onEffectEntryMoved;
	}

	/// <summary>
	/// Unsubscribes everything loadTimeline and cloneEntry attached and forgets pending clone
	/// commands; it expects a non-null timeline.
	/// </summary>
	private void unloadTimeline()
	{
		foreach (var entry in timeline.entries)
		{
			entry.onBeforeDurationChanged -= onBeforeEntryDurationChanged;
			entry.onDurationChanged -= onEntryDurationChanged;
		}
		
		timeline.onEntryAdded -= onEffectEntryAdded;
		timeline.onEntryRemoved -= onEffectEntryRemoved;
		timeline.onBeforeEntryMoved -= onBeforeEffectEntryMoved;
		timeline.onEntryMoved -= onEffectEntryMoved;
		
		timeline = null;
		
		foreach (var cloneCommand in cloneCommands.Values)
		{
			cloneCommand.onAfterCommandRun -= onCloneCommandRun;
		}
		cloneCommands.Clear();
		cloneCommandEntries.Clear();
	}

	#region visuals

	/**
	 * Create and destroy new empty lanes based on the timeline
	 */
	public void updateLanes()
	{
		// Counts the run of empty lanes at the bottom: a lane holding any entry resets the run, so
		// only trailing empty lanes become candidates.
		var emptyLanes = 0;
		var candidates = new List<EffectTimelineLane>();
		var index = 0;
		
		foreach (var child in lanesTransform.GetComponentsInChildren<EffectTimelineLane>())
		{
			var isEmpty = true;
			foreach (var entry in timeline.entries)
			{
				if (entry.lane == index)
				{
					isEmpty = false;
					break;
				}
			}

			if (!isEmpty)
			{
				candidates.Clear();
				emptyLanes = 0;
			}
			else
			{
				candidates.Add(child);
				emptyLanes++;
			}

			index++;
		}

		// Removes trailing empty lanes from the end until only additionalLanes remain. Example:
		// five lanes with entries on lanes 0 and 2 and additionalLanes 1 leave lanes 3 and 4
		// empty, so lane 4 is removed.
		for (; emptyLanes > additionalLanes; emptyLanes--)
		{
			var lastCandidate = candidates[candidates.Count - 1];
			lanes.Remove(lastCandidate);

			// The hover preview may live under this lane; it is moved out first so it is not
			// destroyed along with it.
			if (previewEntry.transform.parent == lastCandidate.transform)
			{
				previewEntry.transform.SetParent(transform);
			}
				
			// Detached before Destroy, which is deferred, so the lane is not found again under
			// lanesTransform during the same frame.
			lastCandidate.transform.SetParent(null);
			Destroy(lastCandidate.gameObject);
			
			candidates.RemoveAt(candidates.Count - 1);
		}
		
		// Adds empty lanes at the end until exactly additionalLanes trailing empty lanes exist.
		while (emptyLanes < additionalLanes)
		{
			var lane = Instantiate(laneGO, lanesTransform);
			lane.effectTimelineEditor = this;
			candidates.Add(lane);
			emptyLanes++;
			lanes.Add(lane);
		}

		// laneHeight depends on lanes[0], so it is read after lanes have been added.
		laneHeight = lanes[0].rectTransform.rect.height + lanesVerticalLayoutGroup.spacing;
		
		updateLanesWidth();
	}

	public void updateLanesWidth()
	{
		float lastTimeInTimeline = 0;
		foreach (var entry in timeline.entries)
		{
			lastTimeInTimeline = Mathf.Max(lastTimeInTimeline, entry.endTime);
		}
		
		const float step = 0.5f;
		// Width covers the latest end time plus the buffer, at least minimumLaneSeconds, rounded
		// up to half seconds. Example: last end 7.3 plus 1 gives 8.3, rounded up to 8.5 seconds.
		var width = Mathf.Ceil(Mathf.Max(minimumLaneSeconds, lastTimeInTimeline + secondsBufferEnd) / step) * step;
		foreach (var lane in lanes)
		{
			var rectTransform = lane.rectTransform;
			rectTransform.sizeDelta = new Vector2(width * timelineSecondWidth, rectTransform.sizeDelta.y);
		}
		// The ruler gets the same width, so ruler and lanes scroll in step.
		rulerTransform.sizeDelta = new Vector2(width * timelineSecondWidth, rulerTransform.sizeDelta.y);
	}

	#endregion

	/// <summary>
	/// Mirrors lane scrolling onto the ruler so both show the same time range.
	/// </summary>
	public void onHorizontalScroll(float normalizedPosition)
	{
		rulerScrollRect.horizontalNormalizedPosition = normalizedPosition;
	}
	
	public void onEditEntry(EffectTimelineEntry entry)
	{
		// Reselecting the entry already being edited does nothing, so no panel rebuild or click
		// sound.
		if (editingEntry == entry)
		{
			return;
		}
		
		if (editingEntry != null) {
			onStopEditEntry();
		}
		
		editingEntry = entry;
		entryInfoPanel.gameObject.SetActive(false);
		entryEditorPanel.gameObject.SetActive(true);
		
		onStartEditTimelineEntry?.Invoke(entry);

		// onStopEditEntry removes this handler, so only the current editing entry notifies this
		// editor.
		editingEntry.effectEntry.onAssign += onAssignEditingEntry;
		loadEditorPanel(entry);
		updateEditingEntryConnections();
		
		ScriptableSingleton<SoundAssetManager>.Instance.uiClick.play2D();
	}

	/// <summary>
	/// Creates the connection visualization on first use and clears it otherwise, then draws a line
	/// from the effect box to the entry's target and highlights the target's renderers when the
	/// entry is assigned.
	/// </summary>
	private void updateEditingEntryConnections()
	{
		if (connectionsVisualization == null)
		{
			connectionsVisualization = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.connectionsVisualizationGO);
		}
		else
		{
			connectionsVisualization.clear();
		}

		if (editingEntry != null && effectBox != null && editingEntry.effectEntry.isAssigned)
		{
			connectionsVisualization.addConnection(effectBox.transform.position, editingEntry.effectEntry.getTarget().transform.position);
		}

		highlightHandle?.remove();
		highlightHandle = null;
		if (editingEntry != null && editingEntry.effectEntry.isAssigned)
		{
			highlightHandle = HighlightOverlayController.Instance.add(editingEntry.effectEntry.getTarget().getRenderersToHighlight());
		}
	}

	public void onStopEditEntry()
	{
		if (editingEntry != null)
		{
			onStopEditTimelineEntry?.Invoke(editingEntry);
			editingEntry.effectEntry.onAssign -= onAssignEditingEntry;
		}

		editingEntry = null;
		entryEditorPanel.gameObject.SetActive(false);
		entryInfoPanel.gameObject.SetActive(true);

		// The true argument includes inactive panels, so hidden editor panels are also shut down.
		foreach (var panel in entryEffectEditorPanel.GetComponentsInChildren<AbstractEditorPanel>(true))
		{
			panel.kill();
		}
		
		connectionsVisualization?.clear();
		highlightHandle?.remove();
		highlightHandle = null;
	}

	private void loadEditorPanel(EffectTimelineEntry entry)
	{
		// Each child is detached before the deferred Destroy so childCount drops and the loop
		// ends.
		while (entryEffectEditorPanel.childCount > 0)
		{
			foreach (var panel in entryEffectEditorPanel.GetComponentsInChildren<AbstractEditorPanel>(true))
			{
				panel.kill();
			}
			
			var child = entryEffectEditorPanel.GetChild(0);
			child.SetParent(null);
			Destroy(child.gameObject);
		}
		
		// An entry without an effect gets the unassigned panel instead of an effect-specific
		// editor.
		if (entry.effectEntry.getEffect() != null)
		{
			this.entryUnassignedPanel.gameObject.SetActive(false);
			entryEffectEditorPanel.gameObject.SetActive(true);
			
			var panel = entry.effectEntry.getEffect().createEditorPanel(entry.effectEntry, entryEffectEditorPanel);
			panel.effectTimelineEditor = this;
			panel.initialize();
		}
		else
		{
			this.entryUnassignedPanel.gameObject.SetActive(true);
			entryEffectEditorPanel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// When the edited entry is assigned a new target or effect, its editor panel and connection
	/// line are rebuilt to match.
	/// </summary>
	private void onAssignEditingEntry(SerializedMonoBehaviour target, IEffect effect)
	{
		loadEditorPanel(editingEntry);
		
		updateEditingEntryConnections();
	}

	public void onDeleteEditingEntry()
	{
		// Removal runs as a command; the widget and editor state are cleaned up in
		// onEffectEntryRemoved when the timeline reports it.
		var command = new EffectBoxRemoveEntryCommand(effectBox, editingEntry.effectEntry);
		CommandController.Instance.addCommand(command);
	}

	private void onEffectEntryRemoved(EffectEntry effectEntry)
	{
		effectEntry.onBeforeDurationChanged -= onBeforeEntryDurationChanged;
		effectEntry.onDurationChanged -= onEntryDurationChanged;
		
		// Clears the removed entry's effect assignment on the timeline.
		timeline.assignEntryEffect(effectEntry, null);
		var updateEntryEditor = false;
		if (effectEntries.TryGetValue(effectEntry, out var entry))
		{
			updateEntryEditor |= editingEntry == entry;
			// Neighbours are marked before the widget goes, so their overlap flags are recomputed
			// without it, and the destroyed widget itself is dropped from dirtyEntries.
			markDirty(entry);
			dirtyEntries.Remove(entry);
			
			entry.transform.SetParent(null);
			Destroy(entry.gameObject);
			effectEntries.Remove(effectEntry);
		}

		updateLanes();
		timeline.markAsDirty();

		// If the removed entry was being edited, the editor closes after lanes are updated.
		if (updateEntryEditor)
		{
			onStopEditEntry();
		}
	}
	
	public void onAssignEffectObject(IEffect effectObject)
	{
		// Assignment runs as a command; onAssignEditingEntry refreshes the panel when the entry
		// reports the assignment.
		var command =
			new EffectBoxAssignEffectObjectCommand(effectBox, editingEntry.effectEntry, effectObject);
		CommandController.Instance.addCommand(command);
	}
	#endregion
}
