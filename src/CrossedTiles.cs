/*
 * Records which map tiles a structure covers, in local coordinates, with the height range sampled
 * on each tile. CrossedTiles owns the tiles and supplies the X/Z/Y offsets that turn local values
 * into world values, so a tile must pass through addCrossedTile before its world getters work.
 * Lookups hash tile coordinates into a dictionary of visible tiles and a set of all tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CrossedTileInfo
{
    /// <summary>
    /// CrossedTileInfo position in local coordinates
    /// </summary>
    int x, z;

    /// <summary>
    /// False if the tile is crossed and also visible as such
    /// </summary>
    public bool hidden;

    /// <summary>
    /// The CrossedTiles object this tile belongs to. Needed for offset in case of
    /// bridges.
    /// </summary>
    public CrossedTiles crossedTiles;

    /// <summary>
    /// These start inverted, with min above max, so the first sample sets both bounds; until then
    /// the getters return these extremes plus offsetY.
    /// </summary>
    float minYOnRails = Single.MaxValue;
    float maxYOnRails = Single.MinValue;

    public float minY {
        get; private set;
    } = Single.MaxValue;

    public float maxY {
        get; private set;
    } = Single.MinValue;

    public CrossedTileInfo(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public void sampleYOnRails(float ySample)
    {
        minYOnRails = Mathf.Min(minYOnRails, ySample);
        maxYOnRails = Mathf.Max(maxYOnRails, ySample);
    }

    public void sampleY(float ySample)
    {
        minY = Mathf.Min(minY, ySample);
        maxY = Mathf.Max(maxY, ySample);
    }

    public void copyTo (CrossedTileInfo copyTo)
    {
        copyTo.x = x;
        copyTo.z = z;
        copyTo.minYOnRails = minYOnRails;
        copyTo.maxYOnRails = maxYOnRails;
        copyTo.minY = minY;
        copyTo.maxY = maxY;
        copyTo.hidden = hidden;
    }

    /// <summary>
    /// Flattens a tile into one row-major int using the park width; e.g. with xSize 50, tile (3, 2)
    /// gives 50*2 + 3 = 103. Callers pass local coordinates.
    /// </summary>
    public static int getTileHash(int tileX, int tileZ)
    {
        return GameController.Instance.park.xSize * tileZ + tileX;
    }

    public int getWorldX()
    {
        return x + crossedTiles.offsetX;
    }

    public int getWorldZ()
    {
        return z + crossedTiles.offsetZ;
    }
    public int getLocalX()
    {
        return x;
    }

    public int getLocalZ()
    {
        return z;
    }

    /// <summary>
    /// Stored heights are relative; the owner's offsetY is added on each read, so changing offsetY
    /// moves every tile at once.
    /// </summary>
    public float getMaxY()
    {
        return maxY + crossedTiles.offsetY;
    }

    public float getMinY()
    {
        return minY + crossedTiles.offsetY;
    }

    public float getMinYOnRails()
    {
        return minYOnRails + crossedTiles.offsetY;
    }

    public float getMaxYOnRails()
    {
        return maxYOnRails + crossedTiles.offsetY;
    }
}

public class CrossedTiles
{
    public int offsetX;
    public int offsetZ;

    public float offsetY;
    public float rotationY;

    /// <summary>
    /// Despite its name, this list receives every added tile, hidden or not; crossedTilesInfo gets
    /// only the visible ones.
    /// </summary>
    public List<CrossedTileInfo> hiddenCrossedTilesInfo = new List<CrossedTileInfo>();
    public List<CrossedTileInfo> crossedTilesInfo = new List<CrossedTileInfo>();

    Dictionary<int, int> visibleCrossedTilesCache = new Dictionary<int, int>();
    HashSet<int> hiddenCrossedTilesCache = new HashSet<int>();

    /// <summary>
    /// Links the tile to this owner and indexes it by its local hash. Adding a visible tile whose
    /// hash is already present makes Dictionary.Add throw; a repeated hidden tile is ignored by the
    /// set but still appended to the list.
    /// </summary>
    public void addCrossedTile(CrossedTileInfo crossedTileInfo)
    {
        crossedTileInfo.crossedTiles = this;
        var tileHash = CrossedTileInfo.getTileHash(crossedTileInfo.getLocalX(), crossedTileInfo.getLocalZ());
        if (!crossedTileInfo.hidden) {
            crossedTilesInfo.Add(crossedTileInfo);
            visibleCrossedTilesCache.Add(tileHash, crossedTilesInfo.Count - 1);
        }

        hiddenCrossedTilesInfo.Add(crossedTileInfo);
        hiddenCrossedTilesCache.Add(tileHash);
    }

    public bool isCrossed(int worldX, int worldZ)
    {
        return visibleCrossedTilesCache.ContainsKey(CrossedTileInfo.getTileHash(worldX - offsetX, worldZ - offsetZ));
    }

    public bool isCrossedLocal(int x, int z)
    {
        return visibleCrossedTilesCache.ContainsKey(CrossedTileInfo.getTileHash(x,z));
    }
    public bool isCrossedLocalIncludingHidden(int localX, int localZ)
    {
        return hiddenCrossedTilesCache.Contains(CrossedTileInfo.getTileHash(localX,localZ));
    }

    /// <summary>
    /// Throws KeyNotFoundException unless the tile is a visible crossed tile, so check isCrossed
    /// first.
    /// </summary>
    public CrossedTileInfo getCrossedTile(int worldX, int worldZ)
    {
        return crossedTilesInfo[visibleCrossedTilesCache[CrossedTileInfo.getTileHash(worldX - offsetX, worldZ - offsetZ)]];
    }

    /// <summary>
    /// Bitmask of neighbours that belong to this structure, hidden tiles included: 1 for x-1, 2 for
    /// z-1, 4 for x+1, 8 for z+1. E.g. neighbours at x-1 and z+1 give 1 + 8 = 9.
    /// </summary>
    public int getCrossedSides(int worldTileX, int worldTileZ)
    {
        int x = worldTileX - this.offsetX;
        int z = worldTileZ - this.offsetZ;
        int sides = 0;

        if (isCrossedLocalIncludingHidden(x - 1, z)) {
            sides += 1;
        }
        if (isCrossedLocalIncludingHidden(x + 1, z)) {
            sides += 4;
        }
        if (isCrossedLocalIncludingHidden(x, z - 1)) {
            sides += 2;
        }
        if (isCrossedLocalIncludingHidden(x, z + 1)) {
            sides += 8;
        }
        return sides;
    }
}
