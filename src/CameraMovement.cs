/*
 * Declares a callback for a finished preview render and queries for track segments that add
 * braking and empty distance.
 */
using DynamicDecals;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public interface IOnPreviewRendered
{
	void onPreviewRendered();
}
public interface ITranslatingTrackSegment
{
	bool requiresFrictionWheels();

	float calculateAdditionalBrakingDistance();

	float calculateAdditionalEmptyDistance();
}
