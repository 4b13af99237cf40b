using UnityEngine;

/// <summary>
/// A Tracked Ride that acts primarily as Transport between two points...
/// </summary>
public class TransportRide : TrackedRide
{
	protected override void Reset()
	{
		base.Reset();
		// Transport rides are scenic and run a fixed path, so laps cannot be changed.
		categoryTag = "Attractions/Tracked Rides/Transport Ride";
		isScenicRide = true;
		canChangeLaps = false;
	}

	public override bool canBeUsedForTransportation()
	{
		return true;
	}
}
