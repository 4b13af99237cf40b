/*
 * Holds one block found next to a position, together with the side it lies on, worked out from the
 * block's own tile position.
 */
using UnityEngine;

public class BlockNeighbour {

	public int side = -1;
	public Block block;
	public int sideBit;
	
	public void calculateSide(Vector3 relativeTo) {
		side = BlockHelper.calculateSideOtherTileIsOn(Mathf.FloorToInt(relativeTo.x), Mathf.FloorToInt(relativeTo.z), block.tilePosition.x, block.tilePosition.z);

		// Diagonal neighbours keep their bit, e.g. side 6 gives sideBit 64, but side is reset to
		// -1; a block on the same tile leaves sideBit at 0.
		if(side >= 0)
			sideBit = 1 << side; //it is a 2^side. meaning its a bit
		
		if(BlockHelper.isDiagonal(this.side))
			this.side = -1;
	}
}
