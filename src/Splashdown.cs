using UnityEngine;

/// <summary>
/// A change-height segment forced to zero height, which can only follow a steep, unbanked downward
/// segment that is not itself a splashdown.
/// </summary>
public class Splashdown : ChangeHeight4
{
	public override void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview)
	{
		// Whatever height the settings carry, the splashdown is built flat.
		settings.deltaHeight = 0f;
		base.initiateFromSettings(settings, isPreview);
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability result = default(TrackOptionAvailability);
		if (previousSegment.isSplashdown)
		{
			result.isAvailable = false;
		}
		// The previous segment must drop by at least 0.3; -0.2, for example, is rejected.
		if (previousSegment.getDeltaHeight() > -0.3f)
		{
			result.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CAN_ONLY_BUILD_ON_STEEP_DOWNWARD_SLOPES);
		}
		// The bank is taken modulo 360, so 360 passes and 45 is rejected.
		if (Mathf.Abs(previousSegment.totalRotation) % 360f > 1f)
		{
			result.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(result);
	}

	public override bool canBeBanked()
	{
		return false;
	}
}
