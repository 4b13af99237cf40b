using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks a guest from their ride seat to the station exit, then rates the attraction.
/// </summary>
public class WalkToAttractionExitBehaviour : TreeBehaviour {
	[System.NonSerialized, SerializedReference]
	public StationController stationController;

	[System.NonSerialized, SerializedReference]
	public Seat fromSeat;

	protected override BehaviourTree.Node setupTree() {
		return new BehaviourTree.Sequence(
			new RandomDelayAction(0.1f, 0.5f), // start rides at different times
			new FollowWaypointPathAction("path", 0.15f),
			new RateAttractionAction("attraction"));
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
		// Each missing piece aborts before base setup so Initialize never runs with a null
		// station, attraction or exit.
		if (stationController == null) {
			Debug.LogWarning("No StationController assigned!");
			person.teleportToValidPosition();
			return;
		}

		if (!stationController.getAttraction().exists()) {
			Debug.LogWarning("StationController has no Attraction assigned!");
			person.teleportToValidPosition();
			return;
		}

		if (!stationController.getExit().exists()) {
			Debug.LogWarning("StationController has no Exit assigned!");
			person.teleportToValidPosition();
			return;
		}

		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
		base.Initialize(isDeserialized, serializationContext);
		
		Attraction attraction = stationController.getAttraction();
		// Registered even on restore; onChangeAwayFromThisBehaviour removes the guest again.
		attraction.addGuestOnRide((Guest)person);
		
		
		// clean up path: no changes when deserializing from multiplayer & we got valid values (no overwriting)
		if(!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) { // generate mp data for server
			List<Vector3> path = attraction.getPathFromSeatToExit(fromSeat, stationController.getExit());
			
			// when deserialized: update path by setting it up. if not, keep the path out of the serialization as upon deserializing someone in mp the path might have been generated at the wrong time and be already outdated!
			// not updating the path when deserializing would lead to including random junk-ass paths that would contain weird vectors (i.e. Infinity steps) leading to problems when using the behvaiour.
			if(isDeserialized) { // update path
				// Only a restored non-multiplayer path is cleaned for the person's current
				// position.
				PathfindingWaypoints.cleanup(path, person);
			}
			
			dataContext.set("path", path);
			dataContext.set("attraction", attraction);
		}
	}

	public override void onChangeAwayFromThisBehaviour() {
		base.onChangeAwayFromThisBehaviour();

		(person as Guest).setPukeCountdown();

		if (stationController != null) {
			person.experienceLog.addExperience(new LeftAttractionExperience(person.interpolatedPosition, stationController));
			
			Attraction attraction = stationController.getAttraction();
			// Removal is skipped when the attraction no longer exists.
			if (attraction.exists()) {
				stationController.getAttraction().removeGuestOnRide((Guest)person);
				attraction.onGuestLeft((Guest)person);
			}
		}
	}

	public override float getMinWalkingSpeed() {
		// Guests leave a ride at least 1.75 times the base minimum speed.
		return base.getMinWalkingSpeed() * 1.75f;
	}

	public override string getDescription() {
		return I18N.GetString("Leaving {0}", stationController.getAttraction().getCustomizedColorizedName());
	}
}
