/*
 * Finds a route between two park positions with A*, one node expansion per call to isFinished. The
 * constructor borrows a pooled PathfindingData, caches start and target nodes by tile and puts the
 * start node in the heap. run, runDebug or an outside caller then keep calling isFinished, which
 * pops the lowest-f node and gets its neighbours and step costs from fillReachableNodesList and
 * calculateCosts. Station nodes let a search jump from a ride's queue entrance to the exit of
 * another station of that ride. retrievePath then walks parent links back from the target, and
 * dispose returns the pooled data.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using ProtoBuf;
using JetBrains.Annotations;


/// <summary>
/// A* algorithm implementation for finding a path from one place in the park to another.
/// </summary>
public class Pathfinding
{
    /// <summary>
    /// Stack of reusable pathfinding data. Reusing allocated memory is critical for performance here.
    /// </summary>
    private static Stack<PathfindingData> pathfindingDataStack = new Stack<PathfindingData>(100);
    
    /// <summary>
    /// Scales a walked step's summed x, y and z distance. At 1.0, a step's base cost equals that
    /// distance.
    /// </summary>
    private const float costsPerUnitWalked = 1.0f;
    /// <summary>
    /// Turns a ride's entrance fee per unit of distance travelled into path cost, so rides that
    /// charge more for a given distance rank as more expensive routes.
    /// </summary>
    private const float costsPerPricePerTravelledDistanceOnRide = 100.0f;

    //contains all necessary path finding data that's retrieved from the pool at runtime.
    public class PathfindingData
    {
        /// <summary>
        /// fillReachableNodesList compares neighbours with these two nodes by reference, so these
        /// two tiles are accepted even where walking checks would reject them.
        /// </summary>
        public PathNode startNode;
        public PathNode targetNode;
        /// <summary>
        /// The agent supplies the cost multiplier for each step and decides which rides it may use
        /// for pathfinding.
        /// </summary>
        public IPathfindingAgent pathfindingAgent;
        /// <summary>
        /// Built once for each pooled instance, using the park size at that moment, and cleared
        /// between searches.
        /// </summary>
        public NodeCache nodeCache;
        
        //open nodes to be expanded
        public BinaryHeap<PathNode> openNodes = new BinaryHeap<PathNode>(500, new Comparer());

        //node already expanded
        public List<PathNode> closedNodes = new List<PathNode>(500);

        //which nodes we can reach from a node (cached to avoid allocation-deallocation operations)
        public List<PathNode> reachableNodes = new List<PathNode>(4);
        
        /// <summary>
        /// Allocates a fresh node on each call.
        /// </summary>
        public PathNode getPathNodeInstance()
        {
            return new PathNode();
        }

        public void returnPathNodeInstance(PathNode pathNode)
        {
            
        }
        
        /// <summary>
        /// Runs before the instance goes back on the pool stack. The nodes themselves are dropped
        /// with the cache rather than reset one by one, so a reused instance starts with no
        /// discovered tiles.
        /// </summary>
        public void clear()
        {
            openNodes.Clear();
            closedNodes.Clear();
            reachableNodes.Clear();
            
            if(nodeCache != null)
                nodeCache.clear();
        }

        /// <summary>
        /// Maps each tile to the one PathNode created for it during a search, so every route that
        /// reaches a tile shares that node's g, f and parent values.
        /// </summary>
        public class NodeCache
        {
            private int xSize, ySize, zSize; //park dimensions

            /// <summary>
            /// Keyed by the flattened index from getPathNodeIndex.
            /// </summary>
            private Dictionary<int, PathNode> pathNodes = new Dictionary<int, PathNode>(500); //contains all nodes that have been discovered so far

            public NodeCache(int x, int y, int z)
            {
                this.xSize = x;
                this.ySize = y;
                this.zSize = z;
            }

            /// <summary>
            /// Stores the node under its tile's index, replacing any node already there, and
            /// returns the same node.
            /// </summary>
            public PathNode cacheNode(PathNode node)
            {
                this.pathNodes[this.getPathNodeIndex((int) node.tile.x, node.tile.y, (int) node.tile.z)] = node;
                return node;
            }

            /// <summary>
            /// Returns null when the tile has not yet been discovered in the current search.
            /// Callers use that null to decide whether to create a node.
            /// </summary>
            public PathNode getNodeAt(int x, float y, int z)
            {
                int index = this.getPathNodeIndex(x, y, z);
                
                PathNode pathNode = null;
                
                pathNodes.TryGetValue(index, out pathNode);
                
                return pathNode;
            }
            
            /// <summary>
            /// Flattens a tile into one integer and counts y in half-unit steps. For example, with
            /// xSize 10 and a stored ySize of 20, tile (3, 1.5, 2) gives 3 + 3 * 10 + 2 * 10 * 40 =
            /// 833.
            /// </summary>
            private int getPathNodeIndex(int x, float y, int z)
            {
                return (int) x + (int)Mathf.RoundToInt(y / 0.5f) * this.xSize + z * this.xSize * (int) Mathf.RoundToInt(this.ySize / 0.5f);
            }
            
            public void clear()
            {
                this.pathNodes.Clear(); 
            }
        }
    }
    
    /// <summary>
    /// Null when the constructor returned before borrowing data, and again after dispose.
    /// isFinished and run treat null as a finished search.
    /// </summary>
    private PathfindingData pathfindingData;
    
    private int fX; //start X
    private int fZ; //start Z
    private int tX; //target X
    private int tZ; //target Z
    private float fY; //start Y
    private float tY; //target Y
    
	/// <summary>
	/// These are the same instances stored in the node cache. retrievePath stops when it reaches
	/// startNode by reference.
	/// </summary>
	private PathNode startNode;
	private PathNode targetNode;
    private List<PathNode> path;
    
    /// <summary>
    /// Set by the caller after construction and before the search runs. It allows StationPathNode
    /// jumps through rides.
    /// </summary>
    public bool canUseTransportRides = false;
    /// <summary>
    /// The constructor turns this on when either end lies on land that is neither owned nor held
    /// with support rights. The ownership filter is then skipped for the whole search.
    /// </summary>
    private bool canUseUnownedLandPatches = false;
    /// <summary>
    /// Set only when the target node is popped from the heap. If the heap runs empty first, this
    /// stays false and retrievePath returns an empty list.
    /// </summary>
    private bool pathExists = false;

    
    [CanBeNull]
    public PathFindingDebugger pathFindingDebugger;

    /// <summary>
    /// Each early return leaves a search that is already finished. A Person that the connectivity
    /// map says cannot reach the target gets no data at all. A missing block leaves borrowed data
    /// with an empty heap, which dispose still has to return.
    /// </summary>
    public Pathfinding(Vector3 from, Vector3 to, IPathfindingAgent pathfindingAgent)
    {
        // Only Person agents are checked against the connectivity map; other agents go straight to
        // the search.
        if(pathfindingAgent is Person && !ConnectivityMapper.Instance.canReach(pathfindingAgent as Person, from, to))
            return;
        
        pathfindingData = getPathfindingData();
        
        Block fromBlock = GameController.Instance.park.blockData.getBlock(from);
        Block toBlock = GameController.Instance.park.blockData.getBlock(to);
        
        LandPatch fromLandPatch = GameController.Instance.park.getTerrain(from);
        LandPatch toLandPatch = GameController.Instance.park.getTerrain(to);
        
        canUseUnownedLandPatches = (fromLandPatch.Ownership != OwnershipState.OWNED && fromLandPatch.Ownership != OwnershipState.SUPPORT_RIGHTS) || (toLandPatch.Ownership != OwnershipState.OWNED && toLandPatch.Ownership != OwnershipState.SUPPORT_RIGHTS);
        
        //early returning on empty blocks
        if(fromBlock == null || toBlock == null)
            return;
            
        // Start and target use the blocks' tile coordinates, so both are snapped to the block
        // grid.
        this.fX = fromBlock.tilePosition.x;
        this.fY = fromBlock.tilePosition.y;
        this.fZ = fromBlock.tilePosition.z;
 
        this.tX = toBlock.tilePosition.x;
        this.tY = toBlock.tilePosition.y;
        this.tZ = toBlock.tilePosition.z;

        // Both end nodes are cached before the search so that neighbours on these tiles resolve to
        // these exact instances.
        this.startNode = pathfindingData.getPathNodeInstance();
        this.startNode.tile.x = this.fX;
        this.startNode.tile.y = this.fY;
        this.startNode.tile.z = this.fZ;
        pathfindingData.nodeCache.cacheNode(this.startNode);

        this.targetNode = pathfindingData.getPathNodeInstance();
        this.targetNode.tile.x = this.tX;
        this.targetNode.tile.y = this.tY;
        this.targetNode.tile.z = this.tZ;
        pathfindingData.nodeCache.cacheNode(this.targetNode);
        
        pathfindingData.startNode = startNode;
        pathfindingData.targetNode = targetNode;
        pathfindingData.pathfindingAgent = pathfindingAgent;
        
        // Only the start node is open at first. Its g and f are still 0, so it is the first node
        // extracted.
        pathfindingData.openNodes.Insert(this.startNode);
    }

    /// <returns>true if the path has been fully found.</returns>
    public bool isFinished()
    {
        // Each call advances the search by exactly one node. It returns true without doing work
        // when there is no data or no open node (no route), true when the popped node is the
        // target, and false after expanding any other node.
        if (pathfindingData == null || pathfindingData.openNodes.Count <= 0)
        {
            return true;
        }

        // Nodes come out lowest f first, as ordered by Comparer. isOpen is cleared because the
        // node has now left the heap.
        PathNode expandedNode = pathfindingData.openNodes.ExtractMin();
        expandedNode.isOpen = false;
        
            
        //if the target node has been found, end algorithm
        if (expandedNode.isEqualTo(this.targetNode))
        {
            this.pathExists = true;
            return true;
        }
        
        this.expandNode(expandedNode);
        
        return false;
    }

    /// <summary>
    /// The field is nulled after the data is returned, so a second dispose does not push the same
    /// instance onto the pool twice.
    /// </summary>
    private void returnPathfindingData()
    {
        if (pathfindingData != null)
        {
            Pathfinding.returnPathfindingData(pathfindingData);
            pathfindingData = null;
        }
    }
    
    /// <summary>
    /// runs the path finding algorithm as often as neccessary to complete the path.
    /// </summary>
    public void run()
    {
        // Keeps calling isFinished synchronously until it reports true. The loop condition also
        // stops it once no open nodes remain.
        while(pathfindingData != null && pathfindingData.openNodes.Count > 0)
        {
            if (this.isFinished())
            {
                break;
            }
        }
    }

    /// <summary>
    /// Without this call, the borrowed data never returns to the pool and later searches allocate
    /// new instances.
    /// </summary>
    public void dispose()
    {
        this.returnPathfindingData();
    }

    /// <summary>
    /// Coroutine form of run for inspection. Before each step it publishes the live open and closed
    /// lists to the debugger. It then waits 0.1 seconds between steps, or a single frame when
    /// stepThrough is true.
    /// </summary>
    public IEnumerator runDebug(bool stepThrough)
    {
        while (pathfindingData.openNodes.Count > 0)
        {
            if (this.pathFindingDebugger != null)
            {
                pathFindingDebugger.openNodes = pathfindingData.openNodes.List;
                pathFindingDebugger.closedNodes = pathfindingData.closedNodes;
            }
            
            if (this.isFinished())
            {
                yield break;
            }
            
            
            if (!stepThrough)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                yield return null;
            }
        }

    }

    /// <summary>
    /// The lock guards the shared static stack. Searches are built on the scheduler's worker thread
    /// but disposed from the main thread in setCompleted.
    /// </summary>
    private static PathfindingData getPathfindingData()
    {
        lock (pathfindingDataStack)
        {
            if (pathfindingDataStack.Count > 0)
            {
                return pathfindingDataStack.Pop();
            }

            // The node cache receives the park's y size counted in half-unit steps.
            return new PathfindingData {
                nodeCache = new PathfindingData.NodeCache(
                    GameController.Instance.park.xSize,
                    Mathf.RoundToInt(GameController.Instance.park.ySize / 0.5f),
                    GameController.Instance.park.zSize
                ),
            };
        }
    }

    /// <summary>
    /// Clearing before the push means an instance taken from the stack is ready for a new search.
    /// </summary>
    private static void returnPathfindingData(PathfindingData pathfindingData)
    {
        lock (pathfindingDataStack)
        {
            pathfindingData.clear();
            pathfindingDataStack.Push(pathfindingData);
        }
    }

    /// <summary>
    /// Drops all pooled instances. Later searches build new ones sized to the park at that time.
    /// </summary>
    public static void cleanup()
    {
        pathfindingDataStack.Clear();
    }
    
    /// <summary>
    /// Orders the heap by ascending f, so ExtractMin yields the node with the lowest estimated
    /// total cost.
    /// </summary>
    private class Comparer : IComparer<PathNode>
    {
        public int Compare(PathNode x, PathNode y)
        {
            return x.f.CompareTo(y.f);
        }
    }
    
    /// <summary>
    /// Calculates children of a given node that are reachable and might be used in finding a path.
    /// </summary>
    /// <param name="expandedNode"></param>
    private void expandNode(PathNode expandedNode)
    {
        // Marking the node expanded closes it. Any later neighbour list that reaches it skips it,
        // so each tile is expanded at most once per search.
        expandedNode.expanded = true;
        
        pathfindingData.closedNodes.Add(expandedNode);
        pathfindingData.reachableNodes.Clear();

        // Fills the shared reachableNodes list; node subclasses such as StationPathNode decide
        // what the neighbours are.
        expandedNode.fillReachableNodesList(pathfindingData, this.canUseTransportRides, this.canUseUnownedLandPatches);

        
        for (int i = 0; i < pathfindingData.reachableNodes.Count; i++)
        {
            PathNode reachableNode = pathfindingData.reachableNodes[i];
            
            //calculating potential new path node parameters
            float dX = Mathf.Abs(reachableNode.tile.x - pathfindingData.targetNode.tile.x);
            float dY = Mathf.Abs(reachableNode.tile.y - pathfindingData.targetNode.tile.y);
            float dZ = Mathf.Abs(reachableNode.tile.z - pathfindingData.targetNode.tile.z);

            if (reachableNode.expanded)
            {
                continue;
            }

            // g adds the step cost and the node's extra costs to the parent's accumulated cost.
            // For example, a parent with g 4, a step cost of 1.5 and costs 0 gives g 5.5.
            float g = reachableNode.calculateCosts(expandedNode, pathfindingData.pathfindingAgent) + reachableNode.costs + expandedNode.g; // calculates the 'distance' between the current node and the starting node
            // The heuristic is the straight-line distance in tile units, y included. A neighbour 3
            // tiles along x and 4 along z from the target gets h 5, so with g 5.5 its f is 10.5.
            float h = Mathf.Sqrt(dX * dX + dY * dY + dZ * dZ); //calculates the 'distance' of the current node to the target node
            float f = g + h;

            bool isOpen = reachableNode.isOpen;

            
            // An open node keeps its current parent only when the new f is larger. An equal f also
            // replaces the parent.
            if (isOpen && f > reachableNode.f)
                continue;

            reachableNode.parentNode = expandedNode;
            reachableNode.g = g;
            reachableNode.f = f;

            // Nodes not yet in the heap are inserted. Nodes already open only have their values
            // overwritten in place.
            if (!isOpen)
            {
                reachableNode.isOpen = true;
                pathfindingData.openNodes.Insert(reachableNode);
            }
                
        }
    }

    /// <summary>
    /// Fills the list from the target back to the start, so index 0 is the target and the last
    /// entry is the start. Nothing is added when no route was found.
    /// </summary>
    public void retrievePath(List<PathNode> path)
    {
        path.Clear();
        
        if (!pathExists)
        {
            return;
        }
        
        PathNode node = targetNode;
        PathNode lastNode = null;
		
        // The stop check runs after each add, so the start node is included. Equals is not
        // overridden by PathNode, so the loop stops on the exact cached start instance.
        do
        {
            //This can happen if some pathfinding data was changed and is obviously a bug, so just clear, return and cry
            if (node == null)
            {
                path.Clear();
                return;
            }
            
            lastNode = node;
            path.Add(node);
            
            node = node.parentNode;
        }
        while (!startNode.Equals(lastNode)); //stop on reaching the start node
    }
    
    /// <summary>
    /// Same walk as the PathNode overload, but it collects only tile coordinates, again target
    /// first. PathfindingSchedulerJob uses this form for a person's path.
    /// </summary>
    public void retrievePath(List<TileVector3> path)
    {
        path.Clear();
        
        if (!pathExists || targetNode == null)
        {
            return;
        }
        
        PathNode node = targetNode;
        PathNode lastNode = null;
		
        do
        {
            lastNode = node;
            path.Add(node.tile);
            
            node = node.parentNode;
        }
        while (!startNode.Equals(lastNode)); //stop on reaching the start node
    }
    
    /// <summary>
    /// One search-local node per tile. f is g plus the heuristic and orders the heap, g is the
    /// accumulated cost from the start, expanded marks a closed node, isOpen marks a node in the
    /// heap, costs is an extra amount added to g, and parentNode links the route back toward the
    /// start.
    /// </summary>
    public class PathNode
    {
        public float f;        
        public float g;
        public bool expanded;
        public bool isOpen;
        public float costs;
        public TileVector3 tile;
        public PathNode parentNode;

        /// <summary>
        /// Collects the tiles that this node's block connects to, reusing cached nodes and creating
        /// nodes for undiscovered tiles. Adds nothing when the tile has no block.
        /// </summary>
        public virtual void fillReachableNodesList(PathfindingData pathfindingData, bool canUseTransportRides, bool canUseUnownedLandPatches)
        {
            Block block = GameController.Instance.park.blockData.getBlock((int)this.tile.x, this.tile.y, (int)this.tile.z);

            if (block == null)
            {
                return;
            }
            
            foreach (BlockNeighbour ng in block.getConnected())
            {
                PathNode node = pathfindingData.nodeCache.getNodeAt(ng.block.tilePosition.x, ng.block.tilePosition.y, ng.block.tilePosition.z);

                // Start and target are compared by reference, so only those two cached instances
                // skip the walkability and ownership checks.
                bool forcedNode = node == pathfindingData.startNode || node == pathfindingData.targetNode;

                if (!forcedNode && (!ng.block.canPathThrough() || !ng.block.canBeSteppedOn(block, pathfindingData.pathfindingAgent)))
                {
                    continue;
                }

                
                // Only undiscovered tiles are examined for rides and land ownership. A cached tile
                // keeps the node type chosen when it was first discovered.
                if (node == null) 
                {
                    // A queue path that leads to a ride becomes an entering station node, which
                    // lets the search jump to that ride's other stations.
                    if (canUseTransportRides && ng.block is PathToAttraction)
                    {
                        StationController stationController = (ng.block as PathToAttraction).getStationController();
                        Attraction attraction = stationController?.getAttraction();

                        if (attraction != null)
                        {
                            // The ride is skipped when it cannot transport, the agent refuses it,
                            // its queue cannot be entered this network tick, or the station has no
                            // entrance.
                            if ((!attraction.canBeUsedForTransportation() || 
                                    !pathfindingData.pathfindingAgent.canUseForPathfinding(attraction) || 
                                    !attraction.queueCanBeEnteredThisNetworkTick() ||
                                    stationController.getEntrance() == null) &&
                                !forcedNode)
                            {
                                continue;
                            }

                            node = new StationPathNode {
                                stationController = stationController,
                                enter = true
                            };
                        }
                    }
                    
                    
                    // Ownership is checked after a station node may have been built, so a station
                    // on unowned land is still dropped.
                    if (!canUseUnownedLandPatches)
                    {
                        LandPatch landPatch = GameController.Instance.park.getTerrain(ng.block.centerPosition);

                        if (landPatch.Ownership != OwnershipState.OWNED && landPatch.Ownership != OwnershipState.SUPPORT_RIGHTS)
                        {
                            continue;
                        }
                    }

                    // Ordinary tiles, queue paths whose station has no attraction, and any queue
                    // path when transport rides are off all get a plain node.
                    if (node == null)
                    {
                        node = pathfindingData.getPathNodeInstance();
                    }
					
                    node.tile.x = ng.block.tilePosition.x;
                    node.tile.y = ng.block.tilePosition.y;
                    node.tile.z = ng.block.tilePosition.z;
                    
                    pathfindingData.nodeCache.cacheNode(node);
                }
				
                pathfindingData.reachableNodes.Add(node);
            }
        }
        
        
        /// <summary>
        /// Step cost is the summed x, y and z distance times costsPerUnitWalked and the agent's
        /// multiplier, plus RandomGenerator's value scaled by 0.01. For example, a step from (2, 0,
        /// 3) to (3, 0.5, 3) with multiplier 2 costs 1.5 * 1 * 2 = 3 plus the random term.
        /// </summary>
        public virtual float calculateCosts(PathNode fromNode, IPathfindingAgent pathfindingAgent)
        {
            Block fromBlock = GameController.Instance.park.blockData.getBlock((int)fromNode.tile.x, fromNode.tile.y, (int)fromNode.tile.z);
            Block toBlock = GameController.Instance.park.blockData.getBlock((int)tile.x, tile.y, (int)tile.z);

            float distance = Mathf.Abs(tile.x - fromNode.tile.x) + Mathf.Abs(tile.y - fromNode.tile.y) + Mathf.Abs(tile.z - fromNode.tile.z);

            return distance * Pathfinding.costsPerUnitWalked * pathfindingAgent.pathfindingCostsMultiplier(fromBlock, toBlock) + RandomGenerator.Instance().value * 0.01f; // a bit of randomness
            
        }
        
        /// <summary>
        /// Compares tile coordinates rather than references and returns false for null.
        /// </summary>
        public bool isEqualTo(PathNode n2)
        {
            if (n2 == null)
                return false;
            return tile.x == n2.tile.x && this.tile.y == n2.tile.y && tile.z == n2.tile.z;
        }

        /// <summary>
        /// Resets the search values but keeps the tile.
        /// </summary>
        public void clear()
        {
            f = 0;
            g = 0;
            expanded = false;
            isOpen = false;
            costs = 0;
            parentNode = null;
        }
    }

    public class SpecialPathNode : PathNode
    {
        
    }

    /// <summary>
    /// A node on a ride station tile. With enter true it is a queue entrance reached by walking.
    /// With enter false it is the exit of another station of the same ride.
    /// </summary>
    public class StationPathNode : SpecialPathNode
    {
        public StationController stationController;
        public bool enter;

        /// <summary>
        /// An exit node continues like a walked tile. An entrance node's only neighbours are the
        /// exits of the ride's other stations, skipping its own station and any station without an
        /// exit.
        /// </summary>
        public override void fillReachableNodesList(PathfindingData pathfindingData, bool canUseTransportRides, bool canUseUnownedLandPatches)
        {

            if (!enter)
            {
                base.fillReachableNodesList(pathfindingData, canUseTransportRides, canUseUnownedLandPatches);
                return;
            }
            
            //For now assume that a path can exit a queue at any free exit point
            foreach (StationController stationController in this.stationController.getAttraction().getStationControllers())
            {
                if (stationController == this.stationController 
                    || stationController.getExit() == null)
                {
                    continue;
                }
                
                PathNode node = pathfindingData.nodeCache.getNodeAt(
                    stationController.getExit().tilePosition.x,
                    stationController.getExit().tilePosition.y,
                    stationController.getExit().tilePosition.z
                );

                // An exit tile already discovered by walking keeps its plain node, and the step to
                // it is then costed as a walked step.
                if (node == null)
                {
                    node = new StationPathNode
                    {
                        stationController = stationController,
                        enter = false
                    };
                    
                    node.tile.x = stationController.getExit().tilePosition.x;
                    node.tile.y = stationController.getExit().tilePosition.y;
                    node.tile.z = stationController.getExit().tilePosition.z;
                    
                    pathfindingData.nodeCache.cacheNode(node);
                }

                pathfindingData.reachableNodes.Add(node);
            }
        }

        /// <summary>
        /// Riding from an entrance node to an exit node costs the ride's travel time plus the fee
        /// per distance times costsPerPricePerTravelledDistanceOnRide. For example, a fee of 5 over
        /// a distance of 50 adds 5 / 50 * 100 = 10. Any other step onto a station node costs a
        /// walked step plus that station's average waiting time.
        /// </summary>
        public override float calculateCosts(PathNode fromNode, IPathfindingAgent pathfindingAgent)
        {
            if (fromNode is StationPathNode && (fromNode as StationPathNode).enter && !this.enter)
            {
                Attraction attraction = this.stationController.getAttraction();

                StationPathNode stationFrom = fromNode as StationPathNode;
                
                float timeRequired = attraction.calculateRequiredTimeForTransportationBetweenStations(stationFrom.stationController, this.stationController);

                //balance: price per travelled distance
                float travelledDistance = Vector3.Distance(stationFrom.stationController.getEntrance().centerPosition, this.stationController.getExit().centerPosition);
                float pricePerDistance = attraction.entranceFee / travelledDistance;
                
                timeRequired += pricePerDistance * Pathfinding.costsPerPricePerTravelledDistanceOnRide;

                return timeRequired;
            }
            else
            {
                return base.calculateCosts(fromNode, pathfindingAgent) + this.stationController.getAverageWaitingTime();
            }
        }
    }
}
