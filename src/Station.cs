/*
 * A straight, single-size station segment that owns a platform object. It creates or relinks the
 * platform on Initialize, kills the platform with itself, and asks the track to reassign station
 * controllers when it joins or leaves the track. While a train is below the ride's lift speed in
 * its travel direction, the station returns that lift speed from getAcceleration.
 */
using System.Collections.Generic;
using UnityEngine;

public class Station : Straight4
{
	[SerializedReference]
	public StationPlatform stationPlatformBlock { get; private set; }

	[SerializedReference]
	public TrackedRideStationController stationController { get; set; }

	public override void onAddedToTrack()
	{
		base.onAddedToTrack();
		// Deserialized and preview stations skip controller reassignment on add; removal only
		// skips previews.
		if (!isDeserialized && !isPreview)
		{
			track.assignStationControllers();
		}
	}

	public override void onRemovedFromTrack()
	{
		base.onRemovedFromTrack();
		if (!isPreview)
		{
			track.assignStationControllers();
		}
	}

	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		// The platform's own objects are gathered too, so they are handled together with the
		// station.
		if (stationPlatformBlock != null)
		{
			stationPlatformBlock.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		addStationPlatformBlock();
		// The platform is parented after it is created or relinked, so both cases end up under the
		// station.
		stationPlatformBlock.transform.parent = base.transform;
	}

	private void addStationPlatformBlock()
	{
		// An existing platform, for example one that was loaded, is only linked back to the ride
		// and segment; it is not created again.
		if (stationPlatformBlock != null)
		{
			stationPlatformBlock.attraction = track.TrackedRide;
			stationPlatformBlock.canBeRefunded = false;
			stationPlatformBlock.trackSegment = this;
			return;
		}
		stationPlatformBlock = Object.Instantiate(track.TrackedRide.meshGenerator.stationPlatformGO);
		Vector3 point = getPoint(0.5f);
		Vector3 tangentPoint = getTangentPoint(0.5f);
		stationPlatformBlock.transform.forward = tangentPoint;
		// X and Z snap to tile centres, so 3.7 becomes 3.5, and Y is rounded to a tile height.
		stationPlatformBlock.transform.position = new Vector3((float)Mathf.FloorToInt(point.x) + 0.5f, MathUtility.roundToTileY(point.y), (float)Mathf.FloorToInt(point.z) + 0.5f);
		stationPlatformBlock.canBeRefunded = false;
		stationPlatformBlock.isPreview = isPreview;
		stationPlatformBlock.isBlueprint = isBlueprint;
		// Preview platforms do not register their blocks.
		stationPlatformBlock.dontRegisterBlock = isPreview;
		stationPlatformBlock.trackSegment = this;
		stationPlatformBlock.attraction = track.TrackedRide;
		stationPlatformBlock.Initialize();
	}

	protected override void onKill()
	{
		base.onKill();
		if (stationPlatformBlock != null)
		{
			stationPlatformBlock.Kill();
		}
	}

	public override void onPositionedForPreview()
	{
		base.onPositionedForPreview();
		BuildableObject[] componentsInChildren = GetComponentsInChildren<BuildableObject>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			// Children other than the station itself are notified, which avoids calling this
			// method again on the station.
			if (!(componentsInChildren[i] == this))
			{
				componentsInChildren[i].onPositionedForPreview();
			}
		}
	}

	public override float getAcceleration(Train train)
	{
		float travelSign;
		// A stopped train has no velocity sign, so its driving direction is used instead.
		if (train.velocity == 0f)
		{
			travelSign = train.getDrivingDirection();
		}
		else
		{
			travelSign = Mathf.Sign(train.velocity);
		}
		float liftVelocity = track.TrackedRide.liftSpeed * travelSign;
		// The lift speed is returned only while the train is slower than it in the travel
		// direction; otherwise 0 is returned.
		if (train.isVelocityBelow(liftVelocity))
		{
			return liftVelocity;
		}
		return 0f;
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override bool canHaveSupports()
	{
		return false;
	}

	public override bool isBlockSegment()
	{
		return true;
	}

	public override bool isSpawnSegment()
	{
		return true;
	}

	public override float getMaxSpeed(Train train, int trackSegmentIndex)
	{
		// Stations put no speed cap on trains.
		return float.PositiveInfinity;
	}

	public override int getMaximumSize()
	{
		return 1;
	}
}
