using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flood-fill helpers. The returned LandPatchesList is the shared static cache, so the next
/// getFloodedTiles call clears and refills it. Copy it before calling again.
/// </summary>
public abstract class WaterFlooding {
    /// <summary>
    /// Dirty cache of queued tiles, to avoid allocating GC every time tiles for flooding gets generated.
    /// Note, we'll try to reuse this cache through recursive invocations of getFloodedTiles.
    /// Note, call cleanup() when ready to safely delete this cache when using flooding/unflooding functions. 
    /// </summary>
    private static LandPatchesList waterTiles = new LandPatchesList();
    /// <summary>
    /// Dirty cache of tiles that remains to be explored for level of flooding,
    ///  to avoid allocating GC every time tiles for flooding gets generated.
    /// Note, we'll try to reuse this cache through recursive invocations of getFloodedTiles. 
    /// Note, call cleanup() when ready to safely delete this cache when using flooding/unflooding functions. 
    /// </summary>
    private static Queue<LandPatch> remainingTiles = new Queue<LandPatch>(500);
    
    /// <summary>
    /// Completely cleanup caches used for flooding/unflooding.
    /// (Call this when you're done using above flood functions for the time being.)
    /// </summary>
    public static void cleanup() {
        waterTiles.clear();
        remainingTiles.Clear();
    }

    /// <summary>
    /// Flood the park with a waterBody, returns the affected tiles.
    /// </summary>
    /// <param name="position">Flooding start position. Position is used both for x and z to begin with, and thereafter, as a stop
    ///  criteria, since position.y is compared for which land patches gets flooded and not. Normally y == LandPatch.getHeightAt, but
    ///  if you want a lake somewhere, you will probably place it in a valley with walls, and you might want to start at a higher location
    ///  than that.</param>
    /// <param name="waterBodyType">Optional water body type for the lake.</param>
    /// <returns>Returns all tiles affected by flooding.</returns>
    public static LandPatchesList flood(Vector3 position, WaterBody.BodyType? waterBodyType, Color? waterColor = null) {
        LandPatchesList floodedTiles = getFloodedTiles(position);
        flood(floodedTiles, position, waterBodyType, waterColor);
        return floodedTiles;
    }

    /// <summary>
    /// Flood the park with a waterbody, using supplied floodedTiles.
    /// </summary>
    /// <param name="waterTiles">Full waterbody to flood</param>
    /// <param name="position">Position to set water height to</param>
    /// <param name="waterBodyType">Optional water body type for the lake.</param>
    public static void flood(LandPatchesList waterTiles, Vector3 position, WaterBody.BodyType? waterBodyType, Color? waterColor = null) {
        // An empty set creates no water body.
        if (waterTiles.landPatches.Count == 0) return;

        LandPatch landPatch = GameController.Instance.park.getTerrain(position);
        WaterBody waterBody = null;
        
        // Find a waterbody to reuse
        foreach (var tile in waterTiles.landPatches) {
            if (tile.WaterBody != null) {
                waterBody = tile.WaterBody;
                break;
            }
        }
        
        // We found no waterbody, so we'll create one
        var roundedPosition = position.RoundToTile(); 
        if (waterBody == null) waterBody = GameController.Instance.park.createWaterBodyAt((int) roundedPosition.x, (int) roundedPosition.z);
        
        waterBody.x = (int) roundedPosition.x;       // This is the position waterTiles are being computed from
        waterBody.z = (int) roundedPosition.z;       // This is the position waterTiles are being computed from
        waterBody.height = position.y;               // Flood the water body to this height

        if (waterBodyType != null) {
            waterBody.bodyType = waterBodyType.Value;
        }
        
        if (waterColor != null) {
            waterBody.color = waterColor.Value;
        }
        
        foreach (LandPatch tile in waterTiles.landPatches) {
            // A floodable tile can only have one waterbody. So if it already has one, let its owner
            // free it up
            if (tile.WaterBody != null && tile.WaterBody != waterBody) {
                // Each tile keeps only one body, so any other body it held is destroyed.
                GameController.Instance.park.destroyWaterBody(tile.WaterBody);
            }
            tile.WaterBody = waterBody;         // Set the waterbody for the tile
        }

        // This clears pendingChanges straight after the setters have raised it.
        waterBody.changesCompleted();           // Update Water for landpatches tied to this body
    }

