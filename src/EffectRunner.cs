/*
 * Plays an EffectTimeline one tick at a time inside eventFixedUpdate, which advances the playback
 * time, starts each entry whose start time was crossed and, on the first tick after playback
 * begins, seeks into entries that are already under way. When the timeline reports a change, two
 * dirty flags make the next tick re-sort the entries by start time, recompute the duration and
 * re-initialize every entry. Each started effect returns an ExecutionHandle that wraps a
 * coroutine. The runner keeps these handles until they complete and aborts them if playback leaves
 * PLAYING before the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectRunner : MonoBehaviour, IFixedUpdateEvent, IEventedObject {
  
  public delegate void OnDurationChangedEvent(float previousDuration, float duration);
  public delegate void OnStateChangedEvent(State previousState, State state);
  public delegate void OnPlayTriggeredEvent();
  public delegate void OnEffectEntryExecutedEvent(EffectEntry effectEntry);
  
  [System.Serializable]
  public enum State {
    STOPPED,
    PAUSED,
    PLAYING
  }

  public event OnDurationChangedEvent onDurationChanged;
  public event OnStateChangedEvent onStateChanged;
  public event OnPlayTriggeredEvent onPlayTriggered;
  public event OnEffectEntryExecutedEvent onEffectEntryExecuted;

  /// <summary>
  /// Handles that have been started and not yet completed; onCompleteHandle removes each one when
  /// its onComplete fires.
  /// </summary>
  private List<ExecutionHandle> runningHandles = new List<ExecutionHandle>();

  private EffectTimeline __timeline = null;
  public EffectTimeline timeline {
    get { return __timeline; }
    // Moves the onMarkAsDirty subscription from the old timeline to the new one and raises both
    // flags, so the next tick rebuilds the sort order and the duration.
    set {
      if (__timeline != null) {
        __timeline.onMarkAsDirty -= onTimelineDirty;
      }
      __timeline = value;
      if (__timeline != null) {
        __timeline.onMarkAsDirty += onTimelineDirty;
      }
      timelineDirty = true;
      orderDirty = true;
    }
  }

  public State state { get; private set; } = State.STOPPED;

  public float time { get; private set; }
  public float interpolatedTime {
    // While playing, steps the fixed-step clock back by the part of the fixed interval that render
    // time has not yet reached. For example, fixedDeltaTime 0.02 and Time.time - Time.fixedTime
    // 0.005 give time - 0.015.
    get {
      if (state != State.PLAYING) return time;
      return time - (Time.fixedDeltaTime-(Time.time-Time.fixedTime));
    }
  }
  public float duration { get; private set; }
  private float previousDuration = -1;

  private bool timelineDirty = false;
  private bool orderDirty = false;
  /// <summary>
  /// Lower bound for the scan in tickPlay; it is set to the last entry started and reset to 0
  /// whenever the order or the time jumps.
  /// </summary>
  private int playbackIndex = 0;

  /// <summary>
  /// Both are set when playback enters PLAYING and cleared after one tick. The first lets an entry
  /// that starts exactly at the current time start; the second allows seeking into running entries.
  /// </summary>
  private bool includeStartOnNextTick = false;
  private bool trySeekOnNextTick = false;
  
  private List<EffectEntry> entriesSortedByStartTime;

  public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
  
  private void Awake() {
    ObjectEventManager.Instance.addObject(this);
  }
  
  private void OnDestroy() {
    ObjectEventManager.Instance.removeObject(this);
  }

  public void triggerPlay() {
    setState(State.PLAYING);
    onPlayTriggered?.Invoke();
  }
  
  /// <summary>
  /// Duration is the largest endTime of any entry, or 0 with no timeline or no entries; the event
  /// fires only on an actual change.
  /// </summary>
  private void calculateDuration() {
    float previous = duration;
    duration = 0;
    if (timeline != null) foreach (EffectEntry effectEntry in timeline.entries) {
      duration = Mathf.Max(duration, effectEntry.endTime);
    }

    if (duration != previous) {
      onDurationChanged?.Invoke(previous, duration);
    }
  }

  public void onTimelineDirty() {
    timelineDirty = true;
    orderDirty = true;
  }

  public void jumpToTime(float time) {
    // Recomputes the duration first so the clamp into [0, duration] uses the current timeline; a
    // playbackIndex of 0 makes the next tick scan from the first entry.
    if (timelineDirty) {
      calculateDuration();
    }
    this.time = Mathf.Clamp(time, 0, duration);
    playbackIndex = 0;
  }
  
  public void setState(State state) {
    State previousState = this.state;
    this.state = state;
    //there hasn't been finished executing   
    if (previousState == State.PLAYING && state != State.PLAYING
        && time < duration) {
      abortHandles();
    }
    
    //stopped
    if (previousState != State.STOPPED && state == State.STOPPED) {
      time = 0;
      playbackIndex = 0;
    }

    if (previousState != State.PLAYING && state == State.PLAYING) {
      includeStartOnNextTick = true;
      trySeekOnNextTick = true;
    }
    
    onStateChanged?.Invoke(previousState, state);
  }

  private void abortHandles() {
    // Iterates backwards because abort fires onComplete, whose handler removes the handle from
    // runningHandles during the loop.
    for (int i=runningHandles.Count-1; i>=0; i--) {
      runningHandles[i].abort();
    }
  }
  
  public void eventFixedUpdate() {
    if (timeline == null) {
      return;
    }

    if (orderDirty) {
      // Sorts a copy by start time, so reordering never touches the timeline's own list.
      entriesSortedByStartTime = new List<EffectEntry>(timeline.entries);
      entriesSortedByStartTime.Sort((a, b) => a.time.CompareTo(b.time));
      playbackIndex = 0;
      orderDirty = false;
    }

    if (timelineDirty) {
      updateTimelineData();
  
      foreach (EffectEntry entry in timeline.entries) {
        entry.initialize();
      }
    }
    
    if (state == State.PLAYING) {
      tickPlay(Time.deltaTime);  
    }
  }

  private void updateTimelineData() {
    calculateDuration();
    timelineDirty = false;
  }

  private void tickPlay(float deltaTime) {
    float previousTime = time;
    time += deltaTime;

    for (int i = playbackIndex; i < entriesSortedByStartTime.Count; ++i) {
      EffectEntry effectEntry = entriesSortedByStartTime[i];
      if (!effectEntry.isAssigned) continue;
      
      if (effectEntry.time > previousTime 
          || (includeStartOnNextTick && effectEntry.time >= previousTime)) {
        if (effectEntry.time <= time) {
          playbackIndex = i;
          startEffect(effectEntry);
          continue;
        }
      }

      // Only on the first tick: a seekable entry that spans the current time and accepts the seek
      // starts part-way. Entries started normally skip this step through continue.
      if (trySeekOnNextTick) {
        ISeekableEffect effect = effectEntry.getEffect() as ISeekableEffect;
        if (effect != null) if (effectEntry.time <= time && effectEntry.endTime > time) if (effect.canSeekTo(effectEntry, time)) {
          playbackIndex = i;
          startEffectSeeked(effectEntry);
        }
      }
    }
    includeStartOnNextTick = false;
    trySeekOnNextTick = false;
    
    //reset status
    if (time >= duration) {
      setState(State.STOPPED);
      time = 0;
      playbackIndex = 0;
    }
  }

  private void startEffect(EffectEntry effectEntry) {
    // A null handle means nothing runs, so it is neither tracked nor reported through
    // onEffectEntryExecuted.
    ExecutionHandle handle = effectEntry.getEffect().execute(effectEntry);
    if (handle != null) {
      runningHandles.Add(handle);
      handle.onComplete += onCompleteHandle;
      handle.execute();
      
      onEffectEntryExecuted?.Invoke(effectEntry);
    }

  }

  private void startEffectSeeked(EffectEntry effectEntry) {
    // The offset is the time elapsed inside the entry, for example 2.5 - 2.0 = 0.5 seconds.
    ExecutionHandle handle = (effectEntry.getEffect() as ISeekableEffect).seekToAndExecute(effectEntry, time-effectEntry.time);
    if (handle != null) {
      runningHandles.Add(handle);
      handle.onComplete += onCompleteHandle;
      handle.execute();
    }

  }

  private void onCompleteHandle(ExecutionHandle handle, bool successful) {
    runningHandles.Remove(handle);
  }
  
  /// <summary>
  /// Runs an effect's enumerator as a coroutine on the given behaviour and reports the end through
  /// onComplete: true when the enumerator finishes and false when it is aborted.
  /// </summary>
  public class ExecutionHandle {
    public delegate void OnAbort(ExecutionHandle handle);
  
    public delegate void OnComplete(ExecutionHandle handle, bool successful);

    public event OnComplete onComplete;
    public event OnAbort onAbort;
    
    private MonoBehaviour behaviour;
    private IEnumerator coroutineEnumerator;
    private Coroutine coroutine = null;
    private bool running = false;
    private bool aborted = false;
    private bool canAbort = false;

    public ExecutionHandle(MonoBehaviour behaviour, IEnumerator coroutineEnumerator, bool canAbort = true) {
      this.behaviour = behaviour;
      this.coroutineEnumerator = coroutineEnumerator;
      this.canAbort = canAbort;
    }

    public void execute() {
      coroutine = behaviour.StartCoroutine(executeCoroutine());
    }

    public void abort() {
      // Acts only on a running, abortable handle that was not already aborted; it then fires
      // onAbort followed by onComplete(false).
      if (running) if (canAbort) {
        if (!aborted) {
          behaviour.StopCoroutine(coroutine);
          
          running = false;
          onAbort?.Invoke(this);
          onComplete?.Invoke(this, false);
        }
      }
      aborted = true;
    }

    public void forceAbort() {
      // Ignores canAbort and running, so the events fire even if the coroutine already finished.
      behaviour.StopCoroutine(coroutine);
      aborted = true;
      running = false;
      onAbort?.Invoke(this);
      onComplete?.Invoke(this, false);
    }

    private IEnumerator executeCoroutine() {
      // Forwards each yielded value of the wrapped enumerator, so its waits apply unchanged.
      running = true;
      aborted = false;
      while (coroutineEnumerator.MoveNext()) {
        yield return coroutineEnumerator.Current;
      }

      running = false;
      onComplete?.Invoke(this, true);
    }
  }
}
