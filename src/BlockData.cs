/*
 * Keeps every registered block of a park in two forms: a 3D array indexed by tile x, half-unit
 * height step and tile z for direct lookup, and a flat list exposed read-only for iteration.
 * addBlock and removeBlock keep the two in step, while the getBlock overloads turn positions into
 * indices and return null outside the grid. findAdjacent builds on getBlock to collect up to eight
 * blocks around a position on the same level, tagging each with its side through BlockNeighbour.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class BlockData {

    private List<Block> blockList = new List<Block>();
    /// <summary>
    /// Wraps blockList once in the constructor, so callers of getAllBlocks see later additions and
    /// removals without a new copy being made.
    /// </summary>
    private ReadOnlyCollection<Block> blockListReadOnly;
    private Block[,,] blocks;

    public BlockData(Park park) {
        // The y axis holds two slots per height unit, so a park with ySize 10 gets 20 y slots.
        blocks = new Block[park.xSize, Mathf.RoundToInt(park.ySize / 0.5f), park.zSize];
        blockListReadOnly = blockList.AsReadOnly();
    }

    public void addBlock(Block block) {
        addBlock(block, block.tilePosition.x, block.tilePosition.y, block.tilePosition.z);
    }

    public void addBlock(Block block, int x, float floatY, int z) {
        // Height is stored in 0.5 steps: floatY 1.5 maps to index 3, and 1.2 rounds to index 2.
        // There is no bounds check here, so coordinates outside the grid throw
        // IndexOutOfRangeException.
        int y = Mathf.RoundToInt(floatY / 0.5f);

        // A slot holds one block, so any occupant is killed before it is replaced.
        if(blocks[x, y, z] != null)
			blocks[x,y,z].Kill();

        blocks[x, y, z] = block;

        // The Contains check keeps the list free of duplicates when the same block is placed
        // again.
        if(!blockList.Contains(block)) {
            blockList.Add(block);
        }
    }

    public void removeBlock(Block block) {
        removeBlock(block, block.tilePosition.x, block.tilePosition.y, block.tilePosition.z);
    }

    public void removeBlock(Block block, int x, float floatY, int z) {
        // The slot is cleared only if it holds this exact block, so removing a block never evicts
        // a different one that took its place.
        if(getBlock(x, floatY, z) == block) {
            removeBlockAt(x, floatY, z);
        }
        else if(!block.dontRegisterBlock) {
            Debug.LogWarning("Trying to remove a block from a position it's not registered at! " + x + ":" + floatY + ":" + z);
        }
    }

    public void removeBlockAt(Vector3 position) {
        // x and z are floored to tile indices, while y is left for the half-step rounding in the
        // private overload.
        removeBlockAt(Mathf.FloorToInt(position.x), position.y, Mathf.FloorToInt(position.z));
    }
    private void removeBlockAt(int x, float floatY, int z) {
        int y = Mathf.RoundToInt(floatY / 0.5f);

        // The list entry goes first, before the slot is cleared; an empty slot passes null, which
        // List.Remove simply does not find.
        blockList.Remove(blocks[x, y, z]);
        blocks[x, y, z] = null;
    }
    
    /// <summary>
    /// The offsets change a copy, since Vector3 is a struct passed by value; the caller's position
    /// stays as it was.
    /// </summary>
    public Block getBlock(Vector3 position, int dx, float dy, int dz) {
        position.x += dx;
        position.y += dy;
        position.z += dz;
        return getBlock(position);
    }

    public Block getBlock(Vector3 position) {
        return getBlock(Mathf.FloorToInt(position.x), MathUtility.roundToTileY(position.y), Mathf.FloorToInt(position.z));
    }

    public Block getBlock(TileVector3 position) {
        return getBlock(position.x, position.y, position.z);
    }

    public Block getBlock(int x, float floatY, int z) {
        int y = Mathf.RoundToInt(floatY / 0.5f);

        if(!isValidPosition(x, y, z)) 
            return null;
        else 
            return blocks[x,y,z];
    }

    public ReadOnlyCollection<Block> getAllBlocks() {
        return blockListReadOnly;
    }

    public List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, bool includeDiagonal = true) {
        // Checks the four orthogonal cells first (-z, +x, +z, -x), then the diagonals if
        // requested; for a tile at (0,0) the sides come out as 0, 1, 2, 3 and then 6, 5, 7, 4.
        List<BlockNeighbour> list = new List<BlockNeighbour>(8);

        Block block = getBlock(relativeToPosition, 0, 0, -1);

        if(block != null) {
            var neighbour = new BlockNeighbour();
            neighbour.block = block;
            neighbour.calculateSide(relativeToPosition);
            list.Add(neighbour);
        }

        block = getBlock(relativeToPosition, 1, 0, 0);

        if(block != null) {
            var neighbour = new BlockNeighbour();
            neighbour.block = block;
            neighbour.calculateSide(relativeToPosition);
            list.Add(neighbour);
        }

        block = getBlock(relativeToPosition, 0, 0, 1);

        if(block != null) {
            var neighbour = new BlockNeighbour();
            neighbour.block = block;
            neighbour.calculateSide(relativeToPosition);
            list.Add(neighbour);
        }

        block = getBlock(relativeToPosition, -1, 0, 0);
        if(block != null) {
            var neighbour = new BlockNeighbour();
            neighbour.block = block;
            neighbour.calculateSide(relativeToPosition);
            list.Add(neighbour);
        }

        if(includeDiagonal) {
            block = getBlock(relativeToPosition, 1, 0, 1);
            if(block != null) {
                var neighbour = new BlockNeighbour();
                neighbour.block = block;
                neighbour.calculateSide(relativeToPosition);
                list.Add(neighbour);
            }

            block = getBlock(relativeToPosition, 1, 0, -1);
            if(block != null) {
                var neighbour = new BlockNeighbour();
                neighbour.block = block;
                neighbour.calculateSide(relativeToPosition);
                list.Add(neighbour);
            }

            block = getBlock(relativeToPosition, -1, 0, 1);
            if(block != null) {
                var neighbour = new BlockNeighbour();
                neighbour.block = block;
                neighbour.calculateSide(relativeToPosition);
                list.Add(neighbour);
            }

            block = getBlock(relativeToPosition, -1, 0, -1);
            if(block != null) {
                var neighbour = new BlockNeighbour();
                neighbour.block = block;
                neighbour.calculateSide(relativeToPosition);
                list.Add(neighbour);
            }
        }

        return list;
    }

    private bool isValidPosition(int x, int y, int z) {
        return x >= 0 && x < blocks.GetLength(0) && y >= 0 && y < blocks.GetLength(1) && z >= 0 && z < blocks.GetLength(2);
    }
}
