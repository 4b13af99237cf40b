/*
 * Keeps a set of terrain tiles whose serialized field is a list of row-major grid indices, and
 * builds the matching LandPatch list and coordinate sums from it on first use. The rectangle add
 * and remove walk an inclusive tile range. They skip tiles already present or absent, missing
 * patches and validator refusals, then raise OnChanged once with the tiles that changed. center
 * averages the tile coordinates and projects the result onto the terrain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProtoBuf;
using UnityEngine;

public class TerrainCollection : SerializedRawObject
{
    public delegate void OnChangedHandler(bool added, List<LandPatch> patches);
    public delegate bool TerrainAddValidator(LandPatch patch);

    public event OnChangedHandler OnChanged;

    /// <summary>
    /// Indices are decoded with the park's current xSize, so they map back to the same tiles only
    /// while xSize is unchanged.
    /// </summary>
    [Serialized] private readonly List<int> indices = new List<int>();

    /// <summary>
    /// Running sums of tile x and z, filled by the first load and kept in step by add and remove,
    /// so center can divide them by the tile count.
    /// </summary>
    private long sumX;
    private long sumZ;

    private List<LandPatch> patches;

    public int tileCount
    {
        get { return this.indices.Count; }
    }

    public Vector3 center
    {
        get
        {
            // Loading first fills the sums. Example: tiles (0,0), (2,0) and (1,3) give sums 3 and
            // 3, so the averaged point is (1, 0, 1) before projection. With no tiles, both
            // averages are NaN.
            var count = this.getOrLoadPatches().Count;
            var x = this.sumX / (float) count;
            var z = this.sumZ / (float) count;
            return GameController.Instance.park.getTerrainPointAt(new Vector3(x, 0f, z));
        }
    }
    
    private List<LandPatch> getOrLoadPatches()
    {
        if (this.patches == null)
        {
            this.patches = new List<LandPatch>();

            foreach (var index in this.indices)
            {
                int x, z;
                this.getPosition(index, out x, out z);
                
                this.patches.Add(this.getPatch(x, z));
                this.sumX += x;
                this.sumZ += z;
            }
        }
        
        return this.patches;
    }
    private int getIndex(int x, int z)
    {
        // With xSize 100, tile (3, 2) becomes 203, and getPosition turns 203 back into x 3, z 2.
        return z * GameController.Instance.park.xSize + x;
    }

    private void getPosition(int index, out int x, out int z)
    {
        var xSize = GameController.Instance.park.xSize;
        x = index % xSize;
        z = index / xSize;
    }

    private LandPatch getPatch(int x, int z)
    {
        return GameController.Instance.park.getTerrain(x, z);
    }

    private bool add(int x, int z, List<LandPatch> changedPatches, TerrainAddValidator validator)
    {
        var index = this.getIndex(x, z);
        if (this.indices.Contains(index))
        {
            return false;
        }

        var patch = this.getPatch(x, z);
        if (patch != null)
        {
            if (validator != null && !validator(patch))
            {
                return false;
            }
                
            // Loaded before the index is added, so a first-time load cannot count this tile and
            // then count it again below.
            var loadedPatches = this.getOrLoadPatches();
            this.indices.Add(index);
            loadedPatches.Add(patch);
            this.sumX += x;
            this.sumZ += z;
            changedPatches.Add(patch);
            return true;
        }

        return false;
    }

    private bool remove(int x, int z, List<LandPatch> changedPatches)
    {
        var index = this.getIndex(x, z);
        // Loaded before the index is removed, so a first-time load still holds this tile and the
        // list and sums are not reduced twice.
        var loadedPatches = this.getOrLoadPatches();
        if (this.indices.Remove(index))
        {
            var patchRemove = this.getPatch(x, z);
            
            loadedPatches.Remove(patchRemove);
            this.sumX -= x;
            this.sumZ -= z;
            changedPatches.Add(patchRemove);
            return true;
        }

        return false;
    }

    public void add(int fromX, int toX, int fromZ, int toZ, TerrainAddValidator validator = null)
    {
        var changedPatches = new List<LandPatch>();
        for (var x = fromX; x <= toX; ++x)
        {
            for (var z = fromZ; z <= toZ; ++z)
            {
                this.add(x, z, changedPatches, validator);
            }
        }

        // The event fires once per call, and only if at least one tile changed.
        if (changedPatches.Count > 0 && this.OnChanged != null)
        {
            this.OnChanged(true, changedPatches);
        }
    }

    public void remove(int fromX, int toX, int fromZ, int toZ)
    {
        var changedPatches = new List<LandPatch>();
        for (var x = fromX; x <= toX; ++x)
        {
            for (var z = fromZ; z <= toZ; ++z)
            {
                this.remove(x, z, changedPatches);
            }
        }

        if (changedPatches.Count > 0 && this.OnChanged != null)
        {
            this.OnChanged(false, changedPatches);
        }
    }

    /// <summary>
    /// Returns a list with all tiles, in no particular (possibly disjointed) order.
    /// </summary>
    public ReadOnlyCollection<LandPatch> getLandPatches()
    {
        return this.getOrLoadPatches().AsReadOnly();
    }

}
