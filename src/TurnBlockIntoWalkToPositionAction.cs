/*
 * Turns a block into a randomized walk target and writes it to outPosition in the data context.
 * retrieveBlock supplies the block and is virtual, so subclasses can find it another way. The
 * target is spread along the axis of approach, kept near the block's center on the other axis,
 * then adjusted by the block. run fails when no block exists.
 */
using BehaviourTree;
using UnityEngine;

public class TurnBlockIntoWalkToPositionAction : Node
{
	private string inBlock;
	private string outPosition;

	protected Person person
	{
		get;
		private set;
	}

	/// <summary>
	/// Leaves inBlock unset; meant only for subclasses that override retrieveBlock.
	/// </summary>
	protected TurnBlockIntoWalkToPositionAction(string outPosition)
	{
		this.outPosition = outPosition;
	}

	public TurnBlockIntoWalkToPositionAction(string inBlock, string outPosition) : this(outPosition)
	{
		this.inBlock = inBlock;
	}

	public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		person = dataContext.person;
	}

	protected virtual Block retrieveBlock(DataContext dataContext)
	{
		return dataContext.get<Block>(inBlock);
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		Block block = retrieveBlock(dataContext);
		if (!SerializedMonoBehaviour.exists(block))
		{
			return Result.FAILED;
		}

        // Get the direction from the current block to this side block
        Vector3 directionToSide;
        if (SerializedMonoBehaviour.exists(person.currentBlock))
        {
            directionToSide = block.centerPosition - person.currentBlock.centerPosition;
        }
        else
        {
            // With no current block, the direction is the opposite of the person's facing.
            directionToSide = -person.ownForward;
        }
        // Flattened so only the horizontal axes decide the branch below.
        directionToSide.y = 0;
        directionToSide.Normalize();

        Vector3 walkPos = block.tilePosition;
		if (block == person.currentBlock)
		{
			walkPos.x += RandomGenerator.Instance()
				.Range(block.getMinWalkRange(), block.getMaxWalkRange());
			walkPos.z += RandomGenerator.Instance()
				.Range(block.getMinWalkRange(), block.getMaxWalkRange());
		}
		else if (Mathf.Abs(directionToSide.x) > 0.1f)
		{
			walkPos.x += RandomGenerator.Instance()
				.Range(block.getMinWalkRange(), block.getMaxWalkRange());
            walkPos.z = block.centerPosition.z + RandomGenerator.Instance().Range(-0.1f, 0.1f);
        }
		else // Z axis
		{
			walkPos.z += RandomGenerator.Instance()
				.Range(block.getMinWalkRange(), block.getMaxWalkRange());
            walkPos.x = block.centerPosition.x + RandomGenerator.Instance().Range(-0.1f, 0.1f);
        }

		walkPos = block.makeValidWalkToPosition(person.currentPosition, walkPos);

		dataContext.set(outPosition, walkPos);

		// If this block has doors, push it to the queue to be notified that this person has entered this block.
		if (block.hasDoors)
		{
			// Passes both the block being left and the block being entered.
			ExecuteOnMainThread.add<ActionNotifyDoors>().set(person.currentBlock, block, person);
		}

		return Result.SUCCESS;
	}
}
