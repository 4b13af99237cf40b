/*
 * Employee that hauls resource crates. While a DeliverResourcesBehaviour is active and a
 * ResourceDelivery is in the right hand, the crate is parented to crateAttachment and the walking
 * range before tiring is halved. In the same state, guests on blocks the hauler enters, other than
 * employee paths and shops, lose immersion. Each delivered crate raises cratesDelivered, which
 * feeds the experience formulas.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class Handyman : Employee
{
    public Transform crateAttachment;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int cratesDelivered { get; private set; }

    protected override void setupRequiredBehaviours()
    {
    }

    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();
        if (currentBehaviour is DeliverResourcesBehaviour && rightHand.ItemInHand is ResourceDelivery && !(currentBlock is EmployeePath) && !(currentBlock is Shop))
        {
            // Guests are taken from the park bin at the floored x and z, and only those within
            // half a terrain step in height and off cooldown are affected. Each loses 35% of its
            // current immersion (0.8 becomes 0.52) and is then immune for 300 units.
            SortedList<uint, Person> personsFromBin = GameController.Instance.park.getPersonsFromBin(Mathf.FloorToInt(currentPosition.x), Mathf.FloorToInt(currentPosition.z));
            for (int i = personsFromBin.Count - 1; i >= 0; i--)
            {
                Guest guest = personsFromBin.Values[i] as Guest;
                if (guest != null && Mathf.Abs(guest.currentPosition.y - currentPosition.y) < LandPatch.TERRAIN_STEP_HEIGHT / 2f && !guest.hasCooldownOn(Cooldown.COOLDOWN_ANNOYED_BY_HANDYMAN))
                {
                    guest.think(new Thought(I18N.GetString("Can't they carry around these resource crates somewhere else?"), Thought.Emotion.SAD, gameController.park));
                    guest.Immersion -= guest.Immersion * 0.35f;
                    guest.setCooldownOn(Cooldown.COOLDOWN_ANNOYED_BY_HANDYMAN, 300);
                }
            }
        }
    }

    public override int getUnitsToWalkUntilTired()
    {
        if (currentBehaviour is DeliverResourcesBehaviour && rightHand.ItemInHand is ResourceDelivery)
        {
            // Integer division, so 101 units becomes 50.
            return base.getUnitsToWalkUntilTired() / 2;
        }
        return base.getUnitsToWalkUntilTired();
    }

    public override void onChangeCarriedItem(Hand hand)
    {
        // Hand's ItemInHand setter calls this after every change. A crate turns both hand-carrying
        // flags off and the delivery flag on; any other item clears the delivery flag and defers
        // to the base handling.
        if (hand.ItemInHand is ResourceDelivery)
        {
            hand.ItemInHand.gameObject.SetActive(true);
            hand.ItemInHand.transform.parent = crateAttachment;
            hand.ItemInHand.transform.localPosition = Vector3.zero;
            hand.ItemInHand.transform.localRotation = Quaternion.identity;
            animator.SetBool(animationParamIsCarryingDelivery, true);
            animator.SetBool(animationParamIsCarryingItemInRightHand, false);
            animator.SetBool(animationParamIsCarryingItemInLeftHand, false);
        }
        else
        {
            animator.SetBool(animationParamIsCarryingDelivery, false);
            base.onChangeCarriedItem(hand);
        }
    }

    protected override List<string> getExposedTransforms()
    {
        List<string> exposedTransforms = base.getExposedTransforms();
        exposedTransforms.Add(crateAttachment.name);
        return exposedTransforms;
    }

    public void raiseCratesDelivered()
    {
        cratesDelivered++;
        raiseOnCompletedTasksStatChanged();
    }

    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        // Entering a queue from outside is avoided, while moving along within a queue is not.
        if (toBlock is Queue && !(fromBlock is Queue))
        {
            return true;
        }

        return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
    }

    protected override Dictionary<uint, double> getLastVisitedBlockTimes()
    {
        return GameController.Instance.park.lastVisitedBlockTimesHandyman;
    }

    public override string getCompletedTasksString()
    {
        return I18N.GetString("Crates delivered: {0}", TextUtility.formatNumber(cratesDelivered));
    }

    public override float calculateExperienceLevel()
    {
        // Each training unit counts as 20 crates; for example, 100 crates and no training give
        // 100^0.65 ≈ 19.95, times 0.25 ≈ 4.99.
        return Mathf.Pow((float)cratesDelivered + trainingUnitsReceived * 20f, 0.65f) * 0.25f;
    }

    public override float calculateTrainingUnitsRequiredForNextLevel()
    {
        // Inverts the level formula with an exponent of about 1/0.65. At experienceLevel 4 with
        // 100 crates, (5/0.25)^1.538 ≈ 100.3; less 100 this is 0.3, and divided by 20 it is about
        // 0.015 units.
        return (Mathf.Pow((float)(experienceLevel + 1) / 0.25f, 1.5384616f) - (float)cratesDelivered - trainingUnitsReceived * 20f) / 20f;
    }

    public override string getJobName()
    {
        return I18N.GetString("Hauler");
    }
}
