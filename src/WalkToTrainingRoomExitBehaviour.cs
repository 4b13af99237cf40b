/// <summary>
/// Walks a person out of the training room they are standing in. Initialize fails unless the
/// current block is a platform whose building is a TrainingRoom. It then stores a waypoint path
/// from the point nearest the person to the point nearest the entrance, and the tree follows it
/// within 0.15. The room is looked up again on each Initialize.
/// </summary>
public class WalkToTrainingRoomExitBehaviour : TreeBehaviour
{
	private TrainingRoom trainingRoom;

	protected override BehaviourTree.Node setupTree()
	{
		return new FollowWaypointPathAction("pathInRoom", 0.15f, false);
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		UtilityBuildingPlatform utilityBuildingPlatform = this.person.currentBlock as UtilityBuildingPlatform;
		if (!SerializedMonoBehaviour.exists(utilityBuildingPlatform))
		{
			this.onFailed();
			return;
		}
		this.trainingRoom = (utilityBuildingPlatform.utilityBuilding as TrainingRoom);
		if (!SerializedMonoBehaviour.exists(this.trainingRoom))
		{
			this.onFailed();
			return;
		}
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			this.dataContext.set("pathInRoom", PathfindingWaypoints.Instance.findPath(this.trainingRoom.waypoints, this.trainingRoom.waypoints.getClosestWaypointTo(this.person.currentPosition, true), this.trainingRoom.waypoints.getClosestWaypointTo(this.trainingRoom.entrance.centerPosition, true), true));
		}
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, new UnityEngine.Events.UnityAction(this.panToTrainingRoom))
		};
		return status;
	}

	private void panToTrainingRoom()
	{
		this.gameController.cameraController.panTo(this.trainingRoom.entrance.centerPosition, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Training");
	}
}
