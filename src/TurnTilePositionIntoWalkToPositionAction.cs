/*
 * Uses the same walk-target logic as its base, but looks the block up from a tile position in the
 * data context. If no block exists at that tile, the base run returns FAILED.
 */
using BehaviourTree;

public class TurnTilePositionIntoWalkToPositionAction : TurnBlockIntoWalkToPositionAction
{
	private string inTilePosition;

	public TurnTilePositionIntoWalkToPositionAction(string inTilePosition, string outPosition) : base(outPosition)
	{
		this.inTilePosition = inTilePosition;
	}

	protected override Block retrieveBlock(DataContext dataContext)
	{
		TileVector3 targetTile = dataContext.get<TileVector3>(inTilePosition);
		return GameController.Instance.park.blockData.getBlock(targetTile);
	}
}
