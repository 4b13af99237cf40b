/// <summary>
/// Tracks running statistics for one EffectBox: how many timeline entries it has, how many are
/// assigned to an effect or not, how many times its runner has started playing, its current
/// duration and how many entries have been executed. Initialize must be called first. It takes the
/// starting entry counts from the timeline and subscribes to timeline and runner events. Each
/// handler then updates one property and raises the matching change event. When the box is killed,
/// the timeline and runner handlers are unsubscribed. Only executionCount and executedEffectsCount
/// are marked Serialized; the entry counts are recomputed from the timeline, and duration is set
/// only when the runner reports a change.
/// </summary>
[System.Serializable]
public class EffectBoxStats : SerializedRawObject
{
   public delegate void OnExecutionCountChangedHandler(int count);
   public delegate void OnEntryCountChangedHandler(int count);
   public delegate void OnAssignedEntryCountChangedHandler(int count);
   public delegate void OnUnassignedEntryCountChangedHandler(int count);
   public delegate void OnDurationChangedHandler(float duration);
   public delegate void OnExecutedEffectEntryCountChangedHandler(int count);
   
   public event OnExecutionCountChangedHandler onExecutionCountChanged;
   public event OnEntryCountChangedHandler onEntryCountChanged;
   public event OnAssignedEntryCountChangedHandler onAssignedEntryCountChanged;
   public event OnUnassignedEntryCountChangedHandler onUnassignedEntryCountChanged;
   public event OnDurationChangedHandler onDurationChanged;
   public event OnExecutedEffectEntryCountChangedHandler onExecutedEntryCountChanged;

   public EffectBox effectBox { get; private set; }
   
   [Serialized]
   public int executionCount { get; private set; }
   public int entryCount { get; private set; }
   public int assignedEntryCount { get; private set; }
   public int unassignedEntryCount { get; private set; }
   public float duration { get; private set; }
   [Serialized]
   public int executedEffectsCount { get; private set; }

   /// <summary>
   /// Stores the box before subscribing, because every handler reads effectBox. The first counts
   /// are assigned without raising events, so listeners attached later never get them through an
   /// event.
   /// </summary>
   public void Initialize(EffectBox effectBox)
   {
      this.effectBox = effectBox;
      entryCount = calculateEntryCounts(out int assignedCount, out int unassignedCount);
      this.assignedEntryCount = assignedCount;
      this.unassignedEntryCount = unassignedCount;
      
      effectBox.timeline.onMarkAsDirty += onTimelineDirty;
      effectBox.effectRunner.onStateChanged += onRunnerStateChanged;
      effectBox.effectRunner.onPlayTriggered += onRunnerPlayTriggered;
      effectBox.effectRunner.onDurationChanged += onRunnerDurationChanged;
      effectBox.effectRunner.onEffectEntryExecuted += onRunnerEffectEntryExecuted;
      effectBox.OnKilled += onEffectBoxKilled;
   }
   
   /// <summary>
   /// Killing the box is the only path shown that reaches destroy.
   /// </summary>
   private void onEffectBoxKilled(SerializedMonoBehaviour effectBox)
   {
      destroy();
   }
   
   /// <summary>
   /// Removes exactly the five timeline and runner subscriptions added in Initialize, so the box's
   /// timeline and runner stop calling into this object.
   /// </summary>
   private void destroy()
   {
      effectBox.timeline.onMarkAsDirty -= onTimelineDirty;
      effectBox.effectRunner.onStateChanged -= onRunnerStateChanged;
      effectBox.effectRunner.onPlayTriggered -= onRunnerPlayTriggered;
      effectBox.effectRunner.onDurationChanged -= onRunnerDurationChanged;
      effectBox.effectRunner.onEffectEntryExecuted -= onRunnerEffectEntryExecuted;
   }

   /// <summary>
   /// Makes one pass in which each entry lands in exactly one group, so assigned plus unassigned
   /// always equals the returned Count. For example, 5 entries with 3 assigned return 5, with outs
   /// of 3 and 2. An empty timeline gives 0, 0, 0.
   /// </summary>
   private int calculateEntryCounts(out int assignedCount, out int unassignedCount)
   {
      assignedCount = 0;
      unassignedCount = 0;
      
      foreach(EffectEntry entry in effectBox.timeline.entries)
      {
         if (entry.isAssigned)
         {
            assignedCount++;
         }
         else
         {
            unassignedCount++;
         }
      }

      return effectBox.timeline.entries.Count;
   }

   private void onTimelineDirty()
   {
      // The old values are captured before recounting so that each event fires only for the count
      // that actually changed. For example, assigning one of 4 entries moves assigned from 2 to 3
      // and unassigned from 2 to 1. The entry count stays 4, so onEntryCountChanged is not raised.
      int previousEntryCount = entryCount;
      int previousAssignedEntryCount = assignedEntryCount;
      int previousUnassignedEntryCount = unassignedEntryCount;
      int currentAssignedEntryCount;
      int currentUnassignedEntryCount;
      
      entryCount = calculateEntryCounts(out currentAssignedEntryCount, out currentUnassignedEntryCount);
      this.assignedEntryCount = currentAssignedEntryCount;
      this.unassignedEntryCount = currentUnassignedEntryCount;

      int currentEntryCount = effectBox.timeline.entries.Count;
      
      if (currentEntryCount != previousEntryCount)
      {
         onEntryCountChanged?.Invoke(entryCount);
      }

      if (previousAssignedEntryCount != currentAssignedEntryCount)
      {
         onAssignedEntryCountChanged?.Invoke(assignedEntryCount);
      }

      if (previousUnassignedEntryCount != currentUnassignedEntryCount)
      {
         onUnassignedEntryCountChanged?.Invoke(unassignedEntryCount);
      }
   }

   private void onRunnerStateChanged(EffectRunner.State previousState, EffectRunner.State state)
   {
      // Counts only transitions into PLAYING from another state, so a PLAYING-to-PLAYING
      // notification does not add a run.
      if (previousState != EffectRunner.State.PLAYING && state == EffectRunner.State.PLAYING)
      {
         executionCount++;
         onExecutionCountChanged?.Invoke(executionCount);
      }
   }

   private void onRunnerDurationChanged(float previousDuration, float duration)
   {
      // The runner's value is taken as is, and the event fires even if it equals the previous
      // duration.
      this.duration = duration;
      onDurationChanged?.Invoke(duration);
   }

   private void onRunnerPlayTriggered()
   {
   }

   private void onRunnerEffectEntryExecuted(EffectEntry entry)
   {
      // Counts every executed entry across all runs and is never reset here.
      executedEffectsCount++;
      onExecutedEntryCountChanged?.Invoke(executedEffectsCount);
   }
}
