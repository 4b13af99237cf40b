/*
 * Executes a boat ride build: it instantiates the prefab named in the command data, places and
 * orients it, initializes it, and yields it as the single built object.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatRideBuilderImplementation : BuilderImplementation<BoatRideBuildCommand.Data>
{
	protected override GameObject getDefaultSpawnParticles()
	{
		return AssetManager.Instance.plopParticlesGO;
	}

	protected override IEnumerable<BuildableObject> build()
	{
		var boatRide = AssetManager.Instance.instantiatePrefab<BoatRide>(data.referenceName);
		boatRide.transform.position = data.position;
		boatRide.transform.forward = data.forward;
		boatRide.Initialize();

		// The info window opens only for the local player's own command, and not when a recorded
		// command is replayed.
		if (triggeredFromCommand.isOwnCommand && !triggeredFromCommand.isReplayCommand)
		{
			boatRide.onOpenInfoWindow();
		}

		yield return boatRide;
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}
}
