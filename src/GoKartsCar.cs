using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public class GoKartsCar : Car
{
	public override void repositionInWorld()
	{
		base.repositionInWorld();

		GoKartsTrain goKartsTrain = (GoKartsTrain) train;

		if (goKartsTrain != null && goKartsTrain.changingLane)
		{
			int targetCarIndex = (train.lane % 2) + 1;
			float laneDelta = track.TrackedRide.laneOffsets[train.lane - 1] - track.TrackedRide.laneOffsets[targetCarIndex - 1];
			Vector3 normal = track.getNormalPoint(renderedTrackPosition);
			Vector3 tan = track.getTangentPoint(renderedTrackPosition);
			Vector3 right = Vector3.Cross(normal, tan).normalized;

			float progress = Mathf.Lerp(goKartsTrain.previousChangeLaneProgress, goKartsTrain.changeLaneProgress,
				getAnimationInterpolationFactor());

			transform.position -= right * Mathfx.Hermite(laneDelta, 0, progress);
		}
	}
}
