/*
 * Sends an employee to a free training slot. The tree paths to the room entrance, follows the
 * path, then follows a waypoint path inside the room to within 0.15 of the slot. The slot is
 * reserved in Initialize and released when the person changes away while the room exists. On
 * success, TrainingBehaviour receives the room and the slot index.
 */
using UnityEngine.Events;

public class WalkToTrainingRoomBehaviour : TreeBehaviour
{
	[SerializedReference]
	public TrainingRoom trainingRoom;

	[Serialized]
	private int trainingSlotIndex;

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("trainingRoomPosition", "path", true),
			new FollowBlockPathAction("path"),
			new FollowWaypointPathAction("pathInRoom", 0.15f, false)
		});
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!SerializedMonoBehaviour.exists(this.trainingRoom))
		{
			this.onFailed();
			return;
		}
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			// A negative index means no slot is free, and the behaviour fails before reserving
			// anything.
			this.trainingSlotIndex = this.trainingRoom.getAvailableTrainingSlotIndex();
			if (this.trainingSlotIndex < 0)
			{
				this.onFailed();
				return;
			}
			this.dataContext.set("trainingRoomPosition", this.trainingRoom.entrance.centerPosition);
			// The inside path runs from the waypoint nearest the entrance to the waypoint nearest
			// the slot's position.
			this.dataContext.set("pathInRoom", PathfindingWaypoints.Instance.findPath(this.trainingRoom.waypoints, this.trainingRoom.waypoints.getClosestWaypointTo(this.trainingRoom.entrance.centerPosition, true), this.trainingRoom.waypoints.getClosestWaypointTo(this.trainingRoom.getPositionForTrainingSlot(this.trainingSlotIndex), true), true));
		}
		// This also runs on a multiplayer restore, where the index comes from serialized data
		// rather than from the choice above.
		this.trainingRoom.reserveTrainingSlotIndex(this.trainingSlotIndex, this.person as Employee);
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		if (SerializedMonoBehaviour.exists(this.trainingRoom))
		{
			this.trainingRoom.releaseTrainingSlotIndex(this.trainingSlotIndex, this.person as Employee);
		}
		base.onChangeAwayFromThisBehaviour();
	}

	protected override void onFinished()
	{
		TrainingBehaviour behaviour = this.person.getBehaviour<TrainingBehaviour>();
		behaviour.trainingRoom = this.trainingRoom;
		behaviour.trainingSlotIndex = this.trainingSlotIndex;
		this.person.changeBehaviour(behaviour, false);
	}

	protected override void onFailed()
	{
		base.onFailed();
		if (SerializedMonoBehaviour.exists(this.trainingRoom))
		{
			this.person.think(new Thought(GlobalStrings.getCantReachString(this.trainingRoom.getCustomizedName()), Thought.Emotion.NEUTRAL, this.trainingRoom));
		}
		// Applied after the base switch to roaming; this blocks heading to a training room for
		// 180.
		this.person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_TRAININGROOM, 180);
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, new UnityAction(this.panToTrainingRoom))
		};
		return status;
	}

	private void panToTrainingRoom()
	{
		this.gameController.cameraController.panTo(this.trainingRoom.entrance.centerPosition, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Heading for {0}", new object[]
		{
			this.trainingRoom.getCustomizedName()
		});
	}
}
