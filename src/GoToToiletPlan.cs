/*
 * Sends a person to a toilet. setupPreconditions scans the park's shops from a random start with a
 * wraparound step and takes the first usable toilet that isn't on cooldown, is reachable and lies
 * within 30 units. GoToPlan then walks there, and a failure sets a general 30 cooldown plus a
 * thought: "can't reach" with a 300 cooldown on the chosen toilet, or a complaint when none was
 * found.
 */
using System.Collections.Generic;

public class GoToToiletPlan : GoToPlan
{
    [SerializedReference] private Toilet goToToilet;

    public GoToToiletPlan() : base() {}
    
    
    protected override void setupPreconditions()
    {
        IList<Shop> shops = GameController.Instance.park.getShops();

        int i = RandomGenerator.Instance().Range(0, shops.Count);
        int randomTraversalPrime = Utility.getRandomListTraversalPrime();
        // The first match ends the scan; toilets are not compared with each other.
        for (int j = 0; j < shops.Count; j++)
        {
            //increase i, but loop back to the start if needed for modulo.
            i = (i + randomTraversalPrime) % shops.Count;

            // The 30 limit is straight-line distance, checked in addition to reachability.
            if (shops[i] is Toilet toilet && SerializedMonoBehaviour.exists(toilet) && toilet.canBeUsed() &&
                !person.hasCooldownOn(toilet) &&
                ConnectivityMapper.Instance.canReach(person, person.currentPosition, toilet.centerPosition) &&
                UnityEngine.Vector3.Distance(person.currentPosition, toilet.centerPosition) <= 30)
            {
                goToToilet = toilet;
                break;
            }
        }

        if (SerializedMonoBehaviour.exists(goToToilet))
        {
            target = goToToilet.centerPosition;
        }
        else
        {
            onPlanFailed();
        }
    }

    protected override void onPlanFailed()
    {
        base.onPlanFailed();

        // This general cooldown is set on every failure, whichever branch follows.
        person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_TOILET, 30);

        if (SerializedMonoBehaviour.exists(goToToilet))
        {
            person.think(new Thought(GlobalStrings.getCantReachString(goToToilet.getCustomizedColorizedName()),
                                     Thought.Emotion.NEUTRAL,
                                     goToToilet));
            person.setCooldownOn(goToToilet, 300);
        }
        else
        {
            // Reached when the scan found no toilet; the thought is attached to the park.
            person.think(new Thought(I18N.GetString("Where's the next toilet?!"),
                                     Thought.Emotion.SAD,
                                     GameController.Instance.park));
        }
    }

    public override string getDescription()
    {
        // Unity's implicit bool check, so a destroyed toilet falls back to the generic
        // description.
        if (goToToilet)
        {
            return I18N.GetString("Heading for {0}", goToToilet.getCustomizedColorizedName());
        }

        return base.getDescription();
    }

    public override string ToString()
    {
        return base.ToString() + " (" + goToToilet?.objectID + ")";
    }
}
