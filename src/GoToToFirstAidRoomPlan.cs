/*
 * Sends a sick person to a first aid room. setupPreconditions scans the park's shops from a random
 * start with a wraparound step and takes the first usable first aid room that isn't on cooldown,
 * is reachable and lies within 30 units. GoToPlan then walks there, and a failure sets cooldowns
 * and, if a room had been picked, a "can't reach" thought.
 */
using System.Collections.Generic;

public class GoToToFirstAidRoomPlan : GoToPlan
{
    [SerializedReference] private FirstAidRoom goToFirstAidRoom;

    public GoToToFirstAidRoomPlan() : base() {}

    protected override void setupPreconditions()
    {
        IList<Shop> shops = GameController.Instance.park.getShops();

        int i = RandomGenerator.Instance().Range(0, shops.Count);
        int randomTraversalPrime = Utility.getRandomListTraversalPrime();
        // The first match ends the scan; rooms are not compared with each other.
        for (int j = 0; j < shops.Count; j++)
        {
            //increase i, but loop back to the start if needed for modulo.
            i = (i + randomTraversalPrime) % shops.Count;

            // The 30 limit is straight-line distance, checked in addition to reachability.
            if (shops[i] is FirstAidRoom firstAidRoom && SerializedMonoBehaviour.exists(firstAidRoom) &&
                firstAidRoom.canBeUsed() && !person.hasCooldownOn(firstAidRoom) &&
                ConnectivityMapper.Instance.canReach(person, person.currentPosition, firstAidRoom.centerPosition) &&
                UnityEngine.Vector3.Distance(person.currentPosition, firstAidRoom.centerPosition) <= 30)
            {
                goToFirstAidRoom = firstAidRoom;
                break;
            }
        }

        // The sick thought appears whether or not a room was found.
        person.think(new Thought(GlobalStrings.PERSON_THOUGHT_FEELING_SICK, Thought.Emotion.SICK, null));

        if (SerializedMonoBehaviour.exists(goToFirstAidRoom))
        {
            target = goToFirstAidRoom.centerPosition;
        }
        else
        {
            onPlanFailed();
        }
    }

    protected override void onPlanFailed()
    {
        base.onPlanFailed();

        // A general 30 cooldown on this plan is set on every failure.
        person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_FIRST_AID_ROOM, 30);

        // A room is set only when the failure came after choosing it, e.g. from pathfinding; then
        // that room also gets a 300 cooldown.
        if (SerializedMonoBehaviour.exists(goToFirstAidRoom))
        {
            person.think(new Thought(GlobalStrings.getCantReachString(goToFirstAidRoom.getCustomizedColorizedName()),
                                     Thought.Emotion.NEUTRAL,
                                     goToFirstAidRoom));
            person.setCooldownOn(goToFirstAidRoom, 300);
        }
    }

    public override string getDescription()
    {
        // Unity's implicit bool check, so a destroyed room falls back to the generic description.
        if (goToFirstAidRoom)
        {
            return I18N.GetString("Heading for {0}", goToFirstAidRoom.getCustomizedColorizedName());
        }

        return base.getDescription();
    }

    public override string ToString()
    {
        return base.ToString() + " (" + goToFirstAidRoom?.objectID + ")";
    }
}
