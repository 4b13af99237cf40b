/*
 * Builds the ground tile under a flat ride and keeps it in the park's visibility grid. When
 * decorators spawn, it picks a tile mesh from a bitmask, restyles it to match the station exit's
 * path style, adds fences on sides whose bit is clear, and queues the object for batching.
 * Initialize registers non-preview platforms with the visibility grid and onKill removes them.
 * getVoxelizeInstruction supplies fixed solid cells for the grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatRidePlatform : AttractionPlatform, IVisibilityGridEntry
{
    public bool hasTiles = true;

    public bool hasFences = true;

    /// <summary>
    /// Stays null until the first non-blueprint spawnFences; it holds the fence instances so a
    /// later call can destroy them.
    /// </summary>
    private List<GameObject> fences;

    public GameObject tile
    {
        get; protected set;
    }

    public StationController stationController
    {
        get; set;
    }

    public VisibilityGridEntryData visibilityGridData
    {
        get; set;
    }

    public override void Initialize()
    {
        base.Initialize();

        // Platforms already killed are not registered.
        if (!isPreview && !hasBeenKilled)
        {
            gameController.park.visibilityGrid.add(this);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (!isPreview)
        {
            gameController.park.visibilityGrid.remove(this);
        }
    }

    protected override void Reset ()
    {
        base.Reset();
        platformHeight = 0.0f;
    }

    protected override void spawnDecorators ()
    {
        base.spawnDecorators();

        spawnCorrectTile();

        spawnFences();

        if (!isPreview)
            RuntimeBatcher.Instance.addToBatchQueue(this.gameObject);
    }

    /// <summary>
    /// Old fences are always destroyed first, so repeated calls do not stack them, and blueprints
    /// end up with none. A bitmask of 5 (bits 0 and 2 set) spawns fences only on sides 1 and 3.
    /// </summary>
    public void spawnFences()
    {
        if (!hasFences)
            return;

        if (fences != null)
        {
            foreach (var fence in fences)
            {
                DestroyPart(fence);
            }
            fences.Clear();
        }
        
        if (isBlueprint) return;
        
        if (fences == null)
        {
            fences = new List<GameObject>();
        }
        
        int mappingBitmask = getTileMappingBitmask();
        
        // NegY side
        if ((mappingBitmask & 1 << 0) <= 0) 
            spawnFenceAt(0, -1, 0);
        
        // posX side
        if ((mappingBitmask & 1 << 1) <= 0)
            spawnFenceAt(1, 0, 1);
        
        // posY side
        if ((mappingBitmask & 1 << 2) <= 0)
            spawnFenceAt(0, 1, 2);
        
        // negX side
        if ((mappingBitmask & 1 << 3) <= 0)
            spawnFenceAt(-1, 0, 3);
        
    }

    /// <summary>
    /// Nothing spawns if the ride disables fences, if no fence style or prefab is found, or if any
    /// wall on this side removes handrails and might block at the side's center height. Otherwise
    /// the fence is placed on the side at a top height of 0.4875.
    /// </summary>
    protected virtual void spawnFenceAt(int dx, int dz, int side)
    {
        var attractionStyleFenceStyle = ((FlatRide)attraction).fenceStyle;
        if (((FlatRide) attraction).disableFences)
        {
            return;
        }
        RideFenceStyle rideFenceStyle = ScriptableSingleton<AssetManager>.Instance.rideFenceStyles.getRideFenceStyle(attractionStyleFenceStyle);
        if (rideFenceStyle == null || rideFenceStyle.fenceGO == null)
        {
            return;
        }
        List<Wall> wallsForSide = gameController.park.walls.getWallsForSide(tilePosition.x, tilePosition.z, side);
        if (wallsForSide.Count > 0)
        {
            float y = this.getSideCenterPosition(side).y;
            foreach (Wall wall in wallsForSide)
            {
                if (wall.removeAdjacentHandrails && wall.mightBlockAtHeight(y))
                {
                    return;
                }
            }
        }
        GameObject gameObject = Object.Instantiate(rideFenceStyle.fenceGO);
        this.setTopSidePosition(gameObject, 0.4875f, side);
        this.fences.Add(gameObject);
    }

    /// <summary>
    /// An existing tile object is reused, so respawning swaps its mesh instead of creating another.
    /// The mesh, shadow mode and material are copied from the mapper's prototype. mirrorStyle then
    /// replaces the material.
    /// </summary>
    protected virtual void spawnCorrectTile ()
    {
        if(!hasTiles)
            return;
        
        int mappingBitmask = getTileMappingBitmask();
        MeshRenderer renderer;
        MeshFilter meshFilter;
        
        if (tile == null)
        {
            tile = new GameObject("Tile");
            renderer = tile.AddComponent<MeshRenderer>();
            meshFilter = tile.AddComponent<MeshFilter>();
        }
        else
        {
            renderer = tile.GetComponent<MeshRenderer>();
            meshFilter = tile.GetComponent<MeshFilter>();
        }
        
        GameObject tileForMapping = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.getTileFor(mappingBitmask);
        meshFilter.sharedMesh = tileForMapping.GetComponent<MeshFilter>().sharedMesh;
        renderer.shadowCastingMode = tileForMapping.GetComponent<MeshRenderer>().shadowCastingMode;
        renderer.sharedMaterial = tileForMapping.GetComponent<MeshRenderer>().sharedMaterial;
        tile.transform.parent = this.transform;
        // Lifts the tile 0.004 units above the platform origin.
        tile.transform.localPosition = new Vector3(0.0f, 0.004f, 0.0f);
        tile.transform.forward = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.getTileForwardFor(mappingBitmask);
        
        mirrorStyle();
    }

    /// <summary>
    /// Starts from the default path style and its colors. If the station's exit exists with a
    /// mirrored style, that style is used, and the colors come from the exit tile's CustomColors
    /// when it has one. Without a stationController, the mapper material stays.
    /// </summary>
    public void mirrorStyle()
    {
        if (tile == null || stationController == null)
            return;
        
        PathStyle pathStyle = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(null);
        Color[] colors = pathStyle.customColors;
        
        Exit exit = stationController.getExit();
        if (SerializedMonoBehaviour.exists(exit) && exit.mirroredStyle != null)
        {
            pathStyle = exit.mirroredStyle;
            CustomColors customColors = exit.tile.GetComponent<CustomColors>();
            if (customColors != null)
                colors = customColors.getColors();
        }

        tile.GetComponent<MeshRenderer>().sharedMaterial = pathStyle.material;
        
        // With no colors, any CustomColors already on the tile keeps its previous colors.
        if (colors != null && colors.Length > 0)
        {
            CustomColors tileColors = tile.GetComponent<CustomColors>();
            if (tileColors == null)
                tileColors = tile.AddComponent<CustomColors>();
            tileColors.setColors(colors, false);
        }
    }

    public override StationController getStationController()
    {
        return this.stationController;
    }

    protected override bool alwaysSpawnPlatform ()
    {
        return true;
    }
    
    
    /// <summary>
    /// The four cells sit at the quarter points of the tile footprint, 0.25 below tilePosition.
    /// </summary>
    public VoxelizeInstruction getVoxelizeInstruction()
    {
        return new VoxelizeInstruction()
        {
            flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
            localToWorldMatrix = logicTransform.localToWorldMatrix,
            precalculated = new[]
            {
                new VisibilityGridCell(tilePosition + new Vector3(0.25f, -0.25f, 0.25f)),
                new VisibilityGridCell(tilePosition + new Vector3(0.25f, -0.25f, 0.75f)),
                new VisibilityGridCell(tilePosition + new Vector3(0.75f, -0.25f, 0.25f)),
                new VisibilityGridCell(tilePosition + new Vector3(0.75f, -0.25f, 0.75f))
            }
        };
    }
    
    
    public VisualScoreInfo getVisualScore()
    {
        return new VisualScoreInfo(0, "flatrideplatform", 1);
    }

    public uint getVisibilityGridOctreeID() => this.objectID;

    public BuildableObject getBuildableObject() => this;
}
