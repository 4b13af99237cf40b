/*
 * Picks a spot just inside the park for a person to walk to. setupPreconditions walks the entrance
 * list from a random start and asks each entrance for a random path tile inside. It takes the
 * first tile that exists and that the person can reach, and that tile's centre becomes target. If
 * no tile qualifies, onPlanFailed makes the person voice the failure and puts entering the park on
 * a 30-unit cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnterParkPlan : GoToPlan
{
    protected override void setupPreconditions()
    {
        Path path = null;
        IList<ParkEntranceBuilding> parkEntrances = GameController.Instance.park.parkEntrances;
        int entranceIndex = RandomGenerator.Instance().Range(0, parkEntrances.Count);
        int randomListTraversalPrime = Utility.getRandomListTraversalPrime();
        for (int j = 0; j < parkEntrances.Count; j++)
        {
            // The first index checked is one step past the random start, and each step adds the
            // prime and wraps with modulo; Count steps reach every entrance only when the prime
            // and Count share no factor.
            entranceIndex = (entranceIndex + randomListTraversalPrime) % parkEntrances.Count;
            Path randomPathTileInsidePark = parkEntrances[entranceIndex].getRandomPathTileInsidePark();
            if (SerializedMonoBehaviour.exists(randomPathTileInsidePark) && ConnectivityMapper.Instance.canReach(person, person.currentPosition, randomPathTileInsidePark.centerPosition))
            {
                path = randomPathTileInsidePark;
                break;
            }
        }

        if (path != null)
        {
            target = path.centerPosition;
        }
        else
        {
            onPlanFailed();
        }
    }

    protected override void onPlanFailed()
    {
        base.onPlanFailed();
        person.think(new Thought(I18N.GetString("I can't get to the park entrance!"), Thought.Emotion.NEUTRAL, GameController.Instance.park));
        person.setCooldownOn(Person.Cooldown.COOLDOWN_ENTER_PARK, 30);
    }

    public override string getDescription()
    {
        return I18N.GetString("Heading for the park entrance");
    }

    public override string ToString()
    {
        return base.ToString() + " (" + target.ToString("R") + ")";
    }
}
