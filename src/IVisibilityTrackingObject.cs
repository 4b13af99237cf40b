/*
 * Gives a list of positions used to track an object's visibility.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IVisibilityTrackingObject
{
	IList<Vector3> getTrackerPositions();
}
