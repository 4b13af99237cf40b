/*
 * Tutorial step that constrains the track builder to segments matching configured requirements,
 * and finishes once a build is reported through onBuilt. The constructor can mark every track
 * option unavailable with one localized reason. Chained allow* and setRequire* calls then
 * re-enable or restrict specific options. onStart installs the step as TrackBuilder's static
 * segment validator and raises an options-update event. onFinish clears the validator. The builder
 * can then query getTrackOptions and canBuildSegment. All configuration therefore has to happen
 * before the step starts.
 */
namespace Parkitect.Tutorial;

public class StepBuildTrackSegment : TutorialStep, TrackBuilderSegmentValidator
{
	private bool hasBuilt;

	/// <summary>
	/// Holds the availability flags returned by getTrackOptions. Besides gating the builder's
	/// options, canBuildLifts and canBuildStation also drive checks inside canBuildSegment.
	/// </summary>
	private TrackOptions trackOptions;

	private bool requireStraight;

	private bool requireBrake;

	private bool requireLeftCurve;

	/// <summary>
	/// Any value of 0 or below means no size requirement. The default of -1 disables the size
	/// check.
	/// </summary>
	private int requiredSize = -1;

	/// <summary>
	/// The value -100 is a sentinel meaning no height requirement, and canBuildSegment compares
	/// against it exactly.
	/// </summary>
	private float requiredDeltaHeight = -100f;

	/// <summary>
	/// Field initializers run before the constructor body, so this localized message is already set
	/// when the constructor uses it.
	/// </summary>
	private readonly string reasonNotAvailable = I18N.GetString("Please follow the tutorial steps.");

	public StepBuildTrackSegment(bool disallowAll)
	{
		// canRemove is covered here, but no method in this class turns it back on.
		if (disallowAll)
		{
			trackOptions.canCurve45.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canCurve90.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canSlope.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildStraight.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildSpecial.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildStation.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildBrakes.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildHoldingBrakes.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildLifts.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBuildLSMLaunch.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canIncreaseSize.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canDecreaseSize.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canBank.addNotAvailableReason(reasonNotAvailable);
			trackOptions.canRemove.addNotAvailableReason(reasonNotAvailable);
		}
	}

	public override void onStart()
	{
		base.onStart();
		// Only one validator slot exists, so whichever step starts last owns it until onFinish
		// sets it to null.
		TrackBuilder.segmentValidator = this;
		// This event is raised right after installing the validator, presumably so listeners
		// refresh against the new options.
		InternalEventManager.Instance.RaiseOnUpdateTrackBuilderOptions();
	}

	public override void onFinish()
	{
		base.onFinish();
		TrackBuilder.segmentValidator = null;
	}

	public TrackOptions getTrackOptions()
	{
		return trackOptions;
	}

	public StepBuildTrackSegment allowCurve45()
	{
		trackOptions.canCurve45.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowCurve90()
	{
		trackOptions.canCurve90.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowSlope()
	{
		trackOptions.canSlope.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildStraight()
	{
		trackOptions.canBuildStraight.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildSpecial()
	{
		trackOptions.canBuildSpecial.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildStation()
	{
		trackOptions.canBuildStation.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildBrakes()
	{
		trackOptions.canBuildBrakes.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildHoldingBrakes()
	{
		trackOptions.canBuildHoldingBrakes.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildLifts()
	{
		trackOptions.canBuildLifts.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBuildLSMLaunch()
	{
		trackOptions.canBuildLSMLaunch.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowIncreaseSize()
	{
		trackOptions.canIncreaseSize.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowDecreaseSize()
	{
		trackOptions.canDecreaseSize.isAvailable = true;
		return this;
	}

	public StepBuildTrackSegment allowBank()
	{
		trackOptions.canBank.isAvailable = true;
		return this;
	}

	/// <summary>
	/// A size requirement also enables both size controls, so the player can reach the required
	/// size.
	/// </summary>
	public StepBuildTrackSegment setRequiredSize(int requiredSize)
	{
		this.requiredSize = requiredSize;
		allowIncreaseSize();
		allowDecreaseSize();
		return this;
	}

	/// <summary>
	/// Requiring a left curve also enables the 90-degree curve option.
	/// </summary>
	public StepBuildTrackSegment setRequiredLeftCurve()
	{
		requireLeftCurve = true;
		allowCurve90();
		return this;
	}

	/// <summary>
	/// This does not enable slopes. allowSlope has to be chained separately if the player must
	/// change height through the builder.
	/// </summary>
	public StepBuildTrackSegment setRequiredDeltaHeight(float requiredDeltaHeight)
	{
		this.requiredDeltaHeight = requiredDeltaHeight;
		return this;
	}

	public StepBuildTrackSegment setRequireStraight()
	{
		requireStraight = true;
		return this;
	}

	public StepBuildTrackSegment setRequireBrake()
	{
		requireBrake = true;
		allowBuildBrakes();
		return this;
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasBuilt;
	}

	/// <summary>
	/// This is the only place hasBuilt is set. isFinished stays false until something calls
	/// onBuilt.
	/// </summary>
	public void onBuilt()
	{
		hasBuilt = true;
	}

	/// <summary>
	/// Checks run in a fixed order, and the first failure returns false with the shared message; a
	/// segment passing all of them returns true. For example, after setRequiredSize(2) and
	/// setRequiredLeftCurve(), a size-2 straight passes the size check and then fails the
	/// left-curve check.
	/// </summary>
	public BuildableObject.CanBuild canBuildSegment(TrackSegment4 segment)
	{
		BuildableObject.CanBuild result = default(BuildableObject.CanBuild);
		result.result = true;
		if (requiredSize > 0 && segment.size != requiredSize)
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		// When a height is required, the segment must be a ChangeHeight4 whose deltaHeight exactly
		// equals it. Any other segment type fails.
		if (requiredDeltaHeight != -100f && (!(segment is ChangeHeight4) || (segment as ChangeHeight4).deltaHeight != requiredDeltaHeight))
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		if (requireLeftCurve && !(segment is LeftCurve4))
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		// This check runs in both directions. When lifts are available the segment must be a lift
		// hill, and when they are not it must not be one.
		if (trackOptions.canBuildLifts.isAvailable != segment.isLifthill)
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		// Allowing stations makes this an exclusive requirement: every segment must then be a
		// Station.
		if (trackOptions.canBuildStation.isAvailable && !(segment is Station))
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		if (requireStraight && !(segment is Straight4))
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		// With a brake required, only segments flagged isTrimBrake pass.
		if (requireBrake && !segment.isTrimBrake)
		{
			result.result = false;
			result.message = reasonNotAvailable;
			return result;
		}
		return result;
	}
}
