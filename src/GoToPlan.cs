/*
 * Walks a person to a target position, riding transport attractions along the way if the
 * pathfinder routes through them. setupExpectedExperiences turns each station entry and exit on
 * the found path into an expected experience, and postProcessExpectedExperiences attaches the walk
 * and exit checks to them. Behaviour callbacks from the person then move through that list via
 * LongTermPlan: reaching a station entrance starts queueing, and once the list is used up the
 * person walks to the exact target. Any deviation, such as a failed walk, a full queue or leaving
 * a station the wrong way, fails the plan.
 */
using System.Collections.Generic;

public class GoToPlan : LongTermPlan
{
    /// <summary>
    /// Final destination; subclasses usually fill it in setupPreconditions, which runs before the
    /// path is computed.
    /// </summary>
    [Serialized] protected UnityEngine.Vector3 target;

    public GoToPlan() : base() {}

    public GoToPlan(UnityEngine.Vector3 target) : base()
    {
        this.target = target;
    }

    protected override List<ExpectedExperience> setupExpectedExperiences()
    {
        List<ExpectedExperience> newExpectedExperiences = new List<ExpectedExperience>();

        // The path runs from where the person stands now to target, so target must already be set.
        var pathfinding = new Pathfinding(person.currentPosition, target, person)
        {
            canUseTransportRides = true
        };
        pathfinding.run();
        // The result is written into the person's own pathfindingResult list, which this method
        // then reads.
        pathfinding.retrievePath(person.pathfindingResult);
        pathfinding.dispose();

        // An empty result means no route was found; the plan fails, and because failed is set,
        // LongTermPlan.Initialize takes no first action.
        if (person.pathfindingResult.Count > 0)
        {
            // The list is filled from the last index of the result back to the first; LongTermPlan
            // treats element 0 as the next expected experience.
            for (int i = person.pathfindingResult.Count - 1; i >= 0; i--)
            {
                var pathNode = person.pathfindingResult[i];
                if (pathNode is Pathfinding.SpecialPathNode && pathNode is Pathfinding.StationPathNode stationPathNode)
                {
                    if (stationPathNode.enter)
                    {
                        var expectedExperience = new ExpectedExperience();
                        // Center of the station tile, e.g. tile (4, 2, 7) gives (4.5, 2, 7.5),
                        // used as the walk target and for matching the entered experience.
                        UnityEngine.Vector3 pos = new UnityEngine.Vector3(
                            stationPathNode.tile.x + 0.5f,
                            stationPathNode.tile.y,
                            stationPathNode.tile.z + 0.5f);
                        expectedExperience.experience =
                            new EnteredAttractionExperience(pos, stationPathNode.stationController);

                        newExpectedExperiences.Add(expectedExperience);
                    }
                    else
                    {
                        var expectedExperience = new ExpectedExperience();
                        // Only the station controller identifies the exit here; the zero position
                        // is just a filler.
                        expectedExperience.experience =
                            new LeftAttractionExperience(UnityEngine.Vector3.zero, stationPathNode.stationController);
                        newExpectedExperiences.Add(expectedExperience);
                    }
                }
            }
        }
        else
        {
            onPlanFailed();
        }

        return newExpectedExperiences;
    }

    /// <summary>
    /// The delegates are not marked Serialized, so LongTermPlan.Initialize runs this both after
    /// fresh setup and after loading to attach them again.
    /// </summary>
    protected override void postProcessExpectedExperiences()
    {
        if (expectedExperiences == null)
        {
            return;
        }

        foreach (var expectedExperience in expectedExperiences)
        {
            if (expectedExperience.experience is EnteredAttractionExperience entered)
            {
                // Runs when this entry becomes the next expected experience: the person walks to
                // the station tile, and arriving there is handled in onBehaviourFinished.
                expectedExperience.onStartedTakeAction = () =>
                {
                    var goToLocationBehaviour = person.getBehaviour<GoToLocationBehaviour>();
                    goToLocationBehaviour.targetPosition = entered.position;
                    person.changeBehaviour(goToLocationBehaviour);
                };
            }
            else if (expectedExperience.experience is LeftAttractionExperience left)
            {
                // Checked on every behaviour change while the exit is the next expected
                // experience.
                expectedExperience.OnBehaviourChanged = (oldBehaviour, newBehaviour) =>
                {
                    if (!(newBehaviour is RoamingBehaviour))
                    {
                        //they should always turn around upon leaving
                        onPlanFailed();
                        return;
                    }

                    if (person.currentBlock != left.stationController.getExit())
                    {
                        //this means they somehow left at the wrong place (e.g. bug, or intervenening action from user)
                        onPlanFailed();
                    }
                };
            }
        }
    }

