using UnityEngine;

/// <summary>
/// Base class for objects that placed on <see cref="TrackSegment4"/>
/// </summary>
[SerializedPosition]
[SerializedRotation]
public class TrackAttachment : BuildableObject
{
	// set to -1 when not on a track
	[Serialized, DontSerializeIfValue(-1f)]
	public float t { get; private set; } = -1f;
	
	public bool orientToTrackTangent;
	public bool orientToTrackSide;

	public bool canPlaceFreely = true;

	[Serialized]
	public TrackSegment4 trackSegment { get; private set; }

	[Serialized, DontSerializeIfValue(0f)]
	public float offsetDistance { get; private set; }

	protected TrackedRide trackedRide { get; private set; }

	public override void Initialize()
	{
		base.Initialize();

		if (!isPreview)
		{
			// A placed attachment with no ride is killed here, and the thrown exception stops
			// Initialize before it registers anywhere.
			if (trackSegment?.track?.TrackedRide == null)
			{
				Kill();
				throw new NonFatalException(
					$"TrackAttachment ({getDebugData()}) doesn't belong to any track! Killed.");
			}
		}

		if (trackSegment != null)
		{
			// Keeps a ride already set through setTrackSegment or setTrackedRide rather than
			// overwriting it.
			if (trackedRide == null)
			{
				setTrackedRide(trackSegment.track.TrackedRide);
			}

			registerWithRide();
		}
	}

	protected override void onKill()
	{
		base.onKill();

		if (!isPreview)
		{
			unregisterWithRide();
		}
	}

	public virtual void setTrackedRide(TrackedRide trackedRide)
	{
		this.trackedRide = trackedRide;
	}

	public virtual void setTrackSegment(TrackSegment4 trackSegment, float t, float offsetDistance)
	{
		this.trackSegment = trackSegment;
		this.t = t;
		this.offsetDistance = offsetDistance;
		
		if (trackSegment != null && trackedRide == null)
		{
			setTrackedRide(trackSegment.track.TrackedRide);
		}
	}

	public override void onContextClick(bool isInBuildingTool)
	{
		// Outside the building tool this branch is taken even when trackedRide is null.
		if (!isInBuildingTool || trackedRide != null && !trackedRide.isClosed())
		{
			trackedRide.tryStartEditingRide();
		}
		else
		{
			base.onContextClick(isInBuildingTool);
		}
	}
	public override CanBuild canBuild()
	{
		// A ride mismatch covers a segment that moved to another ride after trackedRide was set,
		// since setTrackSegment never replaces an existing ride.
		if (trackSegment == null || t == -1f || trackSegment.track.TrackedRide != trackedRide)
		{
			return new CanBuild
			{
				result = false,
				message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_TRACK)
			};
		}

		return base.canBuild();
	}

	/// <summary>
	/// Prepares and registers this instance as a track attachment for the tracked ride
	///
	/// Also registers with track so that we know to self destruct when that track is deleted
	///
	/// This called by Initialize if we know the spawn track object
	/// </summary>
	protected virtual void registerWithRide()
	{
		// Deleting the segment kills this object, and onKill then unregisters it from both the
		// segment and the ride.
		trackSegment.OnDeleteSegment += onDeleteSegment;
		trackedRide.addTrackAttachment(this);

		trackSegment.addTrackAttachment(this);
	}

	protected virtual void unregisterWithRide()
	{
		// Each check lets a half-registered or preview-free object be unregistered without a null
		// dereference.
		if (trackSegment != null)
		{
			trackSegment.OnDeleteSegment -= onDeleteSegment;
			trackSegment.removeTrackAttachment(this);
		}

		if (trackedRide != null)
		{
			trackedRide.removeTrackAttachment(this);
		}
	}

	private void onDeleteSegment()
	{
		Kill();
	}

	public override bool isAvailable()
	{
		return false;
	}

	public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
	{
		if (trackSegment == null)
		{
			return null;
		}

        return trackSegment.track.TrackedRide.getRootObject(selectionType);
    }
}
