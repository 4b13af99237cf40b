/// <summary>
/// Used when a person is off the path network: first finishes any fall, then keeps walking to
/// terrain positions forever.
/// </summary>
public class TerrainTraversalBehaviour : TreeBehaviour
{
	[Serialized]
	private float lostTimer;

	[Serialized]
	private bool isFalling;

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FallingAction().withRunningHandler(new BehaviourTree.Node.OnRunningHandler(this.onFalling)),
			new BehaviourTree.Loop(new BehaviourTree.Node[]
			{
				new DecideNextWalkToTerrainPositionAction("position"),
				new WalkToPositionAction("position", true)
			})
		});
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
		// State is cleared only for new starts, so a multiplayer load keeps its falling and
		// lost-timer state.
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			this.lostTimer = 0f;
			this.isFalling = false;
			this.person.onMoved();
		}
	}

	private void onFalling()
	{
		this.isFalling = true;
	}

	public override void tick(float deltaTime)
	{
		// A person falling onto a trash chute platform is switched straight to ChuteShootBehaviour
		// instead of landing.
		if (this.isFalling)
		{
			Block block = GameController.Instance.park.blockData.getBlock(this.person.currentPosition);
			UtilityBuildingPlatform utilityBuildingPlatform;
			if ((utilityBuildingPlatform = (block as UtilityBuildingPlatform)) != null && utilityBuildingPlatform.utilityBuilding is TrashChute)
			{
				this.person.instantlyChangeBehaviour<ChuteShootBehaviour>();
				return;
			}
		}
		base.tick(deltaTime);
		this.lostTimer += deltaTime;
		// Every 180 seconds of wandering the person says they are lost, then the timer starts
		// over.
		if (this.lostTimer > 180f)
		{
			this.person.think(new Thought(I18N.GetString("I'm lost!"), Thought.Emotion.SAD, this.gameController.park));
			this.lostTimer = 0f;
		}
	}

	protected override void onFailed()
	{
		base.onFailed();
		// Triggers the new-block listeners so another behaviour can take over from the current
		// block.
		this.person.triggerOnReachedNewBlockListeners();
	}

	public override bool canBeInterrupted()
	{
		return true;
	}

	public override string getDescription()
	{
		return I18N.GetString("Wandering around");
	}
}
