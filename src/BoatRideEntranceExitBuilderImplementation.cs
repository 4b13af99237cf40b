/*
 * Builds an entrance or exit from the triggering command. It looks up the boat ride by the stored
 * ID, instantiates the named prefab, places it, and assigns the ride as its attraction.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatRideEntranceExitBuilderImplementation : BlockBuilderImplementation
{
	protected override IEnumerable<BuildableObject> build()
	{
		var boatRideBuildCommand = triggeredFromCommand as BoatRideEntranceExitBuildCommand;
		var boatRide = GameController.Instance.getSerializedObject<BoatRide>(boatRideBuildCommand.boatRideID);
		var entranceExit = AssetManager.Instance.instantiatePrefab<EntranceExit>(data.referenceName);

		entranceExit.transform.position = data.position;
		entranceExit.transform.forward = data.forward;
		// The attraction is assigned before Initialize, so initialization already sees the ride.
		entranceExit.attraction = boatRide;
		entranceExit.Initialize();

		yield return entranceExit;
	}
}
