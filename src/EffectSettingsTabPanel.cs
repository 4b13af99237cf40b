/*
 * Edits the trigger settings of one EffectBox from a Unity UI panel. Changes made in the panel's
 * dropdowns, time input and entry lists become commands passed to CommandController.Instance and
 * do not change the settings directly. The panel listens to change events from the box and its
 * settings, and uses them to update the dropdowns, to show the section for the current trigger
 * type and to rebuild the lists of track segments, paths and attractions. It holds event
 * subscriptions only while it is enabled and has a box. Rebuilding the connections visualization
 * is deferred to Update through a dirty flag, so several changes in one frame cause one rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EffectSettingsTabPanel : MonoBehaviour
{
    /// <summary>
    /// Maps each TriggerType value, cast to int, to its localized label. The order of its keys
    /// gives the order of the dropdown options.
    /// </summary>
    private Dictionary<int, string> typeOptions = new Dictionary<int, string>();
    /// <summary>
    /// Maps a dropdown position to a TriggerType int. For example, if the Keys enumeration yields
    /// MANUAL first, position 0 maps to (int)MANUAL.
    /// </summary>
    private Dictionary<int, int> typeOptionIndexToEnumIndex = new Dictionary<int, int>();
    /// <summary>
    /// Inverse of typeOptionIndexToEnumIndex. It turns a stored TriggerType into the dropdown
    /// position to display.
    /// </summary>
    private Dictionary<int, int> enumIndexToTypeOptionIndex = new Dictionary<int, int>();

    /// <summary>
    /// These three maps have the same roles as the type maps above, but for TriggerCondition and
    /// triggerConditionDropdown.
    /// </summary>
    private Dictionary<int, string> triggerConditionOptions = new Dictionary<int, string>();
    private Dictionary<int, int> triggerConditionOptionIndexToEnumIndex = new Dictionary<int, int>();
    private Dictionary<int, int> enumIndexToTriggerConditionOptionIndex = new Dictionary<int, int>();
    
    [Header("Type fields")]
    [SerializeField] private TMP_Dropdown typeDropdown = null;
    [SerializeField] private TMP_Dropdown triggerConditionDropdown = null;
    [SerializeField] private RectTransform[] timeIntervalTransforms = null;
    [SerializeField] private UIUnitInputFieldMinutesSeconds timeIntervalInput = null;
    [SerializeField] private RectTransform[] segmentTransforms = null;
    [SerializeField] private RectTransform selectedSegmentsTransform = null;
    [SerializeField] private TrackSegmentEntry trackSegmentEntryGO = null;
    [SerializeField] private RectTransform[] pathTransforms = null;
    [SerializeField] private RectTransform selectedPathsTransform = null;
    [SerializeField] private PathEntry pathEntryGO = null;
    [SerializeField] private RectTransform[] attractionTransforms = null;
    [SerializeField] private RectTransform selectedAttractionsTransform = null;
    [SerializeField] private AttractionEntry attractionEntryGO = null;

    private EffectBox effectBox = null;

    /// <summary>
    /// Set by every handler that changes what the visualization shows. Update clears the flag and
    /// rebuilds once, so a burst of setting events in one frame costs a single rebuild.
    /// </summary>
    private bool triggerVisualizationDirty = false;
    /// <summary>
    /// Created the first time it is needed and released again in OnDisable, so it exists only while
    /// the panel is enabled.
    /// </summary>
    private ConnectionsVisualization connectionsVisualization = null;

    
    public void Awake()
    {
        initTypeOptions();
        initTriggerConditionOptions();
    }

    private void OnEnable()
    {
        registerEffectBoxEvents();

        if (effectBox != null)
        {
            // initial is true, so the panel updates its sections and lists for the current
            // settings but issues no command.
            onTypeSelected(effectBox.settings.triggerType, true);
            onTriggerConditionSelected(effectBox.settings.triggerCondition, true);
        }
    }

    private void OnDisable()
    {
        unregisterEffectBoxEvents();

        // Clears the visualization before the reference is dropped. The next rebuild after
        // enabling then instantiates a new one.
        connectionsVisualization?.clear();
        connectionsVisualization = null;

        // Unsubscribes from and destroys every list entry. OnEnable rebuilds only the list for the
        // current trigger type, through onTypeSelected.
        clearAssignedObjects();
    }

    void OnDestroy()
    {
        unregisterEffectBoxEvents();
        effectBox = null;
    }


    /// <summary>
    /// True while updateIntervalInfo writes the stored value into the input. During that time
    /// onChangeTimeInterval sends no command, so a value copied from the settings is not sent back
    /// as a new change.
    /// </summary>
    private bool updatingTimeInterval;

    
    private void unregisterEffectBoxEvents()
    {
        if (effectBox != null)
        {
            // Removes exactly the handlers that registerEffectBoxEvents adds. It is called before
            // each re-registration so that no handler is attached twice.
            effectBox.onTriggerChanged -= onTriggerChanged;
            effectBox.onTriggerConditionChanged -= onTriggerConditionChanged;
            effectBox.settings.onAttractionsChanged -= onSettingsAttractionsChanged;
            effectBox.settings.onIntervalMinutesChanged -= onSettingsIntervalMinutesChanged;
            effectBox.settings.onPathsChanged -= onSettingsPathsChanged;
            effectBox.settings.onTrackSegmentsChanged -= onSettingsTrackSegmentsChanged;
        }
    }

    private void registerEffectBoxEvents()
    {
        if (effectBox != null)
        {
            effectBox.onTriggerChanged += onTriggerChanged;
            effectBox.onTriggerConditionChanged += onTriggerConditionChanged;
            effectBox.settings.onAttractionsChanged += onSettingsAttractionsChanged;
            effectBox.settings.onIntervalMinutesChanged += onSettingsIntervalMinutesChanged;
            effectBox.settings.onPathsChanged += onSettingsPathsChanged;
            effectBox.settings.onTrackSegmentsChanged += onSettingsTrackSegmentsChanged;
        }
    }


    private void Update()
    {
        if (triggerVisualizationDirty && effectBox != null)
        {
            // The flag is cleared before the rebuild, so a change raised during the rebuild marks
            // it dirty again for the next frame.
            triggerVisualizationDirty = false;
            updateTriggerVisualization();
        }
    }

    private void updateTriggerVisualization()
    {
        if (connectionsVisualization == null)
        {
            connectionsVisualization =
                Instantiate(ScriptableSingleton<UIAssetManager>.Instance.connectionsVisualizationGO);
        }
        else
        {
            connectionsVisualization.clear();
        }

        // If the box has no trigger, the visualization is left empty after the clear above.
        effectBox.trigger?.addVisualization(effectBox, connectionsVisualization);
    }

    private void initTypeOptions()
    {
        // Awake, setEffectBox and the handlers may all call this, in any order. The guard keeps
        // repeated calls from adding the options to the dropdown twice, and it keeps
        // Dictionary.Add from throwing on a duplicate key.
        if (typeOptions.Count > 0)
        {
            return;
        }
        
        typeOptions.Add((int) EffectBoxSettings.TriggerType.MANUAL, I18N.GetString("Manual"));
        typeOptions.Add((int) EffectBoxSettings.TriggerType.TIME_INTERVAL, I18N.GetString("Time interval"));
        typeOptions.Add((int) EffectBoxSettings.TriggerType.NIGHT_CHANGE, I18N.GetString("Night change"));
        typeOptions.Add((int) EffectBoxSettings.TriggerType.ATTRACTION, I18N.GetString("Attraction"));
        typeOptions.Add((int) EffectBoxSettings.TriggerType.TRACK_SEGMENT, I18N.GetString("Track Segment"));
        typeOptions.Add((int) EffectBoxSettings.TriggerType.PATH_SEGMENT, I18N.GetString("Path"));

        int counter = 0;
        foreach (int enumValue in typeOptions.Keys)
        {
            // Each key gets the next dropdown position in the order that Keys yields the keys. The
            // loop below adds options in that same order, so position N in the map and option N in
            // the dropdown refer to the same enum value.
            this.typeOptionIndexToEnumIndex[counter++] = enumValue;
        }

        // The reversal works because each enum value appears only once as a value.
        this.enumIndexToTypeOptionIndex = this.typeOptionIndexToEnumIndex.ToDictionary(i => i.Value, i => i.Key);

        foreach (int enumValue in typeOptions.Keys)
        {
            typeDropdown.options.Add(new TMP_Dropdown.OptionData(typeOptions[enumValue]));
        }

        typeDropdown.RefreshShownValue();
    }

    private void initTriggerConditionOptions()
    {
        if (triggerConditionOptions.Count > 0)
        {
            return;
        }
        
        // Enum NONE is shown to the player as "Always".
        triggerConditionOptions.Add((int) EffectBoxSettings.TriggerCondition.NONE, I18N.GetString("Always"));
        triggerConditionOptions.Add((int) EffectBoxSettings.TriggerCondition.ONLY_BY_DAY, I18N.GetString("Only by day"));
        triggerConditionOptions.Add((int) EffectBoxSettings.TriggerCondition.ONLY_AT_NIGHT, I18N.GetString("Only at night"));

        int counter = 0;
        foreach (int enumValue in triggerConditionOptions.Keys)
        {
            this.triggerConditionOptionIndexToEnumIndex[counter++] = enumValue;
        }

        // Inverse map, used to show a stored condition in the dropdown.
        this.enumIndexToTriggerConditionOptionIndex = this.triggerConditionOptionIndexToEnumIndex.ToDictionary(i => i.Value, i => i.Key);
        
        foreach (int enumValue in triggerConditionOptions.Keys)
        {
            triggerConditionDropdown.options.Add(new TMP_Dropdown.OptionData(triggerConditionOptions[enumValue]));
        }
        
        triggerConditionDropdown.RefreshShownValue();
    }

    
    public void setEffectBox(EffectBox effectBox)
    {
        // Builds the maps in case this is called before Awake has run. Without them the lookups
        // below would throw.
        initTypeOptions();
        initTriggerConditionOptions();
        
        unregisterEffectBoxEvents();
        this.effectBox = effectBox;

        // When the panel is inactive, subscribing is left to OnEnable. Subscribing in both places
        // would attach the handlers twice.
        if (this.gameObject.activeInHierarchy)
        {
            registerEffectBoxEvents();
        }

        // SetValueWithoutNotify keeps the dropdown from raising its change callback, so showing a
        // box's settings does not issue a change command. The lookup throws KeyNotFoundException
        // if the stored type has no dropdown option.
        this.typeDropdown.SetValueWithoutNotify(enumIndexToTypeOptionIndex[(int)effectBox.settings.triggerType]);
        this.typeDropdown.RefreshShownValue();
        
        this.triggerConditionDropdown.SetValueWithoutNotify(enumIndexToTriggerConditionOptionIndex[(int)effectBox.settings.triggerCondition]);
        this.triggerConditionDropdown.RefreshShownValue();

        this.triggerVisualizationDirty = true;
    }

    private void updateSettingsVisibility(EffectBoxSettings.TriggerType type)
    {
        // Exactly one group of sections matches each of TIME_INTERVAL, TRACK_SEGMENT, PATH_SEGMENT
        // and ATTRACTION. MANUAL and NIGHT_CHANGE hide all four groups.
        Array.ForEach(timeIntervalTransforms, transform => transform.gameObject.SetActive(type == EffectBoxSettings.TriggerType.TIME_INTERVAL));
        Array.ForEach(segmentTransforms, transform => transform.gameObject.SetActive(type == EffectBoxSettings.TriggerType.TRACK_SEGMENT));
        Array.ForEach(pathTransforms, transform => transform.gameObject.SetActive(type == EffectBoxSettings.TriggerType.PATH_SEGMENT));
        Array.ForEach(attractionTransforms, transform => transform.gameObject.SetActive(type == EffectBoxSettings.TriggerType.ATTRACTION));
    }

    /// <summary>
    /// Only the list or input for the chosen type is refreshed. Entries for other types stay as
    /// they are until their type is selected or their settings event fires.
    /// </summary>
    private void updateSettingsDisplay(EffectBoxSettings.TriggerType triggerType)
    {
        if (triggerType == EffectBoxSettings.TriggerType.TRACK_SEGMENT)
        {
            updateSelectedTrackSegments();
        }
        else if (triggerType == EffectBoxSettings.TriggerType.PATH_SEGMENT)
        {
            updateSelectedPaths();
        }
        else if (triggerType == EffectBoxSettings.TriggerType.ATTRACTION)
        {
            updateSelectedAttractions();
        }
        else if (triggerType == EffectBoxSettings.TriggerType.TIME_INTERVAL)
        {
            updateIntervalInfo();
        }
    }

    /// <summary>
    /// Receives a dropdown position, not an enum value, and converts it through
    /// typeOptionIndexToEnumIndex.
    /// </summary>
    public void onTypeChanged(int typeIndex)
    {
        initTypeOptions();

        onTypeSelected((EffectBoxSettings.TriggerType) this.typeOptionIndexToEnumIndex[typeIndex]);
    }
    
    private void onTypeSelected(EffectBoxSettings.TriggerType type, bool initial = false)
    {
        initTypeOptions();

        updateSettingsVisibility(type);
        updateSettingsDisplay(type);

        if (!initial)
        {
            // The settings are not changed here. The command applies the change, and the box's
            // onTriggerChanged event then updates this panel.
            CommandController.Instance.addCommand(new EffectBoxChangeTriggerCommand(effectBox, type));
        }
    }

    /// <summary>
    /// Handles the box's event, which is raised after a change has been applied. This handler sends
    /// no command, so a change does not loop back into another command.
    /// </summary>
    private void onTriggerChanged(EffectBoxSettings.TriggerType triggerType)
    {
        this.typeDropdown.SetValueWithoutNotify(this.enumIndexToTypeOptionIndex[(int) triggerType]);
        this.typeDropdown.RefreshShownValue();

        this.triggerVisualizationDirty = true;
        updateSettingsVisibility(triggerType);
        updateSettingsDisplay(triggerType);
    }

    /// <summary>
    /// This public overload takes a dropdown position. The private overload with a TriggerCondition
    /// parameter handles the box's event.
    /// </summary>
    public void onTriggerConditionChanged(int triggerConditionIndex)
    {
        initTriggerConditionOptions();

        onTriggerConditionSelected((EffectBoxSettings.TriggerCondition) this.triggerConditionOptionIndexToEnumIndex[triggerConditionIndex]);
    }

    /// <summary>
    /// No panel section depends on the condition, so only the command is issued.
    /// </summary>
    private void onTriggerConditionSelected(EffectBoxSettings.TriggerCondition triggerCondition, bool initial = false)
    {
        initTriggerConditionOptions();
        
        if (!initial)
        {
            CommandController.Instance.addCommand(new EffectBoxChangeTriggerConditionCommand(effectBox, triggerCondition));
        }
    }

    private void onTriggerConditionChanged(EffectBoxSettings.TriggerCondition triggerCondition)
    {
        // Shows the condition without raising the dropdown's callback, so no new command is
        // issued.
        this.triggerConditionDropdown.SetValueWithoutNotify(this.enumIndexToTriggerConditionOptionIndex[(int) triggerCondition]);
        this.triggerConditionDropdown.RefreshShownValue();
    }


    public void onAssignTrackSegment(TrackSegment4 trackSegment)
    {
        CommandController.Instance.addCommand(new EffectBoxAddTrackSegmentTriggerCommand(effectBox, trackSegment));
    }
    
    private void onRemoveTrackSegment(TrackSegment4 trackSegment)
    {
        CommandController.Instance.addCommand(new EffectBoxRemoveTrackSegmentTriggerCommand(effectBox, trackSegment));
    }

    private void onSettingsTrackSegmentsChanged()
    {
        this.triggerVisualizationDirty = true;
        updateSelectedTrackSegments();
    }

    /// <summary>
    /// Rebuilds the list from scratch: all old entries are removed, and one entry is created for
    /// each segment stored in the settings.
    /// </summary>
    private void updateSelectedTrackSegments()
    {
        clearTrackSegmentObjects();

        if (effectBox.settings.trackSegments != null)
        {
            foreach (TrackSegment4 trackSegment in effectBox.settings.trackSegments)
            {
                TrackSegmentEntry entry = Instantiate(trackSegmentEntryGO, selectedSegmentsTransform);
                entry.Initialize(trackSegment);
                // The entry's remove request becomes a remove command. clearTrackSegmentObjects
                // detaches this handler again.
                entry.onRemoveTrackSegment += onRemoveTrackSegment;
            }
        }
    }

    private void clearTrackSegmentObjects()
    {
        foreach (var nodeListUiEntry in selectedSegmentsTransform.GetComponentsInChildren<TrackSegmentEntry>())
        {
            nodeListUiEntry.onRemoveTrackSegment -= onRemoveTrackSegment;
            // Unity's Destroy takes effect at the end of the frame, so old and new entries briefly
            // exist together under the same parent.
            Destroy(nodeListUiEntry.gameObject);
        }
    }
    
    public void onChangeTimeInterval(float intervalMinutes)
    {
        if (updatingTimeInterval)
        {
            return;
        }

        // The interval is in minutes, as the parameter and settings field name it.
        CommandController.Instance.addCommand(new EffectBoxChangeTimeTriggerIntervalCommand(effectBox, intervalMinutes));
    }

    private void onSettingsIntervalMinutesChanged()
    {
        this.updateIntervalInfo();
        this.triggerVisualizationDirty = true;
    }

    private void updateIntervalInfo()
    {
        this.updatingTimeInterval = true;
        // setValue runs with the guard set, so the input reflects the stored minutes without
        // sending a command.
        this.timeIntervalInput.setValue(effectBox.settings.intervalMinutes);
        this.updatingTimeInterval = false;
    }
    
    public void onAddPath(Path path)
    {
        CommandController.Instance.addCommand(new EffectBoxAddPathTriggerCommand(effectBox, path));
    }
    
    private void onRemovePath(Path path)
    {
        CommandController.Instance.addCommand(new EffectBoxRemovePathTriggerCommand(effectBox, path));
    }

    private void onSettingsPathsChanged()
    {
        this.triggerVisualizationDirty = true;
        updateSelectedPaths();
    }

    private void updateSelectedPaths()
    {
        clearPathEventObjects();

        if (effectBox.settings.paths != null)
        {
            foreach (Path path in effectBox.settings.paths)
            {
                PathEntry entry = Instantiate(pathEntryGO, selectedPathsTransform);
                entry.Initialize(path);
                entry.onRemovePath += onRemovePath;
                // A path that is killed while it is listed removes itself from the settings
                // through onPathKilled.
                entry.path.OnKilled += onPathKilled;
            }
        }
    }

    private void clearPathEventObjects()
    {
        foreach (var nodeListUiEntry in selectedPathsTransform.GetComponentsInChildren<PathEntry>(true))
        {
            nodeListUiEntry.onRemovePath -= onRemovePath;
            // Both handlers are detached before the entry is destroyed, so the path no longer
            // refers to this panel's handlers.
            nodeListUiEntry.path.OnKilled -= onPathKilled;
            Destroy(nodeListUiEntry.gameObject);
        }
    }

    private void onPathKilled(SerializedMonoBehaviour path)
    {
        // If the killed object is not a Path, the as cast gives null, and the command receives
        // null.
        onRemovePath(path as Path);
    }
    
    public void onAddAttraction(Attraction attraction)
    {
        CommandController.Instance.addCommand(new EffectBoxAddAttractionTriggerCommand(effectBox, attraction));
    }
    
    private void onRemoveAttraction(Attraction attraction)
    {
        CommandController.Instance.addCommand(new EffectBoxRemoveAttractionTriggerCommand(effectBox, attraction));
    }

    private void onSettingsAttractionsChanged()
    {
        this.triggerVisualizationDirty = true;
        updateSelectedAttractions();
    }

    private void updateSelectedAttractions()
    {
        clearAttractionEventObjects();

        if (effectBox.settings.attractions != null)
        {
            foreach (Attraction attraction in effectBox.settings.attractions)
            {
                AttractionEntry entry = Instantiate(attractionEntryGO, selectedAttractionsTransform);
                entry.Initialize(attraction);
                entry.onRemoveAttraction += onRemoveAttraction;
                // A killed attraction removes itself through onKillAttraction, in the same way as
                // killed paths.
                entry.attraction.OnKilled += onKillAttraction;
            }
        }
    }

    private void clearAttractionEventObjects()
    {
        foreach (var nodeListUiEntry in selectedAttractionsTransform.GetComponentsInChildren<AttractionEntry>(true))
        {
            nodeListUiEntry.onRemoveAttraction -= onRemoveAttraction;
            nodeListUiEntry.attraction.OnKilled -= onKillAttraction;
            Destroy(nodeListUiEntry.gameObject);
        }
    }

    /// <summary>
    /// Despite its parameter name, this handler receives the killed attraction and issues a remove
    /// command for it.
    /// </summary>
    private void onKillAttraction(SerializedMonoBehaviour trackSegment)
    {
        onRemoveAttraction(trackSegment as Attraction);
    }

    /// <summary>
    /// Clears all three lists whatever the current trigger type is, so no entry from an earlier box
    /// or type keeps its handlers.
    /// </summary>
    private void clearAssignedObjects()
    {
        clearTrackSegmentObjects();
        clearPathEventObjects();
        clearAttractionEventObjects();
    }
}
