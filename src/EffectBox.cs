/*
 * A placeable deco that plays an effect timeline through its EffectRunner when its trigger fires,
 * and that other effect boxes can also put on their timelines as an effect. Initialize fills in
 * any missing timeline, state, settings and stats and hooks the timeline's assignment events.
 * eventStart then links every assigned effect, restores the runner's saved time and state, and
 * builds the trigger from settings. Links are tracked both ways: effectHandles maps this box's
 * entries to the handles their effects gave out, while effectBoxHandles lists the boxes linked to
 * this one, which are told when it is killed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

[RequireComponent(typeof(EffectRunner))]
public class EffectBox : Deco, IFixedUpdateEvent, IEventedObject, IEffect, ISeekableEffect
{
    /// <summary>
    /// Runner state and time, copied from the runner on save and restored in eventStart; left out
    /// of blueprints and scenarios, which therefore start with a fresh state.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    private EffectBoxState state;
    
    [Serialized]
    public EffectTimeline timeline { get; private set; }
    public EffectRunner effectRunner { get; private set; }
    [Serialized]
    public EffectBoxSettings settings { get; private set; }

    [Serialized]
    public EffectBoxStats stats { get; private set; }

    public AbstractEffectTrigger trigger { get; private set; }

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    /// <summary>
    /// Null means no custom name, and getCustomizedName then falls back to getName().
    /// </summary>
    [Serialized]
    private string customizedName;
    /// <summary>
    /// Cache for getCustomizedColorizedName, cleared whenever the name changes.
    /// </summary>
    [NonSerialized] private string __customizedColorizedName;

    /// <summary>
    /// Stored in Awake and used as the link ID in the colorized name.
    /// </summary>
    private int instanceID;

    /// <summary>
    /// Handles given out to boxes that link to this one; null while there are none.
    /// </summary>
    private List<EffectBoxHandle> effectBoxHandles;
    /// <summary>
    /// One handle per timeline entry, used to unlink an entry's old effect before it is replaced.
    /// </summary>
    private Dictionary<EffectEntry, EffectBoxHandle> effectHandles = new Dictionary<EffectEntry, EffectBoxHandle>();
    
    public delegate void OnTriggerChangedHandler(EffectBoxSettings.TriggerType triggerType);
    public event OnTriggerChangedHandler onTriggerChanged;
    
    public delegate void OnTriggerConditionChangedHandler(EffectBoxSettings.TriggerCondition triggerCondition);
    public event OnTriggerConditionChangedHandler onTriggerConditionChanged;

    public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

    /// <inheritdoc />
    /// <summary>
    /// EffectBox is an ISeekableEffect, since it being invoked with a time inside the effect will cause the trigger to fire.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        instanceID = GetInstanceID();
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (timeline == null) //this is also how old saves are handled
        {
            timeline = new EffectTimeline();
        }

        if (state == null)
        {
            state = new EffectBoxState();
        }

        if (settings == null)
        {
            settings = new EffectBoxSettings();
        }
        // The hooks are added after timeline.initialize; entries that are already assigned get
        // linked in eventStart through registerTimelineEffectEntries.
        timeline.initialize();

        timeline.onBeforeEntryAssigned += onBeforeEntryAssigned;
        timeline.onEntryAssigned += onEntryAssigned;

        effectRunner = GetComponent<EffectRunner>();
        // The runner plays this same timeline object, so edits to it reach the runner.
        effectRunner.timeline = timeline;
        
        if (stats == null)
        {
            stats = new EffectBoxStats();
        }

        stats.Initialize(this);
    }

    public override void eventStart()
    {
        base.eventStart();
        // Links each assigned effect first, then moves the runner to the saved time before
        // applying the saved state.
        registerTimelineEffectEntries(timeline);
        effectRunner.jumpToTime(state.runnerTime);
        effectRunner.setState(state.runnerState);
        // May be null, in which case there is no trigger to register or subscribe to.
        trigger = AbstractEffectTrigger.createFromSettings(settings);
        trigger?.register();
        if (trigger != null)
        {
            trigger.onTrigger += onTrigger;
            trigger.onKill += onTriggerKill;
        }
    }

    /// <summary>
    /// Sets a new trigger to use.
    ///
    /// This will be disposed, so don't re-use the trigger in other places.
    /// </summary>
    /// <param name="triggerType"></param>
    public void setTrigger(AbstractEffectTrigger trigger, EffectBoxSettings.TriggerType typeHint = EffectBoxSettings.TriggerType.MANUAL)
    {
        // A non-null trigger's own type overrides the hint, so the hint matters only when
        // clearing.
        if (trigger != null)
        {
            typeHint = trigger.triggerType;
        }
        
        // Same object, including null for both: the trigger is re-registered and its settings
        // rewritten, and the changed event is raised only when both are null.
        if (this.trigger == trigger)
        {
            //trigger updated
            this.trigger?.unregister();
            this.trigger?.register();
            this.trigger?.writeSettings(settings);
            
            if (trigger == null)
                onTriggerChanged?.Invoke(typeHint); //event handled: trigger got removed
            
            return;
        }

        //unregister from current trigger
        if (this.trigger != null)
        {
            // The old handlers are removed before unregistering, so the old trigger no longer
            // calls into this box.
            this.trigger.onTrigger -= onTrigger;
            this.trigger.onKill -= onTriggerKill;
        }
        this.trigger?.unregister();
        
        //register to new trigger
        this.trigger = trigger;
        this.trigger?.register();
        this.trigger?.writeSettings(settings);
        
        if (this.trigger != null)
        {
            this.trigger.onTrigger += onTrigger;
            this.trigger.onKill += onTriggerKill;   
        }
        else
        {
            // Without a trigger, settings go back to MANUAL with the interval and target lists
            // cleared.
            settings.clearTriggerSettings();
        }

        // Example: setTrigger(null, TIME_INTERVAL) on a box that has a trigger unhooks it, clears
        // the settings and raises onTriggerChanged with TIME_INTERVAL.
        onTriggerChanged?.Invoke(typeHint); //event handled: trigger got changed
    }

    public AbstractEffectTrigger getTrigger()
    {
        return trigger;
    }

    private void onTrigger()
    {
        //event: scenario trigger
        if (settings.triggerType != EffectBoxSettings.TriggerType.MANUAL)
        {
            // Day and night conditions apply only to non-manual trigger types, and a manual
            // setting always plays. Example: ONLY_BY_DAY at night returns without playing.
            if (settings.triggerCondition == EffectBoxSettings.TriggerCondition.ONLY_BY_DAY &&
                gameController.park.weatherController.IsNight)
                return;
            if (settings.triggerCondition == EffectBoxSettings.TriggerCondition.ONLY_AT_NIGHT &&
                !gameController.park.weatherController.IsNight)
                return;
        }
        
        effectRunner.triggerPlay();
    }

    public void setTriggerCondition(EffectBoxSettings.TriggerCondition triggerCondition)
    {
        // Raises the event only on an actual change.
        if (triggerCondition != settings.triggerCondition)
        {
            settings.triggerCondition = triggerCondition;
            onTriggerConditionChanged?.Invoke(triggerCondition);
        }
    }
    
    public void eventFixedUpdate()
    {
        // Only triggers that need fixed-step time get the fixed delta.
        if (trigger is AbstractEffectTrigger.ITriggerFixedUpdate fixedUpdate)
        {
            fixedUpdate.triggerFixedUpdate(Time.fixedDeltaTime);
        }
    }

    private void onTriggerKill()
    {
        // Runs when the trigger ends itself: settings fall back to MANUAL with targets cleared and
        // the reference is dropped.
        settings.triggerType = EffectBoxSettings.TriggerType.MANUAL;
        settings.clearTriggerSettings();
        
        trigger = null;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        // Copies the runner's live state and time into state before the base call writes the
        // serialized members.
        state.runnerState = effectRunner.state;
        state.runnerTime = effectRunner.time;
        
        base.serialize(context, values);
    }

    protected override void onKill()
    {
        base.onKill();
        
        // Unhooks the timeline events so that later assignments don't link effects to a killed
        // box.
        timeline.onBeforeEntryAssigned -= onBeforeEntryAssigned;
        timeline.onEntryAssigned -= onEntryAssigned;
        
        //unregister from current trigger
        if (trigger != null)
        {
            // ReSharper disable once DelegateSubtraction
            trigger.onTrigger -= onTrigger;
            //do not stop event onTriggerKill, we unregister from trigger when being killed => would call onTriggerKill another time
        }
        trigger?.unregister();
       
        if (effectBoxHandles != null)
        {
            // Every box that linked to this one clears the timeline entries that point here.
            foreach (EffectBoxHandle effectBoxHandle in effectBoxHandles)
            {
                effectBoxHandle.effectBox.onLinkedObjectDestroyed(this);
            }
        }
    }

    public override void onBuild(AbstractCommand builtByCommand)
    {
        base.onBuild(builtByCommand);

        // Only a fresh build opens the editor, and only for the player who issued the command or
        // when no command was involved; a box loaded from a save never opens it.
        if (!isDeserialized)
        {
            if(builtByCommand == null || builtByCommand.isOwnCommand)
                onOpenInfoWindow();
        }
    }

    private void onBeforeEntryAssigned(EffectEntry effectEntry, SerializedMonoBehaviour behaviour, IEffect effect)
    {
        // Before an entry gets a new effect, its old effect drops the handle this box got from it.
        if (effectEntry.isAssigned)
        {
            if (effectHandles.TryGetValue(effectEntry, out EffectBoxHandle handle))
            {
                IEffect oldEffect = effectEntry.getEffect();
                oldEffect?.unlinkEffectBox(handle);
            }
        }
    }
    
    private void onEntryAssigned(EffectEntry effectEntry, SerializedMonoBehaviour behaviour, IEffect effect)
    {
        registerEffectEntry(effectEntry, effect);
    }

    private void registerTimelineEffectEntries(EffectTimeline effectTimeline)
    {
        foreach (EffectEntry effectEntry in effectTimeline.entries)
        {
            IEffect effect = effectEntry.getEffect();

            if (effect == null) continue;
            
            registerEffectEntry(effectEntry, effect);
        }
    }

    private void registerEffectEntry(EffectEntry effectEntry, IEffect effect)
    {
        // A null effect stores a null handle, and any earlier handle for the entry is overwritten.
        EffectBoxHandle effectBoxHandle = effect?.linkEffectBox(this);
        
        effectHandles[effectEntry] = effectBoxHandle;
    }

    public override bool onOpenInfoWindow()
    {
        // Opens the effects editor on this box and reports the window as handled.
        EffectEditorWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.effectsEditorWindowGO, this);
        window.setObject(this);
        return true;
    }

    /// <inheritdoc />
    public void onLinkedObjectDestroyed(IEffect effect)
    {
        if (timeline != null)
        {
            foreach (EffectEntry effectEntry in timeline.entries)
            {
                // Compares by reference and clears every matching entry, since one effect can sit
                // on several entries.
                if (effectEntry.getEffect() == effect)
                {
                    effectEntry.clearEffect();
                }
            }
        }
    }
    
    public void setCustomizedName(string attractionName)
    {
        this.customizedName = attractionName;
        // Clears the cached colorized name so the next call rebuilds it.
        this.__customizedColorizedName = null;
        this.OnCustomizedNameChanged?.Invoke();
    }
    
    public string getCustomizedName()
    {
        return this.customizedName ?? getName();
    }

    public string getCustomizedColorizedName()
    {
        if (this.__customizedColorizedName == null)
        {
            // Wraps the name in color and link tags, with the instance ID as the link ID.
            this.__customizedColorizedName =
                "<color=#3e9cf9><link=\"" + this.instanceID + "\">" + this.getCustomizedName() +
                "</link></color>";
        }

        return this.__customizedColorizedName;
    }

    #region ISeekableEffect

    public SerializedMonoBehaviour getEffectBehaviour()
    {
        return this;
    }

    public EffectRunner.ExecutionHandle seekToAndExecute(EffectEntry effectEntry, float seekTime)
    {
        // When another box plays this one as an effect, this box's runner starts at the seek time,
        // and the returned handle's coroutine lasts only for the rest of the entry's duration.
        effectRunner.jumpToTime(seekTime);
        effectRunner.triggerPlay();
        
        return new EffectRunner.ExecutionHandle(this, playEffect(effectEntry, seekTime), true);
    }

    public bool canSeekTo(EffectEntry effectEntry, float time)
    {
        // Any time is accepted; seeking past the end still starts the runner there.
        return true;
    }

    public EffectRunner.ExecutionHandle execute(EffectEntry effectEntry)
    {
        return seekToAndExecute(effectEntry, 0);
    }

    private IEnumerator playEffect(EffectEntry effectEntry, float seekTime)
    {
        // Example: a duration of 2 seeked at 0.5 waits 1.5 seconds; a seek at or past 2 ends at
        // once.
        float timeLeft = effectEntry.duration - seekTime;
        if (timeLeft > 0)
        {
            yield return new WaitForSeconds(timeLeft);
        }
    }

    #endregion

    #region IEffect

    public EffectBoxHandle linkEffectBox(EffectBox effectBox)
    {
        if (effectBoxHandles == null)
        {
            effectBoxHandles = new List<EffectBoxHandle>();
        }

        // Each call adds a new handle, so a box that links twice holds two separate handles.
        EffectBoxHandle effectBoxHandle = new EffectBoxHandle(effectBox);
        effectBoxHandles.Add(effectBoxHandle);

        return effectBoxHandle;
    }

    public void unlinkEffectBox(EffectBoxHandle effectBoxHandle)
    {
        if (effectBoxHandles == null) return;
        
        effectBoxHandles.Remove(effectBoxHandle);
        // The list goes back to null when empty, which matches the null checks here and in onKill.
        if (effectBoxHandles.Count == 0)
        {
            effectBoxHandles = null;
        }
    }

    #endregion

    public AbstractEditorPanel createEditorPanel(EffectEntry effectEntry, RectTransform parentRectTransform)
    {
        // Spawns the panel that edits this box's entry under the given parent.
        EffectBoxEffectEditorPanel effectPanel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.effectBoxEffectEditorPanel, parentRectTransform);
        effectPanel.setEffectEntry(effectEntry);
        return effectPanel;
    }

    public void initializeOnFirstAssignment(EffectEntry effectEntry)
    {
        // New entries for this box last 2 seconds by default.
        effectEntry.setDuration(2);
    }

    public string getName(EffectEntry effectEntry)
    {
        return getCustomizedName();
    }

    public Sprite getSprite(EffectEntry effectEntry)
    {
        return ScriptableSingleton<UIAssetManager>.Instance.effectIconGeneric;
    }
}

/// <summary>
/// Token for one link from an effect box; unlinkEffectBox removes it, and onKill notifies the box
/// it holds.
/// </summary>
public class EffectBoxHandle
{
    public EffectBox effectBox { get; private set; }

    public EffectBoxHandle(EffectBox effectBox)
    {
        this.effectBox = effectBox;
    }
}

/// <summary>
/// Trigger configuration kept with the box; fields at their default values are left out of
/// serialized data.
/// </summary>
[System.Serializable]
[CommandData]
public class EffectBoxSettings : SerializedRawObject, IBeforeDeserialize
{
    public delegate void OnTrackSegmentsChangedHandler();
    public delegate void OnPathsChangedHandler();
    public delegate void OnAttractionsChangedHandler();
    public delegate void OnIntervalMinutesChangedHandler();

    [Serialized]
    [DontSerializeIfValue(TriggerType.MANUAL)]
    public TriggerType triggerType;
    [Serialized]
    [DontSerializeIfValue(TriggerCondition.NONE)]
    public TriggerCondition triggerCondition;
    
    [Serialized]
    [DontSerializeIfValue(0f)]
    public float intervalMinutes;

    /// <summary>
    /// clearTriggerSettings sets these target lists to null rather than emptying them.
    /// </summary>
    [SerializedReference]
    public List<TrackSegment4> trackSegments = new List<TrackSegment4>();

    [SerializedReference]
    public List<Path> paths = new List<Path>();

    [SerializedReference]
    public List<Attraction> attractions = new List<Attraction>();

    [System.Serializable]
    public enum TriggerType
    {
        MANUAL,
        TIME_INTERVAL,
        TRACK_SEGMENT,
        PATH_SEGMENT,
        NIGHT_CHANGE,
        ATTRACTION
    }
    
    [System.Serializable]
    public enum TriggerCondition
    {
        NONE,
        ONLY_BY_DAY,
        ONLY_AT_NIGHT
    }
    
    public event OnAttractionsChangedHandler onAttractionsChanged;
    public event OnIntervalMinutesChangedHandler onIntervalMinutesChanged;
    public event OnTrackSegmentsChangedHandler onTrackSegmentsChanged;
    public event OnPathsChangedHandler onPathsChanged;

    public void beforeDeserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // Older data held one target under a singular key; these calls turn it into the list form
        // before it is read.
        migrateSingleToListSettings(values, "trackSegment", "trackSegments");
        migrateSingleToListSettings(values, "path", "paths");
        migrateSingleToListSettings(values, "attraction", "attractions");
    }

    private void migrateSingleToListSettings(Dictionary<string, object> values, String fromSingle, String toList)
    {
        // Example: {path: p2, paths: [p1]} becomes {paths: [p1, p2]}, and {path: p} alone becomes
        // {paths: [p]}. Nothing changes when the single key is missing.
        if (values.TryGetValue(fromSingle, out object trackSegment))
        {
            List<object> trackSegments;
            if (values.TryGetValue(toList, out object _trackSegments))
            {
                trackSegments = (List<object>) _trackSegments;
            }
            else
            {
                trackSegments = new List<object>();
            }
            
            trackSegments.Add(trackSegment);

            values.Remove(fromSingle);
            values[toList] = trackSegments;
        }
    }

    public void clearTriggerSettings()
    {
        triggerType = TriggerType.MANUAL;
        intervalMinutes = 0;
        trackSegments = null;
        paths = null;
        attractions = null;
    }

    /// <summary>
    /// Setting the fields raises no event, so owners call these after changing the matching fields.
    /// </summary>
    public void triggerOnAttractionsChanged()
    {
        onAttractionsChanged?.Invoke();
    }
    
    public void triggerOnIntervalMinutesChanged()
    {
        onIntervalMinutesChanged?.Invoke();
    }

    public void triggerOnPathsChanged()
    {
        onPathsChanged?.Invoke();
    }
    
    public void triggerOnTrackSegmentsChanged()
    {
        onTrackSegmentsChanged?.Invoke();
    }
}

/// <summary>
/// Runner snapshot saved inside EffectBox; a stopped state and a time of zero are left out.
/// </summary>
[Serializable]
public class EffectBoxState : SerializedRawObject
{
    [Serialized]
    [DontSerializeIfValue(EffectRunner.State.STOPPED)]
    public EffectRunner.State runnerState;
    [Serialized]
    [DontSerializeIfValue(0)]
    public float runnerTime;
}
