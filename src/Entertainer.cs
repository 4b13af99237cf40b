/*
 * Staff member who cheers up nearby guests. Each tick while roaming and rested, it rebuilds the
 * list of guests in range and raises their entertainer influence, scaled by experience. On
 * reaching a block with enough guests around it switches to EntertainBehaviour, then waits on a
 * cooldown that shortens with experience. Experience grows with guests entertained and training.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Entertainer : Employee
{
    protected override void tick()
    {
        base.tick();
        // Influence is applied only in RoamingBehaviour and only while not too tired.
        if (isTooTiredToWork() || !(currentBehaviour is RoamingBehaviour))
        {
            return;
        }
        updateGuestsWithinEntertainRangeList();

        for (int i = 0; i < guestsWithinEntertainRangeList.Count; i++)
        {
            Guest guest = guestsWithinEntertainRangeList[i] as Guest;
            if (guest == null || guest.Happiness > (Person.speedThresholdIsRunning))
            {
                continue;
            }
            // Example: at level 0 the rate is 1/600 per unit of deltaTime, and at level 9 it is
            // 3/600.
            guest.entertainerInfluence += areaInfluenceHappinessPerSecond * (1f + getNormalizedExperienceLevel() * 2f) * deltaTime;
            guest.lastEntertainerInfluenceTime = ParkInfo.ParkTime;
        }
    }

    /// <summary>
    /// getNearbyPersons fills buckets of persons, which are flattened into one list. Non-guests and
    /// guests more than 0.5 away vertically or more than 3 away (squared 9, the entertainRadius)
    /// are then removed. The loop runs backwards so RemoveAt does not skip entries.
    /// </summary>
    private void updateGuestsWithinEntertainRangeList()
    {
        GameController.Instance.park.getNearbyPersons(currentPosition, entertainRadius, guestsWithinEntertainRangeLists);
        guestsWithinEntertainRangeList.Clear();
        for (int j = 0; j < guestsWithinEntertainRangeLists.Count; j++)
        {
            guestsWithinEntertainRangeList.AddRange(guestsWithinEntertainRangeLists[j].Values);
        }
        for (int i = guestsWithinEntertainRangeList.Count - 1; i >= 0; i--)
        {
            Guest guest = guestsWithinEntertainRangeList[i] as Guest;
            if (guest == null)
            {
                guestsWithinEntertainRangeList.RemoveAt(i);
            }
            else
            {
                Vector3 offset = guest.currentPosition - currentPosition;
                if (Mathf.Abs(offset.y) > 0.5f || offset.sqrMagnitude > 9f)
                {
                    guestsWithinEntertainRangeList.RemoveAt(i);
                }
            }
        }
    }

    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();
        // Uses the list as refreshed by the last tick; at least five guests must be in range.
        if (guestsWithinEntertainRangeList.Count >= 5 && entertainCooldownUntil < ParkInfo.ParkTime && !isBusy() && !isTooTiredToWork())
        {
            entertain();
        }
    }

    protected override void setupRequiredBehaviours()
    {
        //intentionally does nothing
    }

    private void entertain()
    {
        instantlyChangeBehaviour<EntertainBehaviour>();
        // Example: a roll of 30 gives 30 at level 0 and 15 at level 9, since the factor falls from
        // 1 to 0.5.
        entertainCooldownUntil = ParkInfo.ParkTime + Mathf.RoundToInt(RandomGenerator.Instance().Range(20f, 40f) * Mathf.Lerp(1f, 0.5f, getNormalizedExperienceLevel()));
    }

    protected override float getWalkingSpeedMultiplicator()
    {
        return 0.65f;
    }

    public void raiseGuestsEntertained()
    {
        guestsEntertained++;
        raiseOnCompletedTasksStatChanged();
    }

    public override string getAdditionalStatsText()
    {
        return base.getAdditionalStatsText() + "\n" + I18N.GetString("Charm: {0}", new object[]
        {
            "+" + TextUtility.formatPercentage(getNormalizedExperienceLevel(), 0)
        });
    }

    protected override Dictionary<uint, double> getLastVisitedBlockTimes()
    {
        return GameController.Instance.park.lastVisitedBlockTimesEntertainer;
    }

    public override string getCompletedTasksString()
    {
        return I18N.GetString("Guests entertained: {0}", new object[]
        {
            TextUtility.formatNumber((long)guestsEntertained)
        });
    }

    public override float calculateExperienceLevel()
    {
        // Each training unit counts as 60 entertained guests. Example: 100 guests gives 100^0.68 ≈
        // 22.9, times 0.1 ≈ 2.29, so level 2.
        return Mathf.Pow((float)guestsEntertained + trainingUnitsReceived * 60f, 0.68f) * .1f;
    }

    public override float calculateTrainingUnitsRequiredForNextLevel()
    {
        // Inverts the level formula: 1.4705882 is 1/0.68. Example: level 3 needs (30)^1.47 ≈ 148.7
        // points; with 100 guests that is 48.7 / 60 ≈ 0.81 units.
        return (Mathf.Pow(((float)(experienceLevel + 1)) / .1f, 1.4705882352941176f) - (float)guestsEntertained - trainingUnitsReceived * 60f) / 60;
    }

    public override string getJobName()
    {
        return I18N.GetString("Entertainer");
    }

    public override string getNameForUI()
    {
        if (__nameForUI == null)
        {
            __nameForUI = base.getNameForUI();
            // Prefixes the name with a rich-text sprite tag for the costume's icon; the result is
            // cached in __nameForUI.
            __nameForUI = "<sprite=\"ui_icon_entertainer_" + costume.costumeSpriteName + "\" name=\"ui_icon_entertainer_" + costume.costumeSpriteName + "\"> " + __nameForUI;
        }
        return __nameForUI;
    }

    [NonSerialized]
    public static readonly int animationEntertaining = Animator.StringToHash("Base Layer.Entertaining");

    [NonSerialized]
    public List<SortedList<uint, Person>> guestsWithinEntertainRangeLists = new List<SortedList<uint, Person>>();

    [SerializedReference]
    [DontSerializeEmpty]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public List<Person> guestsWithinEntertainRangeList = new List<Person>();

    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int guestsEntertained
    {
        get; 
        private set; 
    }

    [Serialized]
    [DontSerializeIfValue(default(int))]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int entertainCooldownUntil;

    public const float entertainRadius = 3f;

    public const float areaInfluenceHappinessPerSecond = 1 / 600f;
}
