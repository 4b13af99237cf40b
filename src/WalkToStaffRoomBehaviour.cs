/*
 * Sends a person to a staff room. The tree paths to the entrance, follows the path, then steps to
 * a point inside the room within 0.1. On success the room's served count rises and
 * TakeBreakBehaviour takes over with the same room. On failure the person roams, gets a "can't
 * reach" thought if the room still exists, and a 120 cooldown on going to the staff room is set.
 */
using UnityEngine.Events;

public class WalkToStaffRoomBehaviour : TreeBehaviour
{
	[SerializedReference]
	public StaffRoom staffRoom;

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("staffRoomPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("staffRoomInsidePosition", 0.1f, false)
		});
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		// A missing room fails before any keys are set, so the tree never runs with empty targets.
		if (!SerializedMonoBehaviour.exists(this.staffRoom))
		{
			this.onFailed();
			return;
		}
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			this.dataContext.set("staffRoomPosition", this.staffRoom.entrance.centerPosition);
			// The inside point is one unit back from the entrance along its forward axis: center
			// (5,0,5) with forward (0,0,1) gives (5,0,4).
			this.dataContext.set("staffRoomInsidePosition", this.staffRoom.entrance.centerPosition - this.staffRoom.entrance.cachedTransform.forward);
		}
	}

	protected override void onFinished()
	{
		this.staffRoom.increaseStaffServedCount();
		TakeBreakBehaviour behaviour = this.person.getBehaviour<TakeBreakBehaviour>();
		behaviour.staffRoom = this.staffRoom;
		// The break behaviour gets the room before the switch, so it starts with its target
		// already set.
		this.person.changeBehaviour(behaviour, false);
	}

	protected override void onFailed()
	{
		base.onFailed();
		if (SerializedMonoBehaviour.exists(this.staffRoom))
		{
			this.person.think(new Thought(GlobalStrings.getCantReachString(this.staffRoom.getCustomizedName()), Thought.Emotion.NEUTRAL, this.staffRoom));
		}
		this.person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_STAFFROOM, 120);
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, new UnityAction(this.panToStaffRoom))
		};
		return status;
	}

	private void panToStaffRoom()
	{
		this.gameController.cameraController.panTo(this.staffRoom.entrance.centerPosition, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Heading for {0}", new object[]
		{
			this.staffRoom.getCustomizedName()
		});
	}
}
