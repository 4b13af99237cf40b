/*
 * Keeps a voxel grid of the park in which placed objects are stored as occupied sub-cells, and
 * uses it to work out, for cells that have listeners, which objects can be seen and a clamped
 * visual score. Main-thread callers queue add, update, remove and listener requests. synchronize
 * drains those queues into a ConcurrentTaskRunner, whose queued work is handled by handleAdd,
 * handleUpdate, handleRemove, handleUpdateVisibility and handleUpdateSolidCoverHeight. synchronize
 * advances through UpdateState, and only in its last step publishes the new cover heights and
 * raises score and cover events. In multiplayer that step waits until the multiplayer controller
 * reports the grid synchronized for the recorded network tick.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class VisibilityGrid : SerializedRawObject
{
    /// <summary>
    /// Multiplier that packs an entry's octree id and a voxel index into one octree key; see
    /// buildOctreeObjectIdAndCellIndex.
    /// </summary>
    public const int OBJECT_ID_OFFSET = 10000;

    /// <summary>
    /// Size of one ray-cast step in world units. castRay divides positions by it, so one unit cell
    /// spans 2×2×2 steps, which matches the eight sub-cell bits tracked per unit cell.
    /// </summary>
    public const float CELL_SIZE = 0.5f;
    private const float OCTREE_MIN_SIZE = 1;
    /// <summary>
    /// Bound on handles given out by retain; once the counter passes it, ids wrap and are probed
    /// for reuse.
    /// </summary>
    private const int OBJECTS_LIMIT = 2048*2048;
    /// <summary>
    /// Radius used for the disc around owned border tiles in setupParkBoundsVisibilityRange and for
    /// the octree query of candidate objects in handleUpdateVisibility.
    /// </summary>
    private const float VISION_DISTANCE = 8f;
    /// <summary>
    /// Radius of the octree query in calculateScore; objects this close add their positive score
    /// three times over, whether or not they are visible.
    /// </summary>
    private const float AREA_OF_INFLUENCE_DISTANCE = 2f;
    /// <summary>
    /// Half-width, in cells, of the region that is marked for recompute around a changed voxel.
    /// </summary>
    private const int DIRTY_MARK_DISTANCE = 8;

    private Park park;
    /// <summary>
    /// One unit cell per integer park position. Each holds its contents, its opaque and solid
    /// sub-cell masks and any listener tracking data.
    /// </summary>
    private VisibilityGridUnitCell[,,] cells;
    /// <summary>
    /// Cover heights written by solid-cover jobs during a cycle. They reach solidCoverHeights only
    /// through updateSolidCoverData, so readers see one consistent set per cycle.
    /// </summary>
    private FlatArray2D<byte> solidCoverHeightsInUpdate;
    /// <summary>
    /// Per-tile flag meaning a cover recompute is already queued. It is set when the job is
    /// enqueued and cleared when handleUpdateSolidCoverHeight runs, so each tile is queued at most
    /// once in between.
    /// </summary>
    private bool[,] dirtyCoverHeights;
    /// <summary>
    /// Terrain heights read by castRay. In single player this is the park's live data; in
    /// multiplayer it is a copy taken when a job round starts.
    /// </summary>
    private LandPatchHeights landPatchHeights;
    /// <summary>
    /// Scratch set filled by voxelize; it is cleared at the start of each call.
    /// </summary>
    private HashSet<Vector3> voxels = new HashSet<Vector3>(MathUtility.Vector3Comparer.Default);
    
    public VisibilityGridOctree octree;
    private int xSize;
    private int ySize;
    private int zSize;
    /// <summary>
    /// Next candidate handle for retain.
    /// </summary>
    private uint nextHandle;
    /// <summary>
    /// Set once the handle counter has reached OBJECTS_LIMIT; from then on retain probes entries
    /// for a free id.
    /// </summary>
    private bool reusingIds;
    /// <summary>
    /// Maps handles to grid entries. Cell contents store only the handle, so getObject resolves it
    /// here, and a released handle resolves to null.
    /// </summary>
    private Dictionary<uint,IVisibilityGridEntry> entries = new Dictionary<uint, IVisibilityGridEntry>();
    private ConcurrentTaskRunner taskRunner;

    /// <summary>
    /// Network tick recorded when a multiplayer cycle starts. It is sent with the done command and
    /// used to check that the grid is synchronized for that cycle.
    /// </summary>
    public int executeUntilNetworkTickCount { get; private set; } = -1;
    private GameController gameController => GameController.Instance;
    /// <summary>
    /// Set by restart. The next multiplayer synchronize then drops pending visibility and cover
    /// jobs and forces the cycle back to UpdatingGrid.
    /// </summary>
    private bool resynchronizeNetworkTickCounts;
    /// <summary>
    /// Unit-cell positions whose scores were recomputed. handleUpdateVisibility fills this under a
    /// lock, and triggerScoreChangedEvents drains it on the main thread.
    /// </summary>
    private List<ScoreChangedEventData> scoreChangedEventDatas = new List<ScoreChangedEventData>();
    /// <summary>
    /// Tiles whose cover height was recomputed, with z stored in the y component. The set is filled
    /// under a lock and drained by triggerSolidCoverHeightChangedEvents.
    /// </summary>
    private HashSet<IntVector2> solidCoverHeightChangedDatas = new HashSet<IntVector2>();
    /// <summary>
    /// Published cover heights in half units, two per unit of height. They are saved with the grid
    /// and read by hasSolidCover and getSolidCoverHeight.
    /// </summary>
    [Serialized]
    public FlatArray2D<byte> solidCoverHeights { get; private set; }
    
    /// <summary>
    /// Scratch set that merges the objects of all changed tiles, so each object is notified once
    /// per cycle.
    /// </summary>
    private HashSet<ITileSolidCoverChange> solidCoverChangeObjects = new HashSet<ITileSolidCoverChange>();
    /// <summary>
    /// Pending requests from the public add, update and remove methods, drained at the start of a
    /// synchronize cycle. Because these are HashSets, repeated requests for the same entry collapse
    /// into one.
    /// </summary>
    private HashSet<IVisibilityGridEntry> addRequests = new HashSet<IVisibilityGridEntry>();
    private HashSet<IVisibilityGridEntry> updateRequests = new HashSet<IVisibilityGridEntry>();
    private HashSet<IVisibilityGridEntry> removeRequests = new HashSet<IVisibilityGridEntry>();
    /// <summary>
    /// Unit cells to recompute after add, update and remove jobs. The handle methods fill this
    /// through markAreaDirtySphere.
    /// </summary>
    private HashSet<IntVector3> dirtyCellPositionRequests = new HashSet<IntVector3>();
    /// <summary>
    /// Unit cells to recompute that were requested from the main thread, such as new listeners or
    /// terrain changes. They move to the running set at cycle start, so requests that arrive
    /// mid-cycle wait for the next cycle.
    /// </summary>
    private HashSet<IntVector3> dirtyCellPositionMainThreadRequests = new HashSet<IntVector3>();
    private HashSet<IntVector3> dirtyCellPositionMainThreadRequestsRunning = new HashSet<IntVector3>();
    private HashSet<ScoreChangedListenerMetadata> addScoreChangedListenerRequests = new HashSet<ScoreChangedListenerMetadata>();
    private HashSet<ScoreChangedListenerMetadata> removeScoreChangedListenerRequests = new HashSet<ScoreChangedListenerMetadata>();
    
    /// <summary>
    /// Steps of the synchronize cycle, in the order in which synchronize moves through them.
    /// </summary>
    public enum UpdateState
    {
        UpdatingGrid,
        WaitingForAddUpdateRemove,
        WaitingForAddUpdateRemoveVisibility,
        WaitingForAddUpdateRemoveVisibilityDone,
        WaitingForMainThreadUpdateVisibility,
        WaitingForOthers
    }
    public UpdateState state { get; private set; }

    /// <summary>
    /// Scratch collections shared by concurrent jobs; each one spawned is cleared before it is
    /// recycled.
    /// </summary>
    private ConcurrentObjectPool<HashSet<IVisibilityGridEntry>> octreeCollisionsPool = new ConcurrentObjectPool<HashSet<IVisibilityGridEntry>>();
    private ConcurrentObjectPool<Dictionary<string, VisualScoreInfo>> scoresPool = new ConcurrentObjectPool<Dictionary<string, VisualScoreInfo>>();
    private ConcurrentObjectPool<List<IVisibilityGridEntry>> visibleObjectsPool = new ConcurrentObjectPool<List<IVisibilityGridEntry>>();
    
    public delegate void OnVisibilityGridUpdatedHandler();
    public event OnVisibilityGridUpdatedHandler OnVisibilityGridUpdated;

    /// <summary>
    /// Queued notice that the sub-cell scores of one unit cell were recomputed.
    /// </summary>
    private struct ScoreChangedEventData
    {
        public IntVector3 originPosition;
    }
    public delegate void ScoreChangedHandler(VisibilityGridCell cell);
    public delegate void SolidCoverHeightChangedHandler(int tileX, int tileZ);
    public event ScoreChangedHandler scoreChanged;
    public event SolidCoverHeightChangedHandler solidCoverHeightChanged;

    /// <summary>
    /// Builds the octree, the cells and the cover arrays for the park's size, then starts the task
    /// runner; this must run before the other methods. When a save is loaded, solidCoverHeights
    /// arrive deserialized and are copied into the working array so both start out equal.
    /// </summary>
    public void Initialize(Park park)
    {
        this.park = park;
        xSize = park.xSize;
        ySize = park.ySize;
        zSize = park.zSize;

        int maxSize = Mathf.Max(xSize, ySize, zSize);
        // The octree cube side is the smallest power of two, at least 2, that is not below the
        // largest park dimension. For example, sizes 100, 40 and 60 give 128, centred at (50, 20,
        // 30).
        int octreeSize = 2;
        while (octreeSize < maxSize)
            octreeSize *= 2;
        int centerX = Mathf.FloorToInt(xSize / 2f);
        int centerY = Mathf.FloorToInt(ySize / 2f);
        int centerZ = Mathf.FloorToInt(zSize / 2f);
        octree = new VisibilityGridOctree(octreeSize, new Vector3(centerX, centerY, centerZ), OCTREE_MIN_SIZE);
        
        cells = new VisibilityGridUnitCell[xSize, ySize, zSize];
        if (!isDeserialized)
        {
            solidCoverHeights = new FlatArray2D<byte>(xSize, zSize);
            
        }
        solidCoverHeightsInUpdate = new FlatArray2D<byte>(xSize, zSize);
        if (isDeserialized)
        {
            solidCoverHeightsInUpdate.copyFrom(solidCoverHeights);
        }
        dirtyCoverHeights = new bool[xSize, zSize];

        // Every valid position gets its own cell here, so getCell returns null only for positions
        // the park rejects.
        for (int x = 0; x < xSize; x++)
            for (int y = 0; y < ySize; y++)
                for (int z = 0; z < zSize; z++)
                    cells[x, y, z] = new VisibilityGridUnitCell();

        taskRunner = new ConcurrentTaskRunner(this);
        taskRunner.Initialize();
    }
    /// <summary>
    /// Stops the task runner and drops the large arrays; Initialize must run again before the grid
    /// is used.
    /// </summary>
    public void cleanup()
    {
		taskRunner?.cleanup();
		taskRunner = null;
        octree = null;
        cells = null;
        solidCoverHeights = null;
        solidCoverHeightsInUpdate = null;
    }

    private FlatArray2D<bool> parkBoundsVisibilityRange;
    /// <summary>
    /// Marks the tiles that may hold grid entries: owned tiles whose four neighbours are all owned,
    /// plus every tile within VISION_DISTANCE of an owned tile that touches unowned land. Until
    /// this runs, or in the scenario editor, the field stays null and isWithinParkVisibilityRange
    /// accepts every entry.
    /// </summary>
    public void setupParkBoundsVisibilityRange()
    {
        //do not restrict visibility in scenario editor mode
        if (gameController.isInScenarioEditor)
        {
            return;
        }
        
        parkBoundsVisibilityRange = new FlatArray2D<bool>(xSize, zSize);
        // Squared radius of 64, so tile distances are compared without taking square roots.
        float maxActiveTileVisibilityRangeSquared = Mathf.Pow(8, 2);
        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                var landPatchOwnership = park.getOwnership(x, z);
                if (landPatchOwnership == OwnershipState.NONE)
                    continue;

                var landPatchOwnershipNorth = park.getOwnership(x + 1, z);
                var landPatchOwnershipSouth = park.getOwnership(x - 1, z);
                var landPatchOwnershipEast = park.getOwnership(x, z + 1);
                var landPatchOwnershipWest = park.getOwnership(x, z - 1);
                
                //only visible if all neigbours are not unowned
                if (landPatchOwnershipNorth != OwnershipState.NONE
                    && landPatchOwnershipSouth != OwnershipState.NONE
                    && landPatchOwnershipEast != OwnershipState.NONE
                    && landPatchOwnershipWest != OwnershipState.NONE)
                {
                    // An owned tile whose four neighbours are all owned marks only itself.
                    parkBoundsVisibilityRange[x, z] = true;
                    continue;
                }
                
                //make neighbouring tiles within range visible including this tile
               var xStart = Mathf.Max(0, Mathf.FloorToInt(x - VISION_DISTANCE));
               var xEnd = Mathf.Min(xSize - 1, Mathf.CeilToInt(x + VISION_DISTANCE));
               var zStart = Mathf.Max(0, Mathf.FloorToInt(z - VISION_DISTANCE));
               var zEnd = Mathf.Min(zSize - 1, Mathf.CeilToInt(z + VISION_DISTANCE));
                    
               for (int xx = xStart; xx <= xEnd; xx++)
               {
                   for (int zz = zStart; zz <= zEnd; zz++)
                   {
                       var xDistance = xx - x;
                       var zDistance = zz - z;
                        
                       // Keeps a disc of radius 8 around the border tile, clamped to the park.
                       // From (10, 10), tile (18, 10) is at squared distance 64 and is marked,
                       // while (18, 11) is at 65 and is skipped.
                       if(xDistance * xDistance + zDistance * zDistance > maxActiveTileVisibilityRangeSquared)
                           continue;
                        
                       parkBoundsVisibilityRange[xx, zz] = true;
                   }
               }
            }
        }
    }
    
    /// <summary>
    /// Queues an entry for insertion at the next cycle. Entries whose origin tile is outside the
    /// visibility range are dropped here, and onBeforeUseInVisibilityGrid runs first for entries
    /// that implement it.
    /// </summary>
    public void add(IVisibilityGridEntry entry)
    {
        if(!isWithinParkVisibilityRange(entry))
            return;
        if(entry is IVisibilityGridEntryPrepareUse prepareUse)
            prepareUse.onBeforeUseInVisibilityGrid();
        addRequests.Add(entry);
    }
    /// <summary>
    /// Drains the add requests. Each entry gets a handle, which is stored on the entry, and the
    /// entry is handed to the runner with its voxelize instruction. Voxelizer.prepare runs here on
    /// the main thread only when the entry has no stored cells and no precalculated cells;
    /// otherwise an empty meta is passed and handleAdd does not voxelize.
    /// </summary>
    private void triggerAdd()
    {
        int count = 0;
        foreach (IVisibilityGridEntry request in addRequests)
        {
            if(request == null)
                continue;
            var data = request.visibilityGridData;
            VoxelizeInstruction instruction = request.getVoxelizeInstruction();
            Voxelizer.TransformMeta meta = new Voxelizer.TransformMeta();
            // Entries that already hold cells keep them, so no voxelize meta is prepared for them.
            if (data.cells == null)
            {
                if (instruction.precalculated == null)
                    meta = Voxelizer.prepare(instruction.obj);
            }
            // The entry data is read, changed and written back through the property, so the new
            // handle is kept on the entry itself.
            data.handle =  retain(request);
            request.visibilityGridData = data;
            taskRunner.enqueueAdd(request, instruction, meta);
            count++;
        }
        
        addRequests.Clear();
    }

    /// <summary>
    /// Queues a re-voxelization. An entry that is still waiting to be added is skipped, because
    /// triggerAdd reads its voxelize instruction only when the add is drained.
    /// </summary>
    public void update(IVisibilityGridEntry entry)
    {
        if(!isWithinParkVisibilityRange(entry))
            return;
        
        //don't update if it was just added
        if (addRequests.Contains(entry))
            return;
        
        if(entry is IVisibilityGridEntryPrepareUse prepareUse)
            prepareUse.onBeforeUseInVisibilityGrid();
        updateRequests.Add(entry);
    }
    /// <summary>
    /// Unlike triggerAdd, this prepares the voxelize meta for every request, because handleUpdate
    /// clears the stored cells and handleAdd then builds them again unless the instruction is
    /// precalculated.
    /// </summary>
    private void triggerUpdate()
    {
        int count = 0;
        foreach (var request in updateRequests)
        {
            if(request == null)
                continue;
            var instruction = request.getVoxelizeInstruction();
            var meta = Voxelizer.prepare(instruction.obj);
            taskRunner.enqueueUpdate(request, instruction, meta);
            count++;
        }
        updateRequests.Clear();
    }

    /// <summary>
    /// Queues a removal. When an entry is newly queued for removal, any pending update for it is
    /// dropped.
    /// </summary>
    public void remove(IVisibilityGridEntry entry)
    {
        if(!isWithinParkVisibilityRange(entry))
            return;
        
        if(entry is IVisibilityGridEntryPrepareUse prepareUse)
            prepareUse.onBeforeUseInVisibilityGrid();
        if (removeRequests.Add(entry))
            updateRequests.Remove(entry);
    }
    /// <summary>
    /// Releases each handle on the main thread before the runner's job clears the cells. From then
    /// on getObject returns null for the handle, while handleRemove still reads the handle from the
    /// entry's data to remove its cell entries.
    /// </summary>
    private void triggerRemove()
    {
        var count = 0;
        foreach (var request in removeRequests)
        {
            var data = request.visibilityGridData;
            request.visibilityGridData = data;
            release(data.handle);
            taskRunner.enqueueRemove(request);
            count++;
        }
        removeRequests.Clear();
    }

    
    /**
     * <returns>True, if the tile is visible OR in the scenario editor, false otherwise</returns>
     */
    private bool isWithinParkVisibilityRange(IVisibilityGridEntry entry)
    {
        VoxelizeInstruction instruction = entry.getVoxelizeInstruction();
        Vector3 position = instruction.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
        var originX = Mathf.FloorToInt(position.x);
        var originZ = Mathf.FloorToInt(position.z);
        return isWithinParkVisibilityRange(originX, originZ);
    }
    
    /**
     * <returns>True, if the tile is visible OR in the scenario editor, false otherwise</returns>
     */
    private bool isWithinParkVisibilityRange(int tileX, int tileZ)
    {
        // A null range means setupParkBoundsVisibilityRange has not run yet or returned early.
        if (gameController.isInScenarioEditor || parkBoundsVisibilityRange == null)
            return true;

        if (!park.isValidPosition(tileX, tileZ))
            return false;
            
        return parkBoundsVisibilityRange[tileX, tileZ];
    }

    /// <summary>
    /// Queues a listener on one sub-cell; cells outside the park are ignored. Requests are equal by
    /// cell and behaviour only (see ScoreChangedListenerMetadata), so while one is pending, a
    /// second request for the same pair with another handler is not added.
    /// </summary>
    public void addScoreChangedListener(VisibilityGridCell cell, SerializedMonoBehaviour serializedMonoBehaviour, ScoreChangedHandler handler)
    {
        // don't track invalid positions
        if (getCell(cell.position) == null)
            return;
        
        ScoreChangedListenerMetadata metadata = new ScoreChangedListenerMetadata();
        metadata.cell = cell;
        metadata.serializedMonoBehaviour = serializedMonoBehaviour;
        metadata.handler = handler;
        
        addScoreChangedListenerRequests.Add(metadata);
    }
    /// <summary>
    /// cell.listeners counts listeners on the whole unit cell, and trackInfo[i].listeners counts
    /// those on one sub-cell. The tracking array is created with the cell's first listener, and
    /// markAreaDirtySphere and markAreaDirtyCube only queue cells that have one.
    /// </summary>
    private void triggerAddScoreChangedListeners()
    {
        int count = 0;
        foreach (ScoreChangedListenerMetadata request in addScoreChangedListenerRequests)
        {
            var data = request;
            var cell = getCell(data.cell.position);
            if (cell != null)
            {
                cell.listeners++;
                
                if(cell.trackInfo == null)
                    cell.createTrackInfo();
                
                cell.trackInfo[data.cell.cellIndex].scoreChanged += data.handler;
                cell.trackInfo[data.cell.cellIndex].listeners++;

                // always add when someone listens, because the observer may not have any entries to track initially because the object is new or has been moved
                // when an entry changes this will update anyway
                dirtyCellPositionMainThreadRequests.Add(data.cell.position);
                
                count++;
            }
        }
        addScoreChangedListenerRequests.Clear();
    }
    
    /// <summary>
    /// A pending add with the same cell and behaviour is cancelled instead of queuing a removal.
    /// Otherwise a removal is queued only if the cell has tracking data to decrement.
    /// </summary>
    public void removeScoreChangedListener(VisibilityGridCell cell, SerializedMonoBehaviour serializedMonoBehaviour, ScoreChangedHandler handler)
    {
        // don't track invalid positions
        var targetCell = getCell(cell.position);
        if (targetCell == null)
            return;
        
        ScoreChangedListenerMetadata metadata = new ScoreChangedListenerMetadata();
        metadata.cell = cell;
        metadata.serializedMonoBehaviour = serializedMonoBehaviour;
        metadata.handler = handler;

        if (!addScoreChangedListenerRequests.Remove(metadata) && targetCell.trackInfo != null)
            removeScoreChangedListenerRequests.Add(metadata);
    }
    /// <summary>
    /// Unsubscribes each handler and decrements both counters. When the unit cell's total reaches
    /// zero, the whole tracking array is dropped, which also stops the cell from being marked
    /// dirty. Returns true if any removal was applied, so that synchronize can run a visibility
    /// round even with no other work.
    /// </summary>
    private bool triggerRemoveScoreChangedListeners()
    {
        int count = 0;
        foreach (ScoreChangedListenerMetadata request in removeScoreChangedListenerRequests)
        {
            var data = request;
            var cell = getCell(data.cell.position);
            if (cell != null)
            {
                cell.trackInfo[data.cell.cellIndex].scoreChanged -= data.handler;
                cell.trackInfo[data.cell.cellIndex].listeners--;
                if (--cell.listeners == 0)
                    cell.trackInfo = null;
				count++;
            }
        }
        removeScoreChangedListenerRequests.Clear();
        
        return count > 0;
    }
    private void triggerDirtyCellPositions()
    {
        triggerDirtyCellPositions(dirtyCellPositionRequests);
    }
    private void triggerMainThreadDirtyCellPositions()
    {
        triggerDirtyCellPositions(dirtyCellPositionMainThreadRequestsRunning);
    }
    /// <summary>
    /// Moves the main-thread requests gathered since the last cycle into the set that is processed
    /// in this cycle.
    /// </summary>
    private void updateRunningMainThreadDirtyCellPositions()
    {
        foreach (IntVector3 position in dirtyCellPositionMainThreadRequests)
        {
            dirtyCellPositionMainThreadRequestsRunning.Add(position);
        }
        
        dirtyCellPositionMainThreadRequests.Clear();
    }
    /// <summary>
    /// Enqueues one visibility job per listed cell that is not already dirty, empties the set and
    /// returns the number of jobs enqueued. handleUpdateVisibility clears the dirty flag and
    /// returns early if it is already clear, so a cell listed in both sets is computed once.
    /// </summary>
    private int triggerDirtyCellPositions(HashSet<IntVector3> dirtyCells)
    {
        int count = 0;
        foreach (var position in dirtyCells)
        {
            var cell = getCell(position);

            if (!cell.dirty)
            {
                cell.dirty = true;
                taskRunner.enqueueUpdateVisibility(position);
                count++;
            }
        }
        dirtyCells.Clear();
        return count;
    }
    /// <summary>
    /// Resolves a cell entry's handle. The result is null once the handle has been released, until
    /// retain gives that id to another entry.
    /// </summary>
    public IVisibilityGridEntry getObject(VisibilityGridCellEntry entry)
    {
        entries.TryGetValue(entry.objectId, out var result);
        return result;
    }

    /// <summary>
    /// Fills result with objects recorded as visible from every bit in position.cell. For example,
    /// an entry with mask 10100000 matches a query of 00100000 but not one of 01000000. Entries
    /// whose handle no longer resolves are removed from the cell's list, and i steps back so the
    /// shifted element is still checked.
    /// </summary>
    public void getVisibleObjects(VisibilityGridCell position, List<IVisibilityGridEntry> result)
    {
        result.Clear();
        if (!park.isValidPosition(position.position))
            return;

        var cell = getCell(position.position);
        if (cell?.visibleObjects == null)
            return;
        for (int i = 0; i < cell.visibleObjects.Count; i++)
        {
            if ((cell.visibleObjects[i].cells & position.cell) == position.cell)
            {
                var visibleObject = getObject(cell.visibleObjects[i]);
                if (visibleObject != null)
                    result.Add(visibleObject);
                else
                {
                    cell.visibleObjects.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    /// <summary>
    /// True only when every queried sub-cell bit is opaque in the unit cell; positions outside the
    /// park count as empty.
    /// </summary>
    public bool isFilled(VisibilityGridCell cell)
    {
        if (!park.isValidPosition(cell.position))
            return false;
        
        var gridCell = getCell(cell.position);
        return gridCell != null && (gridCell.opaqueCells & cell.cell) == cell.cell;
    }

    /// <summary>
    /// Walks the sub-cell grid from one world point toward another with a 3D DDA voxel traversal.
    /// It returns the first sub-cell that lies below the terrain or is filled by an opaque object;
    /// a default hit info means the segment is clear. Per axis, uniform holds the fraction of the
    /// segment at which the next boundary is crossed, and delta holds the fraction one step costs.
    /// </summary>
    public VisibilityGridHitInfo castRay(Vector3 from, Vector3 to)
    {
        from /= CELL_SIZE;
        to /= CELL_SIZE;

        Vector3 direction = to - from;
        
        // Example: from.x = 1.2 scales to 2.4, so tile.x is 2, and with a positive direction
        // uniform.x is delta.x × 0.6, the part of a step left to reach 3. The (int) cast truncates
        // toward zero.
        Vector3 tile = new Vector3((int)from.x, (int)from.y, (int)from.z);
        Vector3 sign = new Vector3(Mathf.Sign(direction.x), Mathf.Sign(direction.y), Mathf.Sign(direction.z));
        Vector3 uniform;
        Vector3 delta;
        
        // A zero component gets float.MaxValue, which puts that axis's next boundary far past the
        // end of the segment, so the walk steps along the other axes.
        delta.x = direction.x != 0 ? Mathf.Min(sign.x / direction.x, float.MaxValue) : float.MaxValue;
        uniform.x = sign.x > 0 ? delta.x * (1.0f - from.x + Mathf.Floor(from.x)) : delta.x * (from.x - Mathf.Floor(from.x));
        delta.y = direction.y != 0 ? Mathf.Min(sign.y / direction.y, float.MaxValue) : float.MaxValue;
        uniform.y = sign.y > 0 ? delta.y * (1.0f - from.y + Mathf.Floor(from.y)) : delta.y * (from.y - Mathf.Floor(from.y));
        delta.z = direction.z != 0 ? Mathf.Min(sign.z / direction.z, float.MaxValue) : float.MaxValue;
        uniform.z = sign.z > 0 ? delta.z * (1.0f - from.z + Mathf.Floor(from.z)) : delta.z * (from.z - Mathf.Floor(from.z));

        while (true)
        {
            // Converts the step index back to world units. The terrain height is the highest of
            // the four heights stored for the land patch under the sub-cell's origin.
            var tileCenterPos = tile*0.5f;
            var cell = new VisibilityGridCell(tileCenterPos);
            var topHeight = 0f;
            var indexX = Mathf.FloorToInt(cell.origin.x);
            var indexZ = Mathf.FloorToInt(cell.origin.z);
            for (var i = 0; i < 4; i++)
            {
                var hi = landPatchHeights.heights[indexX, indexZ, i];
                if (hi > topHeight)
                    topHeight = hi;
            }

            if (tileCenterPos.y < topHeight)
                return new VisibilityGridHitInfo(cell, VisibilityGridHitInfo.HitType.Terrain);
            if (isFilled(cell))
                return new VisibilityGridHitInfo(cell,VisibilityGridHitInfo.HitType.Object);
            
            // Stops when every next boundary lies beyond the end point (fraction above 1). The
            // sub-cell containing the end point has already been tested by then.
            if (uniform.x > 1f && uniform.y > 1f && uniform.z > 1f)
                break;
            // Steps along the axis whose boundary comes first. On an x/y tie the y/z branch runs,
            // and a y/z tie steps z.
            if (uniform.x < uniform.y)
            {
                if (uniform.x < uniform.z)
                {
                    tile.x += sign.x;
                    uniform.x += delta.x;
                }
                else
                {
                    tile.z += sign.z;
                    uniform.z += delta.z;
                }
            }
            else if (uniform.y < uniform.z)
            {
                tile.y += sign.y;
                uniform.y += delta.y;
            }
            else
            {
                tile.z += sign.z;
                uniform.z += delta.z;
            }
        }
        return new VisibilityGridHitInfo();
    }
    /// <summary>
    /// Frees the handle so that retain can give it out again.
    /// </summary>
    private void release(uint handle)
    {
        entries.Remove(handle);
    }
    /// <summary>
    /// Until the counter first reaches OBJECTS_LIMIT, handles come straight from the counter. After
    /// that, the method switches to reuse mode for good, retries, and from then on probes upward
    /// from the counter, wrapping to 0, until it finds an id that entries lacks. After
    /// OBJECTS_LIMIT failed probes it logs an error and returns 0.
    /// </summary>
    private uint retain(IVisibilityGridEntry entry)
    {
        if (nextHandle > OBJECTS_LIMIT)
            nextHandle = 0;
        uint result = nextHandle++;
        
        if (reusingIds)
        {
            int limit = 0;
            while (entries.ContainsKey(result))
            {
                result++;
                limit++;
                if (result >= OBJECTS_LIMIT)
                    result = 0;
                if (limit >= OBJECTS_LIMIT)
                {
                    Debug.LogError("The visibility grid is full!");
                    return 0;
                }
            }
        }
        else if (nextHandle >= OBJECTS_LIMIT)
        {
            reusingIds = true;
            return retain(entry);
        }

        entries[result] = entry;
        
        return result;
    }
    
    public VisibilityGridUnitCell getCell(IntVector3 position)
    {
        return getCell(position.x, position.y, position.z);
    }
    
    /// <summary>
    /// Returns null for positions that park.isValidPosition rejects; callers rely on this for
    /// bounds checks.
    /// </summary>
    public VisibilityGridUnitCell getCell(int x, int y, int z)
    {
        if (!park.isValidPosition(x, y, z))
            return null;
        return cells[x, y, z];
    }
    /// <summary>
    /// Averages the scores of the sub-cells that have tracking data and ignores the others. For
    /// example, scores 0.5 and -0.1 plus one untracked position give 0.2. Null or empty input, or
    /// no tracked sub-cell, gives 0.
    /// </summary>
    public float getScore(IList<Vector3> positions)
    {
        if (positions == null || positions.Count == 0)
            return 0;
        
        float totalScore = 0;
        int cells = 0;
        for (var i = 0; i < positions.Count; i++)
        {
            var position = new VisibilityGridCell(positions[i]);
            var gridCell = getCell(position.position);
            // The null-conditional index yields null instead of throwing when the cell or its
            // tracking array is missing.
            var trackInfo = gridCell?.trackInfo?[position.cellIndex];
            if (trackInfo != null)
            {
                totalScore += gridCell.trackInfo[position.cellIndex].score;
                cells++;
            }
        }
        
        if(cells == 0)
            return 0;
        
        return totalScore / cells;
    }
    
    /// <summary>
    /// Same average for ready-made cells. The passed collection is locked during the loop, so
    /// callers that change it under the same lock cannot change it mid-iteration.
    /// </summary>
    public float getScore(IEnumerable<VisibilityGridCell> cells)
    {
        if (cells == null)
            return 0;

        lock (cells)
        {
            int cellCount = 0;
            float answer = 0f;

            foreach (var visCell in cells)
            {
                var gridCell = getCell(visCell.position);
                var trackInfo = gridCell?.trackInfo?[visCell.cellIndex];
                if (trackInfo != null)
                {
                    answer += gridCell.trackInfo[visCell.cellIndex].score;
                    cellCount++;
                }
            }
            
            if(cellCount == 0)
                return 0f;

            return answer / cellCount;
        }
    }

    /// <summary>
    /// Terrain in the way hides the target. Otherwise the target counts as visible when the ray
    /// hits nothing, or when the first filled sub-cell it hits is the target itself.
    /// </summary>
    private bool isVisible(VisibilityGridCell cell, Vector3 cellOrigin, VisibilityGridCell target, IVisibilityGridEntry targetObject)
    {
        VisibilityGridHitInfo hitInfo = castRay(cellOrigin,target.origin);
        if (hitInfo.hit)
        {
            if (hitInfo.hitType == VisibilityGridHitInfo.HitType.Terrain)
                return false;
            return hitInfo.hitCell == target;
            
        }
        return true;
    }
    
    /// <summary>
    /// For each of the eight sub-cells, this sums the scores of the objects recorded as visible
    /// from it, then adds three times the positive scores of objects within
    /// AREA_OF_INFLUENCE_DISTANCE, and clamps the total to [-1, 1]. Scores without a type always
    /// add in full. Typed scores are capped per type by the maxCount of the first object seen of
    /// that type. Cells without tracking data are skipped.
    /// </summary>
    private void calculateScore(IntVector3 position, VisibilityGridUnitCell unitCell)
    {
        if(unitCell.trackInfo == null)
            return;

        var visualCounts = scoresPool.spawn();

        var visibleObjects = visibleObjectsPool.spawn();

        var octreeCollisions = octreeCollisionsPool.spawn();

        float score = 0f;

        // One score per sub-cell bit i, stored at trackInfo[i].
        for(int i=0; i<8; i++)
        {
            var cell = new VisibilityGridCell(position, (byte)(1<<i));

            getVisibleObjects(cell, visibleObjects);
            score = 0f;
            
            visualCounts.Clear();
            foreach (var visibleObject in visibleObjects)
            {
                var visualScore = visibleObject.getVisualScore();
                if (visualScore.type == null)
                {
                    score += visualScore.score;
                    continue;
                }

                // The first object of a type stores its own info, including its maxCount. Later
                // objects add their score while maxCount is at least 1, and a fractional remainder
                // adds that part. Example: a first score of 0.2 with maxCount 1.5, then second and
                // third objects scoring 0.2, give 0.2 + 0.2 + 0.1 = 0.5; any fourth object adds
                // nothing.
                if (visualCounts.TryGetValue(visualScore.type, out var info))
                {
                    if (info.maxCount >= 1)
                    {
                        info.score += visualScore.score;
                        info.maxCount--;

                        visualCounts[visualScore.type] = info;
                    }
                    else if (info.maxCount > 0)
                    {
                        // support partial counts
                        info.score += visualScore.score * info.maxCount;
                        info.maxCount = 0;

                        visualCounts[visualScore.type] = info;
                    }
                }
                else
                {
                    visualCounts[visualScore.type] = visualScore;
                }
            }

            foreach (var visualCount in visualCounts.Values)
            {
                score += visualCount.score;
            }

            visualCounts.Clear();
            
            // Nearby objects are counted here whether or not they are visible. Negative and zero
            // scores are skipped, and the same per-type cap applies, counted separately from the
            // visible pass since visualCounts was cleared.
            octree.GetColliding(octreeCollisions, cell.origin, AREA_OF_INFLUENCE_DISTANCE);
            foreach (var entry in octreeCollisions)
            {
                var visualScore = entry.getVisualScore();
                if(visualScore.score <= 0)
                    continue;

                if (visualScore.type == null)
                {
                    score += visualScore.score * 3;
                    continue;
                }

                if (visualCounts.TryGetValue(visualScore.type, out var info))
                {
                    if (info.maxCount >= 1)
                    {
                        info.score += visualScore.score;
                        info.maxCount--;

                        visualCounts[visualScore.type] = info;
                    }
                    else if (info.maxCount > 0)
                    {
                        // support partial counts
                        info.score += visualScore.score * info.maxCount;
                        info.maxCount = 0;

                        visualCounts[visualScore.type] = info;
                    }
                }
                else
                {
                    visualCounts[visualScore.type] = visualScore;
                }
            }
            
            foreach (var visualCount in visualCounts.Values)
            {
                score += visualCount.score * 3;
            }
            
            // Example: a raw total of 1.7 is stored as 1 and -2.4 as -1.
            unitCell.trackInfo[i].score = Mathf.Clamp(score, -1, 1);
        }

        visualCounts.Clear();
        scoresPool.recycle(visualCounts);

        visibleObjects.Clear();
        visibleObjectsPool.recycle(visibleObjects);

        octreeCollisions.Clear();
        octreeCollisionsPool.recycle(octreeCollisions);
    }

    /// <summary>
    /// Adds to dirtyCells the tracked cells within a ball around origin, clipped to a box of
    /// ±DIRTY_MARK_DISTANCE and to the park. Nothing is marked while a game is loading or quitting.
    /// </summary>
    private void markAreaDirtySphere(IntVector3 origin, HashSet<IntVector3> dirtyCells)
    {
        if (gameController.isLoadingGame || gameController.isQuittingGame)
            return;

        var minX = Mathf.Max(0, origin.x - DIRTY_MARK_DISTANCE);
        var maxX = Mathf.Min(xSize - 1, origin.x + DIRTY_MARK_DISTANCE);
        var minY = Mathf.Max(0,origin.y - DIRTY_MARK_DISTANCE);
        var maxY = Mathf.Min(ySize - 1,origin.y + DIRTY_MARK_DISTANCE);
        var minZ = Mathf.Max(0,origin.z - DIRTY_MARK_DISTANCE);
        var maxZ = Mathf.Min(zSize - 1,origin.z + DIRTY_MARK_DISTANCE);
        // The squared limit is 81, one cell beyond the box half-width. For example, (10, 5, 10)
        // marks (18, 5, 14) at 80 but not (18, 5, 15) at 89.
        var distance = Mathf.Pow(DIRTY_MARK_DISTANCE+1, 2);
        
        for (var x = minX; x <= maxX; x++)
        {
            for(var y = minY; y <= maxY; y++)
            {
                for(var z = minZ; z <= maxZ; z++)
                {
                    if ((origin - new IntVector3(x, y, z)).sqrMagnitude > distance)
                        continue;


                    VisibilityGridUnitCell cell = getCell(x, y, z);
                    // Only cells with tracking data, that is with listeners, are queued;
                    // calculateScore returns early for the others anyway.
                    if (cell == null || cell.trackInfo == null)
                        continue;
                    dirtyCells.Add(new IntVector3(x,y,z));

                }
            }
        }
    }

    /// <summary>
    /// Like markAreaDirtySphere, but covers the whole box spanned by from and to, widened by
    /// DIRTY_MARK_DISTANCE on every side and clamped to the park, with no distance test.
    /// </summary>
    private void markAreaDirtyCube(IntVector3 from, IntVector3 to, HashSet<IntVector3> dirtyCells)
    {
        if (gameController.isLoadingGame || gameController.isQuittingGame)
            return;
        
        var minX = Mathf.Min(from.x, to.x);
        var maxX = Mathf.Max(from.x, to.x);
        var minY = Mathf.Min(from.y, to.y);
        var maxY = Mathf.Max(from.y, to.y);
        var minZ = Mathf.Min(from.z, to.z);
        var maxZ = Mathf.Max(from.z, to.z);

        minX = Mathf.Max(0, minX - DIRTY_MARK_DISTANCE);
        maxX = Mathf.Min(xSize - 1, maxX + DIRTY_MARK_DISTANCE);
        minY = Mathf.Max(0, minY - DIRTY_MARK_DISTANCE);
        maxY = Mathf.Min(ySize - 1, maxY + DIRTY_MARK_DISTANCE);
        minZ = Mathf.Max(0, minZ - DIRTY_MARK_DISTANCE);
        maxZ = Mathf.Min(zSize - 1, maxZ + DIRTY_MARK_DISTANCE);
        
        for (var x = minX; x <= maxX; x++)
        {
            for(var y = minY; y <= maxY; y++)
            {
                for(var z = minZ; z <= maxZ; z++)
                {
                    VisibilityGridUnitCell cell = getCell(x, y, z);
                    if (cell == null || cell.trackInfo == null)
                        continue;
                    dirtyCells.Add(new IntVector3(x,y,z));
                }
            }
        }
    }

    /// <summary>
    /// Marks every tracked cell near the bounding box of the given patches into the main-thread
    /// request set, to be computed in the next cycle. Null or empty input does nothing.
    /// </summary>
    public void markAreaDirtyMainThread(HashSet<LandPatch> dirtyPatches)
    {
        if (dirtyPatches == null || dirtyPatches.Count == 0)
            return;
        // no need to calculate minimal bounding box, markAreaDirtyCube() does it again anyway
        // calculate a maximal bounding box
        var first = true;
        IntVector3 from = new IntVector3();
        IntVector3 to = new IntVector3();
        foreach (var patch in dirtyPatches)
        {
            if (first == true)
            {
                first = false;
                from = (IntVector3)patch.CenterPosition;
                to = (IntVector3)patch.CenterPosition;
            }
            else
            {
                var position = (IntVector3)patch.CenterPosition;
                from.x = Mathf.Min(patch.x, from.x);
                to.x = Mathf.Max(patch.x, to.x);
                from.y = Mathf.Min(position.y, from.y);
                to.y = Mathf.Max(position.y, to.y);
                from.z = Mathf.Min(position.z, from.z);
                to.z = Mathf.Max(position.z, to.z);
            }
        }

        markAreaDirtyCube(from, to, dirtyCellPositionMainThreadRequests);
    }

    /// <summary>
    /// Example: octree id 7 and voxel index 3 give key 70003. Indices that differ by a multiple of
    /// 10000 give the same key.
    /// </summary>
    private ulong buildOctreeObjectIdAndCellIndex(IVisibilityGridEntry entry, int cellIndex)
    {
        return entry.getVisibilityGridOctreeID() * OBJECT_ID_OFFSET + (ulong)cellIndex % OBJECT_ID_OFFSET;
    }
    private VisibilityGridOctreeNodeData buildOctreeNodeData(IVisibilityGridEntry entry, int cellIndex)
    {
        return new VisibilityGridOctreeNodeData()
        {
            objectIdAndCellIndex = buildOctreeObjectIdAndCellIndex(entry, cellIndex),
            visibilityGridEntry = entry
        };
    }
    /// <summary>
    /// Removes the entry's cells from the grid and octree, then replaces its data with a new
    /// default instance.
    /// </summary>
    public void handleRemove(IVisibilityGridEntry entry)
    {
        handleRemoveImpl(entry);
        entry.visibilityGridData = new VisibilityGridEntryData();
    }

    /// <summary>
    /// Undoes handleAdd using the entry's stored cells, handle and flags. It removes the cell
    /// entries and octree keys, marks nearby tracked cells dirty, and for solid entries queues a
    /// cover recompute on affected tiles.
    /// </summary>
    private void handleRemoveImpl(IVisibilityGridEntry entry)
    {
        var data = entry.visibilityGridData;
        if (data.cells != null)
        {
            foreach (var cell in data.cells)
                getCell(cell.position)?.remove(new VisibilityGridCellEntry(data.handle, data.flags, cell.cell));
            for (var i = 0; i < data.cells.Length; i++)
                octree.Remove(buildOctreeObjectIdAndCellIndex(entry, i));

            for (var i = 0; i < data.cells.Length; i++)
            {
                var cellPosition = data.cells[i];
                if (!park.isValidPosition(cellPosition.position))
                    continue;

                markAreaDirtySphere(cellPosition.position, dirtyCellPositionRequests);

                if ((data.flags & VisibilityGridObjectTypeFlag.SOLID) == VisibilityGridObjectTypeFlag.SOLID)
                {
                    // Only a solid voxel at or above the tile's published cover height can change
                    // that height; the flag keeps the tile to one queued job until it runs.
                    if (!dirtyCoverHeights[cellPosition.position.x, cellPosition.position.z] &&
                        cellPosition.position.y >= (int)getSolidCoverHeight(cellPosition.position.x, cellPosition.position.z))
                    {
                        dirtyCoverHeights[cellPosition.position.x, cellPosition.position.z] = true;
                        taskRunner.enqueueUpdateSolidCovers(cellPosition.position);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Inserts an entry's voxels into the grid and octree, marks nearby tracked cells dirty, queues
    /// cover recomputes for solid voxels at or above the current cover, and stores the
    /// instruction's flags on the entry.
    /// </summary>
    public void handleAdd(IVisibilityGridEntry entry, VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
    {
        VisibilityGridEntryData entryData = entry.visibilityGridData;
        // Stored cells are reused when present; otherwise they come from the precalculated data if
        // given, or else from voxelizing with the prepared meta.
        if (entryData.cells == null)
            entryData.cells = instruction.precalculated ?? voxelize(instruction, meta);

        for (int i = 0; i < entryData.cells.Length; i++)
        {
            VisibilityGridCell cell = entryData.cells[i];
            var target = getCell(cell.position);
            if (target != null)
            {
                target.add(new VisibilityGridCellEntry(entryData.handle, instruction.flags, cell.cell));
                // The octree key uses the voxel's index i in entryData.cells, the same indices
                // that handleRemoveImpl removes.
                octree.Add(buildOctreeNodeData(entry, i), cell.origin);
                
                // schedule updates
                markAreaDirtySphere(cell.position, dirtyCellPositionRequests);

                // mark dirty cover hights
                if ((instruction.flags & VisibilityGridObjectTypeFlag.SOLID) == VisibilityGridObjectTypeFlag.SOLID)
                {
                    if (!dirtyCoverHeights[cell.position.x, cell.position.z] &&
                        cell.position.y >= (int)getSolidCoverHeight(cell.position.x ,cell.position.z))
                    {
                        dirtyCoverHeights[cell.position.x, cell.position.z] = true;
                        taskRunner.enqueueUpdateSolidCovers(cell.position);
                    }
                }
            }
        }
        
        entryData.flags = instruction.flags;
        entry.visibilityGridData = entryData;
    }
    /// <summary>
    /// Removes the entry's current voxels, then clears its stored cells so that handleAdd builds
    /// them again from the new instruction.
    /// </summary>
    public void handleUpdate(IVisibilityGridEntry entry, VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
    {
        handleRemoveImpl(entry);

        var data = entry.visibilityGridData;
        data.cells = null;
        entry.visibilityGridData = data;
        
        handleAdd(entry, instruction, meta);
    }
    /// <summary>
    /// Rebuilds the list of objects visible from one unit cell, recomputes its sub-cell scores, and
    /// queues a main-thread score notification for it. The dirty check makes a second job for the
    /// same cell return early after the first has cleared the flag.
    /// </summary>
    public void handleUpdateVisibility(IntVector3 originPosition)
    {
        VisibilityGridUnitCell cell = getCell(originPosition);
        if (cell == null)
            return;

        VisibilityGridCell visibilityCell = new VisibilityGridCell(originPosition, 0);

        VisibilityGridCellTrackingInfo[] trackInfos = cell.trackInfo;
        if (cell.dirty == false)//prevent race condition
            return;
        cell.dirty = false;
            
        cell.visibleObjects?.Clear();

        var candidates = octreeCollisionsPool.spawn();
        // Candidates are the octree objects within VISION_DISTANCE of the unit cell's centre.
        octree.GetColliding(candidates, (Vector3)originPosition + Vector3.one * 0.5f, VISION_DISTANCE);
            
        foreach(IVisibilityGridEntry entry in candidates)
        {
            if (entry == null)
                continue;
            byte visibilityFlags = 0;

            // Walks the sub-cell bits from 1<<7 down to 1; only sub-cells with listeners are
            // tested.
            visibilityCell.cell = 1 << 7;
            while (visibilityCell.cell != 0)
            {
                if (trackInfos[visibilityCell.cellIndex]?.listeners > 0)
                {
                    Vector3 origin = visibilityCell.origin;
                    // An object counts as visible from this sub-cell as soon as one of its voxels
                    // is; the break stops at the first such voxel.
                    for (int i = 0; i < entry.visibilityGridData.cells.Length; i++)
                    {
                        if (isVisible(visibilityCell, origin ,entry.visibilityGridData.cells[i], entry))
                        {
                            // A voxel of a negatively scored object is ignored when it shares a
                            // sub-cell with an opaque object of positive score, and the search
                            // moves on to the object's next voxel.
                            if (entry.getVisualScore().score < 0)
                            {
                                var check = getCell(entry.visibilityGridData.cells[i].position);
                                if (check != null)
                                {
                                    var visualBlockers = check.contents;
                                    bool shouldSkip = false;
                                    for (int j = 0; j < visualBlockers.Count; j++)
                                    {
                                        var visualBlocker = visualBlockers[j];
                                        if ((visualBlocker.cells & entry.visibilityGridData.cells[i].cell) != 0)
                                        {
                                            var visualBlockerObj = getObject(visualBlocker);
                                            if (visualBlockerObj != null &&
                                                (visualBlockerObj.visibilityGridData.flags &
                                                 VisibilityGridObjectTypeFlag.OPAQUE) ==
                                                VisibilityGridObjectTypeFlag.OPAQUE
                                                && visualBlockerObj.getVisualScore().score > 0)
                                            {
                                                shouldSkip = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (shouldSkip)
                                        continue;
                                }
                            }

                            visibilityFlags |= visibilityCell.cell;
                            break;
                        }
                    }
                }

                visibilityCell.cell >>= 1;
            }

            // Records one entry per visible object, with a mask of the sub-cells that see it.
            if (visibilityFlags != 0)
                cell.visibleObjects?.Add(new VisibilityGridCellEntry(entry.visibilityGridData.handle, entry.visibilityGridData.flags, visibilityFlags));
        }
        candidates.Clear();
        octreeCollisionsPool.recycle(candidates);
        
        // Runs after the visible list is rebuilt, because calculateScore reads that list through
        // getVisibleObjects.
        calculateScore(originPosition, cell);

        // notify any objects that the score has changed
        // trigger events to any objects "on the main thread" don't allow unity api access from worker threads
        lock (scoreChangedEventDatas)
        {
            scoreChangedEventDatas.Add(new ScoreChangedEventData() {originPosition = originPosition});
        }
    }
    /// <summary>
    /// Raises score events on the main thread for each recomputed unit cell. It reads the list
    /// without the lock and is called only in the WaitingForOthers step, which synchronize reaches
    /// after the visibility jobs are neither pending nor running.
    /// </summary>
    private void triggerScoreChangedEvents()
    {
        foreach (var data in scoreChangedEventDatas)
        {
            VisibilityGridUnitCell cell = getCell(data.originPosition);
            if (cell == null)
                continue;
            
            var trackInfos = cell.trackInfo; //prevent race condition
            if (trackInfos == null)
                continue;
            
            VisibilityGridCell visibilityCell = new VisibilityGridCell(data.originPosition, 0);

            visibilityCell.cell = 1 << 7;
            while (visibilityCell.cell != 0)
            {
                // All eight sub-cells are notified through their own track info and through the
                // grid-wide event.
                trackInfos[visibilityCell.cellIndex].OnScoreChanged(visibilityCell);
                scoreChanged?.Invoke(visibilityCell);
                visibilityCell.cell >>= 1;
            }
        }
        scoreChangedEventDatas.Clear();
    }

	/// <summary>
	/// For each changed tile, gathers the objects registered for it and raises the grid-wide event,
	/// then notifies each gathered object once. An object registered on several changed tiles is
	/// called only once.
	/// </summary>
	private void triggerSolidCoverHeightChangedEvents()
	{
		solidCoverChangeObjects.Clear();
		foreach (var tile in solidCoverHeightChangedDatas)
		{
			if (GameController.Instance.park.tileSolidCoverChangeRegistry.tryGetObjects(tile.x, tile.y, out ICollection<ITileSolidCoverChange> tileSolidCoverChangeObjects))
			{
				foreach (var tileSolidCoverChangeObject in tileSolidCoverChangeObjects)
					solidCoverChangeObjects.Add(tileSolidCoverChangeObject);
			}
            solidCoverHeightChanged?.Invoke(tile.x, tile.y);
        }
		foreach (var tileSolidCoverChangeObject in solidCoverChangeObjects)
			tileSolidCoverChangeObject.onTileSolidCoverChanged();

		solidCoverChangeObjects.Clear();
		solidCoverHeightChangedDatas.Clear();
	}
	
    /// <summary>
    /// Voxelizes the instruction and keeps only the voxels inside the park, compacting the array.
    /// For example, 10 voxels with 3 invalid fill the first 7 slots and are copied into a 7-element
    /// array; if every voxel is invalid, an empty array results.
    /// </summary>
    private VisibilityGridCell[] voxelize(VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
    {
        voxels.Clear();
        Voxelizer.voxelize(meta, instruction.localToWorldMatrix, voxels);
        var cells = new VisibilityGridCell[voxels.Count];
        int invalids = 0;
        var idx = 0;
        
        foreach (Vector3 v in voxels)
        {
            if (park.isValidPosition(v))
                cells[idx++] = new VisibilityGridCell(v);
            else
                invalids++;
        }

        if (invalids > 0)
        {
            var temp = cells;
            cells = new VisibilityGridCell[temp.Length - invalids];
            if (invalids < temp.Length)
            {
                Array.Copy(temp, cells, temp.Length - invalids);
            }
        }

        return cells;
    }

    /// <summary>
    /// Recomputes one tile's cover height into the working array and queues the tile for the change
    /// event. It scans layers from the top down and stops at the first layer at which the gathered
    /// solid bits complete full cover; if that never happens, the height stays 0.
    /// </summary>
    public void handleUpdateSolidCoverHeight(IntVector3 tile)
    {
        dirtyCoverHeights[tile.x, tile.z] = false;
        solidCoverHeightsInUpdate[tile.x, tile.z] = 0;
        lock (solidCoverHeightChangedDatas)
        {
            solidCoverHeightChangedDatas.Add(new IntVector2(tile.x, tile.z));
        }

        byte coveredCells = 0;
        // Layers run from park.ySize down to 1, and positions that getCell rejects are skipped.
        for (var y = park.ySize; y > 0; y--)
        {
            var cell = getCell(tile.x, y, tile.z);
            if (cell == null)
                continue;
            
            // top layer check
            coveredCells |= (byte)((cell.solidCells & 204) >> 2);
            // 204 shifted right by two is 51, so top-layer bits land on the same bit positions as
            // the bottom-layer mask. Cover is complete once the bits gathered from every layer
            // scanned so far fill 51.
            if (coveredCells == 51)
            {
                // Completing the cover on the top layer gives height y + 0.5, stored doubled: y =
                // 3 stores 7, which reads back as 3.5. Completing it on the bottom layer stores 6,
                // which reads back as 3.
                solidCoverHeightsInUpdate[tile.x, tile.z] = (byte)((y + 0.5f) * 2);
                return;
            }
            
            // bottom layer check
            coveredCells |= (byte)(cell.solidCells & 51);
            if (coveredCells == 51)
            {
                solidCoverHeightsInUpdate[tile.x, tile.z] = (byte)(y * 2);
                return;
            }
        }
    }

    /// <summary>
    /// True when the tile's published cover height reaches tile.y + startOffset. For example, a
    /// height of 3.5 with y = 2 and the default offset of 1 gives true. Tiles outside the array
    /// give false.
    /// </summary>
    public bool hasSolidCover(TileVector3 tile ,float startOffset = 1)
    {
        // solidCoverHeights is sized (xSize, zSize), so its ySize is the park's z extent.
        if (tile.x < 0 || tile.z < 0 || tile.x >= solidCoverHeights.xSize || tile.z >= solidCoverHeights.ySize)
            return false;
        return getSolidCoverHeight(tile.x, tile.z) >= tile.y + startOffset;
    }
    
    /// <summary>
    /// Reads the published heights, not the ones jobs are writing, and converts half units back to
    /// height.
    /// </summary>
    public float getSolidCoverHeight(int x, int z)
    {
        return solidCoverHeights[x, z] / 2f;
    }

    /// <summary>
    /// Requests that the next multiplayer synchronize restart the cycle after tick counts were
    /// overwritten.
    /// </summary>
    public void restart()
    {
        resynchronizeNetworkTickCounts = true;
    }
    /// <summary>
    /// Publishes the heights computed during this cycle.
    /// </summary>
    private void updateSolidCoverData()
    {
        solidCoverHeights.copyFrom(solidCoverHeightsInUpdate);
    }

    /// <summary>
    /// Called repeatedly. It advances the cycle: drain the queues and start the add/update/remove
    /// jobs; then queue and run visibility jobs for the cells those jobs dirtied; then do the same
    /// for main-thread requests; then, in multiplayer, send a done command; finally publish the
    /// results and raise events. The steps are sequential ifs, so several can complete in one call
    /// once the runner reports no pending or running jobs.
    /// </summary>
    public void synchronize()
    {
        var multiplayer = CommandController.Instance.isInMultiplayerMode();
        if (multiplayer)
        {
            // party synchronization has overwritten the tick counts so all VG update are out of sync
            if (resynchronizeNetworkTickCounts)
            {
                taskRunner.skipUpdateVisibilitySolidCoversJobs();
                state = UpdateState.UpdatingGrid;
            }
        }
        else
        {
            // In single player, castRay reads the park's live terrain heights.
            landPatchHeights = park.terrainData.landPatchHeights;
        }
        
        // The requests are drained only at the start of a cycle, so requests made while jobs run
        // wait for the next cycle.
        if (state == UpdateState.UpdatingGrid)
        {
            if (multiplayer)
                executeUntilNetworkTickCount = CommandController.Instance.networkTickCount();
            
            // we want to update visibility after handle... stuff so look for new work to start first
            triggerAddScoreChangedListeners();
			var hasAnyRemoveScoreChangedListenerRequests = triggerRemoveScoreChangedListeners();
            
            triggerAdd();
            triggerUpdate();
            triggerRemove();
            // we always need to update objects on the main thread
            updateRunningMainThreadDirtyCellPositions();
            
            if (taskRunner.hasAddUpdateRemoveJobs())
            {
                if (multiplayer)
                {
                    // Multiplayer jobs read a private copy of the terrain heights. A new instance
                    // is made whenever the field is null or still points at the park's data, and a
                    // later copyFrom refreshes it, so terrain edits between snapshots do not reach
                    // running jobs.
                    if(landPatchHeights == null || landPatchHeights == park.terrainData.landPatchHeights)
                        landPatchHeights = new LandPatchHeights(park.xSize,park.zSize);
                    landPatchHeights.copyFrom(park.terrainData.landPatchHeights);
                }
                taskRunner.startAddUpdateRemoveJobs();
                state = UpdateState.WaitingForAddUpdateRemove;
            }
            else if (dirtyCellPositionMainThreadRequestsRunning.Count > 0 || hasAnyRemoveScoreChangedListenerRequests)
            {
                if (multiplayer)
                {
                    if(landPatchHeights == null || landPatchHeights == park.terrainData.landPatchHeights)
                        landPatchHeights = new LandPatchHeights(park.xSize,park.zSize);
                    landPatchHeights.copyFrom(park.terrainData.landPatchHeights);
                }
               
                // Listener or main-thread changes alone still need the visibility steps, though no
                // add/update/remove jobs are started.
                state = UpdateState.WaitingForAddUpdateRemove;
            }

            if (multiplayer && resynchronizeNetworkTickCounts) // if part of the update was skipped somewhere, proceed with whatever came after
            {
                resynchronizeNetworkTickCounts = false;
                if (state == UpdateState.UpdatingGrid)
                    state = UpdateState.WaitingForAddUpdateRemove;
            }
        }

        // The add/update/remove jobs are finished, so the cells they dirtied are known; their
        // visibility and any queued solid-cover jobs start here.
        if (state == UpdateState.WaitingForAddUpdateRemove && !taskRunner.hasAddUpdateRemoveJobs() && !taskRunner.isRunningAddUpdateRemoveJobs())
        {
            triggerDirtyCellPositions();
            
            if (taskRunner.hasUpdateVisibilitySolidCoversJobs())
            {
                taskRunner.startUpdateVisibilitySolidCoversJobs();
            }

            state = UpdateState.WaitingForAddUpdateRemoveVisibility;
        }
        
        // A second visibility round for main-thread requests starts after the first round is done.
        if (state == UpdateState.WaitingForAddUpdateRemoveVisibility && !taskRunner.hasUpdateVisibilitySolidCoversJobs() && !taskRunner.isRunningUpdateVisibilitySolidCoversJobs())
        {
            triggerMainThreadDirtyCellPositions();
            
            if (taskRunner.hasUpdateVisibilitySolidCoversJobs())
            {
                taskRunner.startUpdateVisibilitySolidCoversJobs();
            }

            state = UpdateState.WaitingForMainThreadUpdateVisibility;
        }
        
        // In live multiplayer, reports completion for the recorded tick; replay mode skips the
        // command.
        if (state == UpdateState.WaitingForMainThreadUpdateVisibility && !taskRunner.hasUpdateVisibilitySolidCoversJobs() && !taskRunner.isRunningUpdateVisibilitySolidCoversJobs())
        {
            if (multiplayer && !CommandController.Instance.multiplayerController.isReplayMode)
                CommandController.Instance.addCommand(new VisibilityGridUpdateDoneCommand(executeUntilNetworkTickCount), null, true);
            state = UpdateState.WaitingForOthers;
        }

        // Results go live only here, so score and cover events fire once per cycle, after all jobs
        // for it are done.
        if (state == UpdateState.WaitingForOthers)
        {
            // while multiplayer we want to wait for others and start processing at the same logic tick
            if (!multiplayer || CommandController.Instance.multiplayerController.isVisibilityGridSynchronized(executeUntilNetworkTickCount))
            {
                state = UpdateState.UpdatingGrid;
                
                updateSolidCoverData(); // before the events
                
                // notify any objects that the score has changed
                // trigger events to any objects "on the main thread" don't allow unity api access from worker threads
                triggerScoreChangedEvents();
                
                // notify any objects that a cover height in the park has changed
                // trigger events to any objects "on the main thread" don't allow unity api access from worker threads
                triggerSolidCoverHeightChangedEvents();

                OnVisibilityGridUpdated?.Invoke();
                
                Debug.Log("Logic Tick #" + CommandController.Instance.logicTickCount() +": Applied visibility grid changes");
            }
        }
    }
    
    /// <summary>
    /// Pending listener request. Equality and hashing use the cell and behaviour but not the
    /// handler, so the request sets hold at most one request per cell and behaviour pair.
    /// </summary>
    private struct ScoreChangedListenerMetadata
    {
        public VisibilityGridCell cell;
        public SerializedMonoBehaviour serializedMonoBehaviour;
        public ScoreChangedHandler handler;

        public bool Equals(ScoreChangedListenerMetadata other)
        {
            return cell.Equals(other.cell) && Equals(serializedMonoBehaviour, other.serializedMonoBehaviour);
        }

        public override bool Equals(object obj)
        {
            return obj is ScoreChangedListenerMetadata m && Equals(m);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two field hashes, with 0 for a missing behaviour, multiplying by
                // 397 so that swapped values hash differently.
                return (cell.GetHashCode() * 397) ^ (serializedMonoBehaviour != null ? serializedMonoBehaviour.GetHashCode() : 0);
            }
        }
    }
}
