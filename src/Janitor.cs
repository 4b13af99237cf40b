/*
 * Employee that sweeps paths, empties trash bins and cleans shops, with each task switched by its
 * own flag whose setter raises a change event only when the value changes. The broom is spawned
 * into or removed from the hand through queued main-thread actions. broomEnabled records this so
 * that a multiplayer load can restore the broom in Initialize. The completed-task counters feed
 * the experience level, which in turn scales cleaning speed.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Parkitect.UI;
using UnityEngine;

public class Janitor : Employee
{
    /// <summary>
    /// Animator hashes are computed once, for the sweep state and the sweeping flag.
    /// </summary>
    [NonSerialized]
    public static readonly int animationSweepPath = Animator.StringToHash("Base Layer.SweepPath");

    [NonSerialized]
    public static readonly int animationParamIsSweepingPath = Animator.StringToHash("IsSweepingPath");

    public event OnTaskSweepPathsChangedHandler OnTaskSweepPathsChanged;

    public event OnTaskCleanShopsChangedHandler OnTaskCleanShopsChanged;

    public event OnTaskEmptyTrashBinsChangedHandler OnTaskEmptyTrashBinsChanged;

    [Serialized]
    public bool taskSweepPaths { get; private set; } = true;


    [Serialized]
    public bool taskCleanShops { get; private set; } = true;


    [Serialized]
    public bool taskEmptyTrashBins { get; private set; } = true;


    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool broomEnabled;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int footpathsSwept { get; private set; }

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int toiletsScrubbed { get; private set; }

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int trashBinsEmptied { get; private set; }

    public delegate void OnTaskSweepPathsChangedHandler();

    public delegate void OnTaskCleanShopsChangedHandler();

    public delegate void OnTaskEmptyTrashBinsChangedHandler();

    public event Person.AnimationEventHandler OnBroomDownAnimationEvent;

    protected override void setupRequiredBehaviours()
    {
        getBehaviour<EmptyTrashBinBehaviour>();
        getBehaviour<SweepPathBehaviour>();
        getBehaviour<CleanShopBehaviour>();
    }

    public override void Initialize()
    {
        base.Initialize();
        // broomEnabled is read back only when this object was deserialized from multiplayer data,
        // and in that case the broom is spawned again.
        if (isDeserialized && deserializedFromContext.isContext(SerializationContext.Context.Multiplayer) && broomEnabled)
        {
            enableBroom();
        }
    }

    public override void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized = false)
    {
        // A held tool is removed on any behaviour switch except to roaming or sweeping, which keep
        // the broom.
        if (rightHand.ItemInHand is ToolItem && !(newBehaviour is RoamingBehaviour) && !(newBehaviour is SweepPathBehaviour))
        {
            disableBroom();
        }
        base.changeBehaviour(newBehaviour, isDeserialized);
    }

    public void enableBroom()
    {
        // This spawns only when the broom's hand lacks a tool; broomEnabled changes immediately,
        // while the spawn itself is only queued.
        if (!(getHandForSide(AssetManager.Instance.broomGO.handSide).ItemInHand is ToolItem))
        {
            ExecuteOnMainThread.add<ActionSpawnItemIntoHand>().set(this, AssetManager.Instance.broomGO);
            broomEnabled = true;
        }
    }

    public void disableBroom()
    {
        if (getHandForSide(AssetManager.Instance.broomGO.handSide).ItemInHand is ToolItem)
        {
            ExecuteOnMainThread.add<ActionRemoveItemFromHand>().set(getHandForSide(AssetManager.Instance.broomGO.handSide));
            broomEnabled = false;
        }
    }

    public void raiseFootpathsSwept()
    {
        footpathsSwept++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raiseToiletsScrubbed()
    {
        toiletsScrubbed++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raiseTrashBinsEmptied()
    {
        trashBinsEmptied++;
        raiseOnCompletedTasksStatChanged();
    }

    public void setSweepPaths(bool value)
    {
        // Setting the current value again fires no event.
        if (value != taskSweepPaths)
        {
            taskSweepPaths = value;
            OnTaskSweepPathsChanged?.Invoke();
        }
    }

    public void setCleanShops(bool value)
    {
        if (value != taskCleanShops)
        {
            taskCleanShops = value;
            OnTaskCleanShopsChanged?.Invoke();
        }
    }

    public void setEmptyTrashBins(bool value)
    {
        if (value != taskEmptyTrashBins)
        {
            taskEmptyTrashBins = value;
            OnTaskEmptyTrashBinsChanged?.Invoke();
        }
    }

    public float getCleaningSpeedMultiplier()
    {
        // The multiplier falls from 1 to 0.35 as normalized experience rises; at 0.5 it is 0.675,
        // which the stats text shows as a 0.325 gain formatted with no decimals.
        return Mathf.Lerp(1f, 0.35f, getNormalizedExperienceLevel());
    }

    public override string getAdditionalStatsText()
    {
        return base.getAdditionalStatsText() + "\n" + I18N.GetString("Cleaning speed: {0}", "+" + TextUtility.formatPercentage(1f - getCleaningSpeedMultiplier(), 0));
    }

    public void OnBroomDownEvent()
    {
        // Forwards the broom-down animation moment to OnBroomDownAnimationEvent subscribers; with
        // no subscribers, nothing happens.
        if (this.OnBroomDownAnimationEvent != null)
        {
            this.OnBroomDownAnimationEvent();
        }
    }

    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        // A janitor assigned to sweep paths may walk into queues; otherwise, entering a queue from
        // outside is avoided.
        if (!taskSweepPaths && toBlock is Queue && !(fromBlock is Queue))
        {
            return true;
        }
        return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
    }

    protected override Dictionary<uint, double> getLastVisitedBlockTimes()
    {
        // Returns the park's dictionary, so every janitor reads and writes one shared record of
        // visited block times.
        return GameController.Instance.park.lastVisitedBlockTimesJanitor;
    }

    public override RectTransform getTasksUIPanel()
    {
        // A new copy of the panel is instantiated on each call.
        return Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.tasksJanitorPanelGO);
    }

    public override string getCompletedTasksString()
    {
        return I18N.GetString("Footpaths swept: {0}", TextUtility.formatNumber(footpathsSwept)) + "\n" + I18N.GetString("Trash bins emptied: {0}", TextUtility.formatNumber(trashBinsEmptied)) + "\n" + I18N.GetString("Toilets scrubbed: {0}", TextUtility.formatNumber(toiletsScrubbed));
    }

    /// <summary>
    /// For example, 200 footpaths, 10 bins, 5 toilets and no training sum to 35; 35^0.7 ≈ 12.05,
    /// and times 0.4 that is about 4.82.
    /// </summary>
    public override float calculateExperienceLevel()
    {
        // A swept footpath counts as 0.1 and a bin or toilet as 1; a training unit counts as 10.
        // The exponent is 0.7.
        return Mathf.Pow((float)footpathsSwept * 0.1f + (float)trashBinsEmptied + (float)toiletsScrubbed + trainingUnitsReceived * 10f, 0.7f) * 0.4f;
    }

    /// <summary>
    /// At experienceLevel 4 with that same work, (5/0.4)^1.4286 ≈ 36.9; less 35 this is 1.9, and
    /// divided by 10 it is about 0.19 units.
    /// </summary>
    public override float calculateTrainingUnitsRequiredForNextLevel()
    {
        // Inverts the level formula with the fixed exponent 1/0.7 (1.4285715), so it matches
        // calculateExperienceLevel.
        return (Mathf.Pow((float)(experienceLevel + 1) / 0.4f, 1.4285715f) - (float)footpathsSwept * 0.1f - (float)trashBinsEmptied - (float)toiletsScrubbed - trainingUnitsReceived * 10f) / 10f;
    }

    public override string getJobName()
    {
        return I18N.GetString("Janitor");
    }
}