    /// <summary>
    /// A finished walk means either a station entrance on the path was reached (an expected
    /// experience is pending) or the final target was reached (none is left).
    /// </summary>
    public override void onBehaviourFinished(PersonBehaviour behaviour)
    {
        base.onBehaviourFinished(behaviour);

        if (behaviour is GoToLocationBehaviour)
        {
            var expected = getNextExpectedExperience();
            if (expected != null)
            {
                onExpectedExperienceFinished(expected);
            }
            else
            {
                onReachedFinalDestination();
            }
        }
    }

    /// <summary>
    /// A failed queue or walk ends the plan, except a walk that fails while an exit is expected,
    /// which onExpectedExperienceFailed ignores.
    /// </summary>
    public override void onBehaviourFailed(PersonBehaviour behaviour)
    {
        base.onBehaviourFailed(behaviour);

        //e.g. attraction queueing entry not available
        if (behaviour is QueueingBehaviour)
        {
            onPlanFailed();
            return;
        }

        if (behaviour is GoToLocationBehaviour)
        {
            var expected = getNextExpectedExperience();
            if (expected != null)
            {
                onExpectedExperienceFailed(expected);
            }
            else
            {
                onPlanFailed();
            }
        }
    }

    public override void onChangeAwayFromBehaviour(PersonBehaviour behaviour)
    {
        base.onChangeAwayFromBehaviour(behaviour);

        // Only an interrupted walk matters here; other behaviours being replaced don't affect the
        // plan.
        if (!(behaviour is GoToLocationBehaviour))
        {
            return;
        }

        //seems like we were interrupted while going to the location
        if (getNextExpectedExperience() == null)
        {
            // With expected experiences still pending, an interruption is left alone; only an
            // interrupted final walk drops the plan.
            onChangeAwayFromGoToBehaviour();
        }
    }

    protected virtual void onReachedFinalDestination()
    {
        onPlanFinished();
    }

    /// <summary>
    /// An exit finishing here is a no-op; exits are advanced through onNewExperience and checked by
    /// their OnBehaviourChanged handler.
    /// </summary>
    protected virtual void onExpectedExperienceFinished(ExpectedExperience expectedExperience)
    {
        if (expectedExperience.experience is EnteredAttractionExperience entered)
        {
            onEnteredAttractionExperienceFinished(entered);
        }
    }

    protected virtual void onExpectedExperienceFailed(ExpectedExperience expectedExperience)
    {
        if (expectedExperience.experience is EnteredAttractionExperience)
        {
            onPlanFailed();
        }
    }

    private void onEnteredAttractionExperienceFinished(EnteredAttractionExperience enteredAttractionExperience)
    {
        // Reads as (standing on a full queue) or (queue can't be entered), since && binds tighter
        // than ||.
        if (person.currentBlock is Queue queue && queue.isFull() || !enteredAttractionExperience.stationController.getAttraction().queueCanBeEntered())
        {
            //ride got filled up (running in parallel)
            currentlyNotPossible = true;
            // currentlyNotPossible is set first so that subclass onPlanFailed overrides can skip
            // their complaint.
            onPlanFailed();
            // Called after onPlanFailed has switched the person to roaming, so turning around
            // replaces that behaviour.
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            return;
        }

        var queueingBehaviour = person.getBehaviour<QueueingBehaviour>();
        queueingBehaviour.StationController = enteredAttractionExperience.stationController;
        person.changeBehaviour(queueingBehaviour);

        // Removes the entry experience and runs the start action of the next one, if any.
        advance();
    }

    /// <summary>
    /// Clears the plan directly, without setting failed or running the onPlanFailed cooldowns and
    /// thoughts.
    /// </summary>
    protected void onChangeAwayFromGoToBehaviour()
    {
        //somehting apparently changed our course, so we can not go to our destination as planned.
        person.startLongTermPlan(null);
    }

    /// <summary>
    /// Replaces the base behaviour of finishing at once; the plan finishes later, when this walk
    /// completes and onBehaviourFinished calls onReachedFinalDestination.
    /// </summary>
    protected override void onNoExpectedExperiencesLeft()
    {
        //looks like we still need to go to our exact location after taking expected experiences (e.g. walking paths or so)
        var goToBehaviour = person.getBehaviour<GoToLocationBehaviour>();
        goToBehaviour.targetPosition = target;
        person.changeBehaviour(goToBehaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Heading somewhere...");
    }

    public override PersonStatus getStatus()
    {
        var status = base.getStatus();
        // Adds one status button that pans the camera to target.
        status.buttons = new[] { new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToTarget) };

        return status;
    }

    private void panToTarget()
    {
        GameController.Instance.cameraController.panTo(target, false);
    }

    public override string ToString()
    {
        return base.ToString() + " (go to " + target.ToString("R") + ")";
    }
}
