/*
 * Repeatedly pops the next waypoint and walks to it within goalRange, optionally avoiding people,
 * until a step fails; that includes the pop step once the path is empty.
 */
using UnityEngine;

public class FollowWaypointPathAction : BehaviourTree.LoopUntilFail
{
	private const string walkToPositionKey = "FollowWaypointPathAction_walkToPosition";

	private string inPath;

	public FollowWaypointPathAction(string inPath, float goalRange, bool avoidPeople = true) : base(
		new PopPositionFromWaypointPath(inPath, walkToPositionKey),
		new WalkToPositionAction(walkToPositionKey, goalRange, false).setAvoidPeople(avoidPeople)
		)
	{
		this.inPath = inPath;
	}
}
