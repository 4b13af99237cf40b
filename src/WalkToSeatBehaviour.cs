using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks a guest from the station entrance to a reserved seat, then hands over to
/// OnAttractionBehaviour.
/// </summary>
public class WalkToSeatBehaviour : TreeBehaviour {
	private StationController __stationController;

	[SerializedReference] // cant incluce inside serialization context (causes major issues when loading stations of attractions from another park that is not already loaded)
	public StationController StationController {
		get { return __stationController; }
		set {
			__stationController = value;
		}
	}

	private Seat __seat;

	[SerializedReference]
	public Seat Seat {
		get { return __seat; }
		set {
			__seat = value;
			if (__seat != null) {
				// Assigning a seat reserves it at once; onChangeAwayFromThisBehaviour frees it
				// unless someone sits on it.
				__seat.reserve();
			}
		}
	}

	protected override BehaviourTree.Node setupTree() {
		return new FollowWaypointPathAction("path", 0.15f);
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
		if (StationController == null) {
			Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - No StationController assigned!");
			person.teleportToValidPosition();
			return;
		}

		// Failures place the guest at the exit when it exists, else at any valid position.
		if (!StationController.getAttraction().exists()) {
			Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - StationController has no Attraction assigned!");
			if (StationController.getExit().exists())
				person.teleportToPosition(StationController.getExit().centerPosition);
			else
				person.teleportToValidPosition();
			return;
		}

		if (!StationController.getEntrance().exists()) {
			Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - StationController has no Entrance assigned!");
			if (StationController.getExit().exists())
				person.teleportToPosition(StationController.getExit().centerPosition);
			else
				person.teleportToValidPosition();
			return;
		}

		if (Seat == null) {
			Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - No seat assigned!");
			if (StationController.getExit().exists())
				person.teleportToPosition(StationController.getExit().centerPosition);
			else
				person.teleportToValidPosition();
			return;
		}

		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
		base.Initialize(isDeserialized, serializationContext);

		Attraction attraction = StationController.getAttraction();

		// Entry experience and onGuestEntered fire only on a fresh start, never on restore, so
		// they are not counted twice.
		if (!isDeserialized) {
			Guest guest = (Guest)person;
			
			// experiences have to happen when boarding as this code is shared for attraction & surveys!
			guest.experienceLog.addExperience(new EnteredAttractionExperience(person.interpolatedPosition, StationController));
			attraction.onGuestEntered(guest);
		}
		
		// Runs on restore too, so the guest is counted on the ride after loading.
		attraction.addGuestOnRide((Guest)person);
		
		// A multiplayer restore keeps the synced path untouched.
		if(!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) { // generate mp data for server
			List<Vector3> path = attraction.getPathFromEntranceToSeat(StationController.getEntrance(), Seat);
			
			// when deserialized: update path by setting it up. if not, keep the path out of the serialization as upon deserializing someone in mp the path might have been generated at the wrong time and be already outdated!
			// not updating the path when deserializing would lead to including random junk-ass paths that would contain weird vectors (i.e. Infinity steps) leading to problems when using the behvaiour.
			if(isDeserialized) { // update path
				PathfindingWaypoints.cleanup(path, person);
			}
			
			dataContext.set("path", path);
		}
	}

	protected override void onFinished() {
		// Sitting first marks the seat occupied, so the change-away check does not free it.
		person.sitDownOn(Seat);

		// no need to save it in the dataContext as this class has a reference to the StationController so we can rebuild the 'later' behaviour from the 'previous' one
		// no need to mark return for multiplayer either, as once the behvaiour is over it ends and a new one is chosen on the server
		OnAttractionBehaviour nextBehaviour = person.getBehaviour<OnAttractionBehaviour>();
		nextBehaviour.attraction = StationController.getAttraction();
		person.changeBehaviour(nextBehaviour, false);
	}

	public override void onChangeAwayFromThisBehaviour() {
		base.onChangeAwayFromThisBehaviour();
		// A seat still reserved but unoccupied is released when the guest never sat down.
		if (Seat != null && !Seat.occupiedByPerson.exists())
			Seat.beFreed();
	}

	public override float getMinWalkingSpeed() {
		return base.getMinWalkingSpeed() * 1.75f;
	}

	public override string getDescription() {
		return I18N.GetString("Entering {0}", StationController.getAttraction().getCustomizedColorizedName());
	}
}
