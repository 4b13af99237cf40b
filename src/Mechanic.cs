/*
 * Mechanic employee that repairs and maintains rides and repairs vandalized path attachments.
 * Three task flags choose which jobs it takes; each setter raises its event only on a real change.
 * The counters of finished jobs feed both the experience level formula and the maintenance speed
 * bonus. changeBehaviour shows or hides the wrench for repair and maintenance behaviours, and the
 * wrench state is saved only for multiplayer and restored in Initialize. Animator hashes and
 * animation-event forwarders connect the repair animations to listeners.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Collections.Generic;

public class Mechanic : Employee
{
    public delegate void OnTaskRepairRidesChangedHandler();
    public delegate void OnTaskMaintainRidesChangedHandler();
    public delegate void OnTaskRepairVandalismChangedHandler();

    /// <summary>
    /// Task flags default to enabled; change them through the setters so listeners are notified.
    /// </summary>
    [Serialized] public bool taskRepairRides { get; private set; } = true;

    [Serialized] public bool taskMaintainRides { get; private set; } = true;

    [Serialized] public bool taskRepairVandalism { get; private set; } = true;

    public event OnTaskRepairRidesChangedHandler OnTaskRepairRidesChanged;
    public event OnTaskMaintainRidesChangedHandler OnTaskMaintainRidesChanged;
    public event OnTaskRepairVandalismChangedHandler OnTaskRepairVandalismChanged;

    /// <summary>
    /// The job counters are left out of scenario saves.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int ridesRepaired { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int ridesMaintained { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int pathAttachmentsRepaired { get; private set; }

    /// <summary>
    /// Only saved in multiplayer, and left out when false; Initialize reads it back only for
    /// multiplayer loads.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool wrenchEnabled = false;

    [NonSerialized]
    public static readonly int animationTriggerRepairAttraction = Animator.StringToHash("TriggerRepairAttraction");

    [NonSerialized]
    public static readonly int animationTriggerMaintainAttraction = Animator.StringToHash("TriggerMaintainAttraction");

    [NonSerialized]
    public static readonly int animationIsMaintainingAttraction = Animator.StringToHash("IsMaintainingAttraction");

    /// <summary>
    /// Full-path hashes below name states in the one-off animations layer; the short ones above
    /// name triggers, a bool and a tag.
    /// </summary>
    [NonSerialized]
    public static readonly int animationRepairingAttraction =
        Animator.StringToHash("One-Off Animations Layer.RepairingAttraction");

    [NonSerialized]
    public static readonly int animationMaintainOut = Animator.StringToHash("One-Off Animations Layer.out");

    [NonSerialized] public static readonly int animationMaintainLoop1 = Animator.StringToHash("One-Off Animations Layer.loop1");

    [NonSerialized]
    public static readonly int animationMaintainLoop2 = Animator.StringToHash("One-Off Animations Layer.loop2");

    [NonSerialized]
    public static readonly int animationRepairingPathAttachment =
        Animator.StringToHash("One-Off Animations Layer.RepairingPathAttachment");

    [NonSerialized]
    public static readonly int animationRepairingPathAttachmentOnFixEvent =
        Animator.StringToHash("One-Off Animations Layer.RepairingPathAttachment.OnFixEvent");

    [NonSerialized]
    public static readonly int animationTagMaintainingAttraction = Animator.StringToHash("MaintainingAttraction");

    public event Person.AnimationEventHandler OnAttractionRepairBoxGrabbedAnimationEvent;
    public event Person.AnimationEventHandler OnAttractionRepairBoxCloseAnimationEvent;
    public event Person.AnimationEventHandler OnAttractionRepairBoxOpenAnimationEvent;

    /// <summary>
    /// Static, so every Mechanic's Awake writes the same value, looked up by the layer's name.
    /// </summary>
    [NonSerialized] public static int animationLayerIndexOneOffAnimations;

    protected override void Awake()
    {
        base.Awake();

        animationLayerIndexOneOffAnimations = animator.GetLayerIndex("One-Off Animations Layer");
    }

    public override void Initialize()
    {
        base.Initialize();

        // Restores the wrench on a multiplayer load because the hand item itself is not part of
        // the saved data here.
        if (isDeserialized && deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            if (wrenchEnabled)
            {
                enableWrench();
            }
        }
    }

    /// <summary>
    /// Forwards the animation event to its subscribers; with none, nothing happens.
    /// </summary>
    public void OnAttractionRepairBoxGrabbed()
    {
        if (OnAttractionRepairBoxGrabbedAnimationEvent != null)
        {
            OnAttractionRepairBoxGrabbedAnimationEvent();
        }
    }

    public void OnAttractionRepairBoxClose()
    {
        if (OnAttractionRepairBoxCloseAnimationEvent != null)
        {
            OnAttractionRepairBoxCloseAnimationEvent();
        }
    }

    public void OnAttractionRepairBoxOpen()
    {
        if (OnAttractionRepairBoxOpenAnimationEvent != null)
        {
            OnAttractionRepairBoxOpenAnimationEvent();
        }
    }

    public void OnFixEvent()
    {
        //no need to do anything. actually just used to activate layer weight
    }

    protected override void setupRequiredBehaviours()
    {
        //these never go away, so we can just retrieve them right away to prevent lazy loading during the game.
        getBehaviour<RepairVandalizedPathAttachmentBehaviour>();
    }

    /// <summary>
    /// The three work behaviours show the wrench, roaming keeps the current hand state, and any
    /// other behaviour removes it.
    /// </summary>
    public override void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized = false)
    {
        if (newBehaviour is RepairAttractionBehaviour || newBehaviour is MaintainAttractionBehaviour ||
            newBehaviour is RepairVandalizedPathAttachmentBehaviour)
        {
            enableWrench();
        }
        else if (!(newBehaviour is RoamingBehaviour))
        {
            disableWrench();
        }

        base.changeBehaviour(newBehaviour, isDeserialized);
    }

    public void enableWrench()
    {
        // Only a ToolItem in the wrench's hand counts; any other item, or an empty hand, leads to
        // a spawn.
        if (!(getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide).ItemInHand is ToolItem))
        {
            // The spawn is queued for the main thread, while the flag is set at once for saving.
            ExecuteOnMainThread.add<ActionSpawnItemIntoHand>().set(this, ScriptableSingleton<AssetManager>.Instance.wrenchGO);
            wrenchEnabled = true;
        }
    }

    public void disableWrench()
    {
        // Removes only a ToolItem; other items in that hand are left alone.
        if (getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide).ItemInHand is ToolItem)
        {
            ExecuteOnMainThread.add<ActionRemoveItemFromHand>()
                .set(getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide));
            wrenchEnabled = false;
        }
    }

    /// <summary>
    /// Each counter raise also refreshes the completed-tasks stats through
    /// raiseOnCompletedTasksStatChanged.
    /// </summary>
    public void raiseRidesMaintained()
    {
        ridesMaintained++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raiseRidesRepaired()
    {
        ridesRepaired++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raisePathAttachmentsRepaired()
    {
        pathAttachmentsRepaired++;
        raiseOnCompletedTasksStatChanged();
    }

    public void setMaintainRides(bool value)
    {
        // Setting the same value again raises no event.
        if (value != taskMaintainRides)
        {
            taskMaintainRides = value;
            if (OnTaskMaintainRidesChanged != null)
            {
                OnTaskMaintainRidesChanged();
            }
        }
    }

    public void setRepairRides(bool value)
    {
        if (value != taskRepairRides)
        {
            taskRepairRides = value;
            if (OnTaskRepairRidesChanged != null)
            {
                OnTaskRepairRidesChanged();
            }
        }
    }

    public void setRepairVandalism(bool value)
    {
        if (value != taskRepairVandalism)
        {
            taskRepairVandalism = value;
            if (OnTaskRepairVandalismChanged != null)
            {
                OnTaskRepairVandalismChanged();
            }
        }
    }

    public float getMaintenanceSpeedMultiplier()
    {
        // Time multiplier from 1 at normalized level 0 down to 0.5 at level 1, e.g. level 0.5
        // gives 0.75, which the stats text shows as "+25%".
        return Mathf.Lerp(1, 0.5f, getNormalizedExperienceLevel());
    }

    public override string getAdditionalStatsText()
    {
        return base.getAdditionalStatsText() + "\u000a" + I18N.GetString("Maintenance speed: {0}", "+" + TextUtility.formatPercentage(1f - getMaintenanceSpeedMultiplier(), 0));
    }

    //mechanic should avoid stepping onto queues unless they have task of vandalism repair set
    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        // Only stepping onto a queue from a non-queue block is avoided, so a mechanic already on a
        // queue can keep moving along it.
        if (!taskRepairVandalism && toBlock is Queue && !(fromBlock is Queue))
        {
            return true;
        }

        return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
    }

    /// <summary>
    /// All mechanics share one park-wide dictionary of last visit times, kept apart from other
    /// staff.
    /// </summary>
    protected override Dictionary<uint, double> getLastVisitedBlockTimes()
    {
        return GameController.Instance.park.lastVisitedBlockTimesMechanic;
    }

    public override RectTransform getTasksUIPanel()
    {
        return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.tasksMechanicPanelGO);
    }

    public override string getCompletedTasksString()
    {
        return I18N.GetString("Rides repaired: {0}", TextUtility.formatNumber(ridesRepaired)) + "\n" +
               I18N.GetString("Rides maintained: {0}", TextUtility.formatNumber(ridesMaintained)) + "\n" +
               I18N.GetString("Vandalized objects repaired: {0}", TextUtility.formatNumber(pathAttachmentsRepaired));
    }

    public override float calculateExperienceLevel()
    {
        // Weighted points raised to 0.7 and scaled by 0.2, e.g. 10 repairs and 5 maintenances give
        // 20 points, 20^0.7 ≈ 8.14, level ≈ 1.63.
        return Mathf.Pow(ridesRepaired * 1.5f + ridesMaintained + pathAttachmentsRepaired * 0.1f + trainingUnitsReceived * 15,
                         0.7f) * 0.2f;
    }

    public override float calculateTrainingUnitsRequiredForNextLevel()
    {
        // Inverts the level formula, since 1.4285715 ≈ 1/0.7: points needed for experienceLevel +
        // 1, minus current points, divided by 15 points per training unit, e.g. experienceLevel 1
        // needs 10^1.43 ≈ 26.8 points, so with 20 points about 0.45 units remain.
        return (Mathf.Pow((experienceLevel + 1) / 0.2f, 1.4285715f) -
                ridesRepaired * 1.5f - ridesMaintained - pathAttachmentsRepaired * 0.1f - trainingUnitsReceived * 15f) / 15;
    }

    public override string getJobName()
    {
        return I18N.GetString("Mechanic");
    }
}
