/*
 * Removes the last waypoint of the shared path list in place and publishes it under outPosition.
 * It fails on a null or empty path, which ends the loop in FollowWaypointPathAction.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopPositionFromWaypointPath : BehaviourTree.Node
{
	private List<Vector3> path;
	private string inPath;
	private string outPosition;

	public PopPositionFromWaypointPath(string inPath, string outPosition)
	{
		this.inPath = inPath;
		this.outPosition = outPosition;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		// Fetched once at initialization; later pops shrink that same list in the context.
		path = dataContext.get<List<Vector3>>(inPath);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (path != null && path.Count > 0)
		{
			Vector3 position = path[path.Count - 1];
			path.RemoveAt(path.Count - 1);

			dataContext.set(outPosition, position);

			return Result.SUCCESS;
		}
		else
		{
			return Result.FAILED;
		}
	}
}