    /// <summary>
    /// UNflood the park with a waterbody, returns the affected tiles.
    /// </summary>
    /// <param name="position">Flooding start position. Position is used both for x and z to begin with, and thereafter, as a stop
    ///  criteria, since position.y is compared for which land patches gets flooded and not. Normally y == LandPatch.getHeightAt, but
    ///  if you want a lake somewhere, you will probably place it in a valley with walls, and you might want to start at a higher location
    ///  than that.</param>
    public static void unflood(Vector3 position) {
        LandPatch landPatch = GameController.Instance.park.getTerrain(position);  
        // Assumes position lies inside the park; getTerrain's result is used without a null check.
        if (landPatch.hasWater()) {
            position.y = landPatch.WaterHeight;             // Settings height to existing water height. This essentially works similarly to a bucket fill paint
            // tool, where the top of the water can survive.
            // Notice, this will not work with flood when you pass a water column position to it. Doubtful anyone
            // would ever want to do that anyway.
            unflood(getFloodedTiles(position));
        }
    }

    public static void unflood(LandPatchesList unfloodTiles) {
        foreach (var tile in unfloodTiles.landPatches) {
            // Runs for every tile, so a body shared by many tiles is passed to destroyWaterBody
            // once per tile, and tiles with no water pass null.
            GameController.Instance.park.destroyWaterBody(tile.WaterBody);
            tile.WaterBody = null;
        }
    }

    /// <summary>
    /// Generate a list of tiles that would be flooded by supplied water height and position.
    /// This method was inspired by the visibilityPropagation Rendering Algorithm on wikipedia https://en.wikipedia.org/wiki/Visibility_(geometry)
    /// It basically works as a recursive function, where we expand the possibilities of reaching watertiles by our tiles
    /// to each side of each tile, with a search budget.
    /// </summary>
    /// <param name="position">Flooding start position. Position is used both for x and z to begin with, and thereafter, as a stop
    ///  criteria, since position.y is compared for which land patches gets flooded and not. Normally y == LandPatch.getHeightAt, but
    ///  if you want a lake somewhere, you will probably place it in a valley with walls, and you might want to start at a higher location
    ///  than that.</param>
    /// <returns>All tiles that would be affected by flooding.</returns>
    public static LandPatchesList getFloodedTiles(Vector3 position) {
        // Resets the shared caches; any list this method returned earlier is emptied.
        waterTiles.clear();
        remainingTiles.Clear();

        float y = position.y;
        
        LandPatch initialTile = GameController.Instance.park.getTerrain(position);
        if (initialTile == null) return waterTiles; // Position outside the park/play area

        // If y <= initial tiles lowest point we cannot flood. It's to low, determined by level/height
        if (y > initialTile.getLowestHeight()) remainingTiles.Enqueue(initialTile);

        // Breadth-first fill. Membership is checked when a tile is dequeued, so a tile may sit in
        // the queue more than once but is expanded only once.
        while (remainingTiles.Count > 0) {
            LandPatch tile = remainingTiles.Dequeue();
            if (!waterTiles.contains(tile)) {
                // We add to waterTiles and explore by the queue that is remainingTiles
                waterTiles.addLandPatch(tile);
                foreach (LandPatchNeighbour neighbour in tile.getAdjacent()) {
                    // We iterate through neighbours on each side (0-3), and if
                    // they do not have water by same or any branch in this
                    // expansion, get their side's lowest, and getting their
                    // neighbour side's lowest to compare with y
                    if (!waterTiles.contains(neighbour.landPatch)) {
                        float tileLow = tile.getSideLowestHeight(neighbour.side);
                        // Neighbours neighbouring side index, a neighbour's neighbour
                        int neighbourNeighbourSideIndex = (neighbour.side + 2);
                        float neighbourLow = neighbour.landPatch.getSideLowestHeight(neighbourNeighbourSideIndex);

                        // Water crosses an edge only when y is strictly above the lowest point on
                        // both sides of it.
                        if (y > tileLow && y > neighbourLow) {
                            remainingTiles.Enqueue(neighbour.landPatch);
                        }
                    }
                }
            }
        }

        return waterTiles;
    }
}
