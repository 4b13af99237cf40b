/*
 * Walks the person back toward the block they came from. It uses previousBlock, or, if that no
 * longer exists, the block one step behind along ownForward. It fails when the current block is
 * not connected to that target, and otherwise stores it as "block" for the tree, which turns it
 * into a position and walks there.
 */
using System;

public class TurnAroundBehaviour : TreeBehaviour
{
	[NonSerialized]
	[Serialized]
	private Block walkToBlock;

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new TurnBlockIntoWalkToPositionAction("block", "position"),
			new WalkToPositionAction("position", false)
		});
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!isDeserialized)
		{
			this.walkToBlock = this.person.previousBlock;
			if (!SerializedMonoBehaviour.exists(this.walkToBlock))
			{
				this.walkToBlock = this.gameController.park.blockData.getBlock(this.person.currentPosition - this.person.ownForward);
			}
			if (SerializedMonoBehaviour.exists(this.person.currentBlock) && !this.person.currentBlock.isConnectedTo(this.walkToBlock))
			{
				this.onFailed();
				return;
			}
		}
		// On the failure path above this is skipped, because onFailed has already switched away.
		this.dataContext.set("block", this.walkToBlock);
	}

	public override string getDescription()
	{
		return I18N.GetString("Wandering around");
	}
}
