/*
 * A block build command for an entrance or exit that also stores the objectID of its boat ride, so
 * the built object can be linked back to that ride.
 */
using System;
using UnityEngine;

[Serializable]
public class BoatRideEntranceExitBuildCommand : BlockBuildCommand
{
	public uint boatRideID;

	public BoatRideEntranceExitBuildCommand()
	{
	}

	public BoatRideEntranceExitBuildCommand(BoatRide boatRide, string referenceName, Vector3 position, Vector3 forward)
		: base(referenceName, position, forward)
	{
		this.boatRideID = boatRide.objectID;
	}

	protected override BuilderImplementation<Data> instantiateBuilderImplementation()
	{
		return new BoatRideEntranceExitBuilderImplementation();
	}
}
