/*
 * Lays out one queue tile that links to at most two neighbours through connection1 and
 * connection2, forming chains that run from an attraction entrance out to a normal path.
 * Connections are made symmetrically through connectWith, and the entrance reference spreads along
 * the chain through connectToEntrance. triggerDistanceToEntranceCalculation then walks from the
 * tile touching the entrance and numbers every tile's distance. spawnQueueSign places a sign that
 * shows the attraction's status on the end tile, where the chain meets something that is not a
 * PathToAttraction. The static loop-check collections are shared scratch space, and leadsTo clears
 * them after each search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Queue tile whose two connection slots decide walking, handrails, signs and the entrance distance
/// numbering.
/// </summary>
public class Queue : Path, PathToAttraction
{
    [SerializedReference]
    public Block connection1;
    [SerializedReference]
    public Block connection2;
    [SerializedReference]
    public Entrance entrance;

    /// <summary>
    /// When set, connectWithNeighbours does nothing, so the tile keeps only the links made for it
    /// explicitly.
    /// </summary>
    [NonSerialized]
    public bool dontConnect;

    private PathTextSign queueSign;
    private const float maxCenterDist = 0.1f;

    /// <summary>
    /// Hops from the tile touching the entrance (0) along the chain, for example entrance, A=0,
    /// B=1, C=2; getNextQueueTowardsEntrance and onKill compare these values.
    /// </summary>
    public int distanceToEntrance { get; private set; }
    /// <summary>
    /// True when spawnQueueSign found an entrance with an attraction and a connection that is not a
    /// PathToAttraction, meaning this is the tile where guests join.
    /// </summary>
    public bool isEndOfQueue { get; private set; }

    // this variable is temporarily used to avoid cyclic calls
    // when chaning connectivity of neighbouring queues
    private static HashSet<Queue> loopCheckClosedList;
    /// <summary>
    /// Depth-first work stack for leadsTo; it is static and shared, so leadsTo empties it again
    /// before returning.
    /// </summary>
    private static Stack<Queue> loopCheckOpenList;

    public override void eventFixedStart()
    {
        base.eventFixedStart();
        spawnQueueSign();
    }

    /// <summary>
    /// New tiles look for neighbours to link with, while loaded tiles already hold their
    /// connections and only need their distances renumbered.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        if (!isDeserialized)
        {
            connectWithNeighbours();
        }
        else
        {
            triggerDistanceToEntranceCalculation();
        }
    }

    protected override bool canBeSplitByWalls()
    {
        return false;
    }

    /// <summary>
    /// Ranks the orthogonal neighbours and connects them from highest priority down, so an entrance
    /// (10) takes a slot before a queue with a free slot (2), a fully linked queue (1) or any other
    /// block (0).
    /// </summary>
    protected void connectWithNeighbours()
    {
        if (this.dontConnect)
            return;

        // The comparer never returns 0, so several neighbours with the same priority can be added
        // without a duplicate-key exception; it also sorts descending.
        SortedList<int, Block> connectionOrder = new SortedList<int, Block>(new QueueConnectionOrderComparer<int>());

        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            //Ignore diagonal blocks
            if ((neighbour.sideBit & (15 << 4)) != 0) continue;

            Block block = neighbour.block;
            int priority = 0;
            if (block is Entrance)
            {
                priority += 10;
            }
            else
            {
                Queue queue = (block as Queue);
                if (queue != null)
                {
                    priority++;

                    // if it is a queue that branches off, we want to prioritize it second after the entrance
                    if (queue.connection1 == null || queue.connection2 == null)
                    {
                        priority++;
                    }
                }
            }
            connectionOrder.Add(priority, block);
        }

        foreach (KeyValuePair<int, Block> pair in connectionOrder)
        {
            connectWith(pair.Value);
        }
    }

    /// <summary>
    /// A removed neighbour frees its slot and the tile looks for links again; an added block that
    /// is not a queue gets linked directly, while added queues are not connected from here.
    /// </summary>
    public override void onNeighbouringBlockChanged(Block changedBlock, bool removed)
    {
        base.onNeighbouringBlockChanged(changedBlock, removed);

        if (removed)
        {
            removeConnection(changedBlock);
            connectWithNeighbours();
        }
        else if (!(changedBlock is Queue))
        {
            connectWith(changedBlock);
        }
    }

    /// <summary>
    /// Drops links that can no longer be walked or no longer have a slot; updateVisuals is false
    /// because the sign is respawned right after.
    /// </summary>
    protected override void onConnectivityChanged()
    {
        base.onConnectivityChanged();

        // remove connections with neighbours that can no longer be accessed.
        if (connection1 != null)
        {
            if(!canMoveBetweenThisAnd(connection1) || !openConnectionSlotsExistBetweenThisAnd(connection1)) removeConnection(connection1, false);
        }
        if (connection2 != null)
        {
            if(!canMoveBetweenThisAnd(connection2) || !openConnectionSlotsExistBetweenThisAnd(connection2)) removeConnection(connection2, false);
        }

        spawnQueueSign();
    }

    public override void recalculateConnections()
    {
        base.recalculateConnections();
        connectWithNeighbours();
    }

    /// <summary>
    /// Refuses a new link when both slots already hold PathToAttraction blocks, when the other
    /// queue or entrance belongs to a different entrance, or when the other queue already leads
    /// back to this one, which would close a loop; existing partners always pass.
    /// </summary>
    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        if (this.connection1 == otherBlock || this.connection2 == otherBlock)
        {
            return true;
        }

        if (connection1 is PathToAttraction && connection2 is PathToAttraction)
        {
            return false;
        }

        if (otherBlock is Queue)
        {
            var queue = (Queue)otherBlock;

            if (entrance != null && queue.entrance != null && entrance != queue.entrance)
            {
                return false;
            }

            if (leadsTo(queue))
            {
                return false;
            }
        }

        if (otherBlock is Entrance && entrance != null && entrance != otherBlock) return false;

        return base.hasOpenSlotForConnectingWith(otherBlock, forward);
    }

    /// <summary>
    /// Depth-first search over Queue links starting at this tile; it returns true if otherBlock is
    /// reachable. Non-queue connections end the walk, and the closed set keeps a chain from being
    /// visited twice.
    /// </summary>
    private bool leadsTo(Block otherBlock)
    {
        if (loopCheckOpenList == null)
        {
            loopCheckOpenList = new Stack<Queue>();
        }
        if (loopCheckClosedList == null)
        {
            loopCheckClosedList = new HashSet<Queue>();
        }

        // The start tile is pushed first, so leadsTo(this) is true.
        loopCheckOpenList.Push(this);

        bool foundOtherBlock = false;
        while (loopCheckOpenList.Count > 0)
        {
            Queue current = loopCheckOpenList.Pop();


            if (current == otherBlock)
            {
                foundOtherBlock = true;
                break;
            }

            loopCheckClosedList.Add(current);

            Queue connection1asQueue = (current.connection1 as Queue);
            if (connection1asQueue != null && !loopCheckClosedList.Contains(connection1asQueue))
            {
                loopCheckOpenList.Push(connection1asQueue);
            }

            Queue connection2asQueue = (current.connection2 as Queue);
            if (connection2asQueue != null && !loopCheckClosedList.Contains(connection2asQueue))
            {
                loopCheckOpenList.Push(connection2asQueue);
            }
        }

        // Both collections are emptied on every path out of the loop, including the early break,
        // so the next call starts fresh.
        loopCheckOpenList.Clear();
        loopCheckClosedList.Clear();

        return foundOtherBlock;
    }

    /// <summary>
    /// Links this tile with block and updates the partner, the entrance, the signs and the
    /// distances. Calls that return early leave nothing changed.
    /// </summary>
    public void connectWith(Block block)
    {
        // Stops the mutual call below: when the partner calls connectWith back, it already finds
        // this link and returns here.
        if (this.connection1 == block || this.connection2 == block)
            return;

        // early out if block is not a path or a path to an attraction
        // unless it's an employee path
        if ((!(block is Path) && !(block is PathToAttraction)) || block is EmployeePath)
            return;

        // check if blocks are attached on diagonal corners. This is not allowed.
        if ((getAdjacentSideBit(block) & 15 << 4) != 0)
        {
            return;
        }

        // Check if we can connect queues and entrances
        if (!openConnectionSlotsExistBetweenThisAnd(block)) return;

        // Check if the ownership of landpatches wouldn't change due to the connection moving through them
        if (!canMoveBetweenThisAnd(block)) return;

        if (this.connection1 == null)
        {
            this.connection1 = block;
        }
        else if (this.connection2 == null)
        {
            this.connection2 = block;
        }
        else if (block is PathToAttraction)
        {
            // if both connections have been taken up, we try to connect
            // an attraction with either one of them unless they are both attractions

            if (!(connection1 is PathToAttraction))
            {
                this.connection1 = block;
            }
            else
            {
                this.connection2 = block;
            }
        }
        else
        {
            return; // break here if we can't connect it
        }

        // A queue partner hands its entrance to this tile and is then linked back; an entrance
        // partner becomes this chain's entrance.
        if (block is Queue)
        {
            var queue = (Queue)block;
            this.connectToEntrance(queue.entrance, false);
            queue.connectWith(this);
        }
        else if (block is Entrance)
        {
            this.connectToEntrance((block as Entrance), false);
        }

        informNeighboursAboutChange(false);
        onConnectivityChanged();

        // make sure the continous queue distance is right by triggering
        // the recalculation function in the first queue connected with the entrance
        if (entrance != null)
        {
            foreach (BlockNeighbour neighbour in entrance.getConnected())
            {
                if (neighbour.block is Queue)
                {
                    (neighbour.block as Queue).triggerDistanceToEntranceCalculation();
                    break;
                }
            }
        }

        // Decorators are spawned through the load-time helper with this game object as key instead
        // of inline.
        ExecuteOnceWhileLoading.add(gameObject, spawnDecorators);
    }

    /// <summary>
    /// Creates, moves or removes the status sign on the end tile. A sign already attached to the
    /// path is reused; otherwise a default sign is made that cannot be refunded, serialized or
    /// destroyed by the player. A path-style sign prefab overrides the global default.
    /// </summary>
    private void spawnQueueSign()
    {
        if (isPreview)
            return;

        isEndOfQueue = false;

        // A continuation is a neighbour that is not a PathToAttraction, such as a normal path,
        // which marks where guests enter the queue.
        bool hasQueueContinuation1 = connection1 != null && !(connection1 is PathToAttraction);
        bool hasQueueContinuation2 = connection2 != null && !(connection2 is PathToAttraction);

        if (entrance != null && entrance.attraction != null && (hasQueueContinuation1 || hasQueueContinuation2))
        {
            isEndOfQueue = true;

            bool newSignCreated = false;
            bool defaultSign = false;

            if (queueSign == null)
            {
                foreach (PathAttachment pa in attachments)
                {
                    if (pa is PathTextSign)
                    {
                        queueSign = pa as PathTextSign;
                        break;
                    }
                }

                if (queueSign == null)
                {
                    PathTextSign qs = AssetManager.Instance.defaultQueueSignGO;

                    if (pathStyle.defaultQueueSignGO != null)
                    {
                        qs = pathStyle.defaultQueueSignGO;
                    }

                    queueSign = Instantiate(qs);
                    queueSign.canBeRefunded = false;
                    queueSign.dontSerialize = true;
                    queueSign.isPreview = isPreview;
                    queueSign.setCanBeDestroyedByPlayer(false);
                    
                    newSignCreated = true;
                    defaultSign = true;
                }
            }

            // The controller is added only once, so its default-sign flag is set only when a sign
            // first gets one.
            var queueController = queueSign.GetComponent<QueueSignController>();
            if (queueController == null)
            {
                queueController = queueSign.gameObject.AddComponent<QueueSignController>();
                queueController.setIsDefaultSign(defaultSign);
            }

            queueController.setAttraction(entrance.attraction);

            Vector3 otherConnectionCenterPosition;

            // The sign faces the continuation, which is connection1 if it qualifies, otherwise
            // connection2.
            if (hasQueueContinuation1)
            {
                otherConnectionCenterPosition = connection1.centerPosition;
            }
            else
            {
                otherConnectionCenterPosition = connection2.centerPosition;
            }

            Vector3 queueSignForward = otherConnectionCenterPosition - centerPosition;
            queueSignForward.y = 0;
            queueSignForward.Normalize();

            //offset position half a tile to center it
            Vector3 queueSignPosition = centerPosition + queueSignForward / 2;

            //Align the y position to the entrance
            queueSignPosition.y = getTopSideY(queueSignPosition);

            queueSign.transform.forward = queueSignForward;
            
            // Only a freshly made sign is attached and initialized; a reused attachment is just
            // repositioned.
            if (newSignCreated)
            {
                queueSign.attachToPath(this);
                queueSign.Initialize();
            }

            queueSign.transform.position = queueSignPosition;

            updateQueueSignColor();
        }
        else if (queueSign != null)
        {
            queueSign.Kill();
            queueSign = null;
        }
    }

    /// <summary>
    /// A player placing a destroyable text sign on the end tile makes spawnQueueSign search the
    /// attachments again, so the first text sign found becomes the status sign; a replaced sign is
    /// killed.
    /// </summary>
    public override void addAttachment(PathAttachment attachment)
    {
        base.addAttachment(attachment);
        if (attachment is PathTextSign && isEndOfQueue && attachment.canBeDestroyedByPlayer())
        {
            var tmpQueueSign = queueSign;
            queueSign = null;
            spawnQueueSign();

            if (queueSign != tmpQueueSign && tmpQueueSign != null)
            {
                tmpQueueSign.Kill();
                tmpQueueSign = null;
            }
        }
    }

    /// <summary>
    /// If the player removes the status sign, the tile falls back to a default sign.
    /// </summary>
    public override void onAttachmentRemoved(PathAttachment attachment)
    {
        base.onAttachmentRemoved(attachment);
        if (queueSign == attachment && attachment.canBeDestroyedByPlayer())
        {
            queueSign = null;
            spawnQueueSign();
        }
    }

    protected override PathTileMapper getTileMapper()
    {
        return AssetManager.Instance.queueTileMapper;
    }
    
    /// <summary>
    /// Copies the path's colors into the sign's slots, but only for signs that cannot be painted
    /// themselves (default signs). Extra sign slots take the path's last color: a path with [A,B]
    /// and a sign with 3 slots gives [A,B,B].
    /// </summary>
    private void updateQueueSignColor()
    {
        CustomColors signCustomColors = queueSign.GetComponent<CustomColors>();
        if (signCustomColors != null && !signCustomColors.canDrawColor)
        {
            CustomColors pathColors = GetComponent<CustomColors>();
            if (pathColors != null)
            {
                Color[] colorSource = pathColors.getColors();
                Color[] colorDestination = signCustomColors.getColors();

                for (int i = 0; i < colorDestination.Length; i++)
                {
                    Color replacementColor = colorSource[colorSource.Length - 1];

                    if (i < colorSource.Length)
                    {
                        replacementColor = colorSource[i];
                    }

                    colorDestination[i] = replacementColor;
                }

                signCustomColors.setColors(colorDestination, false);
            }
        }
    }

    /// <summary>
    /// Runs only on the tile linked directly to the entrance: it becomes distance 0, restarts the
    /// entrance's ordered tile list with itself, and passes numbering to its other neighbour if
    /// that is a queue.
    /// </summary>
    private void triggerDistanceToEntranceCalculation()
    {
        if (this.entrance == null)
            return;

        if (connection1 != this.entrance && connection2 != this.entrance)
            return;

        this.distanceToEntrance = 0;
        this.entrance.resetPathToAttractionTilesList();
        this.entrance.pathToAttractionTiles.Add(this);

        if (!(connection1 is Queue) && !(connection2 is Queue))
            return;

        if (connection1 == this.entrance)
        {
            (connection2 as Queue).updateDistanceToEntrance(this);
        }
        else
        {
            (connection1 as Queue).updateDistanceToEntrance(this);
        }
    }

    /// <summary>
    /// Numbers this tile one past previousQueue, appends it to the entrance's list and continues to
    /// the link that is not previousQueue. A tile already in the list stops the walk, so a loop
    /// cannot recurse forever.
    /// </summary>
    private void updateDistanceToEntrance(Queue previousQueue)
    {
        if (entrance == null)
            return;

        if (entrance.pathToAttractionTiles.Contains(this))
        {
            Debug.LogWarning("Cycle detected wile trying to update distance to entrance. Aborting.");
            return;
        }

        if (previousQueue != connection1 && previousQueue != connection2)
        {
            Debug.LogWarning("updateDistanceToEntrance() called from a queue this tile is not connected with!");
            return;
        }

        entrance.pathToAttractionTiles.Add(this);

        distanceToEntrance = previousQueue.distanceToEntrance + 1;

        // Assumes previousQueue is one of the two links (checked above); the opposite slot is the
        // next tile away from the entrance.
        Block nextConnection = connection1;
        if (connection1 == previousQueue)
        {
            nextConnection = connection2;
        }

        if (nextConnection is Queue)
        {
            Queue nextQueue = (nextConnection as Queue);
            nextQueue.updateDistanceToEntrance(this);
        }
    }

    protected override void onCustomColorsChanged()
    {
        base.onCustomColorsChanged();
        if (queueSign != null)
        {
            updateQueueSignColor();
        }
    }

    /// <summary>
    /// Spreads entrance along every connected queue and renumbers the distances. The early return
    /// on an unchanged entrance ends the recursion, because each tile stores the value before
    /// passing it on. A null entrance is only accepted when removal is true.
    /// </summary>
    public void connectToEntrance(Entrance entrance, bool removal)
    {
        if (entrance == null && !removal || this.entrance == entrance)
            return;

        this.entrance = entrance;

        spawnQueueSign();

        if (connection1 != null && connection1 is Queue)
        {
            (connection1 as Queue).connectToEntrance(entrance, removal);
        }

        if (connection2 != null && connection2 is Queue)
        {
            (connection2 as Queue).connectToEntrance(entrance, removal);
        }

        triggerDistanceToEntranceCalculation();
    }

    /// <summary>
    /// A handrail goes on a side whose neighbour is missing or not linked to this tile, unless a
    /// wall already takes its place.
    /// </summary>
    protected override bool needsHandrailAt(int dx, int dz, int side)
    {
        Block block = blockData.getBlock(centerPosition, dx, 0, dz);
        bool isNeighbourNotConnected = block == null || !block.isConnectedTo(this);

        if (isNeighbourNotConnected && isHandrailReplacedByWall(side)) return false;

        return isNeighbourNotConnected;
    }

    /// <summary>
    /// Moves the walk target so it lies no more than 0.1 from the centre on x and z; for example a
    /// target 0.3 to +x becomes 0.1.
    /// </summary>
    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        Vector3 delta = walkTo - centerPosition;
        if (delta.x < -0.1f)
        {
            walkTo.x += -0.1f - delta.x;
        }
        else if (delta.x > maxCenterDist)
        {
            walkTo.x += maxCenterDist - delta.x;
        }

        if (delta.z < -0.1f)
        {
            walkTo.z += -0.1f - delta.z;
        }
        else if (delta.z > maxCenterDist)
        {
            walkTo.z += maxCenterDist - delta.z;
        }

        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }

    public override float getMinWalkRange()
    {
        return 0.4f;
    }

    public override float getMaxWalkRange()
    {
        return 0.6f;
    }

    /// <summary>
    /// Reports full only on the end tile with a station: more than 5 people on it, or more than 3
    /// while the last queueing guest is almost stopped (speed under 0.1).
    /// </summary>
    public bool isFull()
    {
        if (!isEndOfQueue)
        {
            return false;
        }

        StationController stationController = getStationController();
        if (stationController == null)
        {
            return false;
        }

        if (this.PeopleOnBlock > 3 && stationController.queueingPeople.Count > 0)
        {
            if (stationController.queueingPeople[stationController.queueingPeople.Count - 1].velocity.sqrMagnitude < 0.01f
                || this.PeopleOnBlock > 5)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An entrance link clears the entrance along the whole chain before the slot is emptied, so
    /// downstream tiles drop it as well.
    /// </summary>
    public void removeConnection(Block other, bool updateVisuals = true)
    {
        if (this.connection1 == other || this.connection2 == other)
        {
            if (other is Entrance)
            {
                this.connectToEntrance(null, true);
            }
        }

        if (this.connection1 == other)
        {
            this.connection1 = null;
        }
        else if (this.connection2 == other)
        {
            this.connection2 = null;
        }

        if (updateVisuals)
        {
            this.spawnHandrails();
            this.spawnCorrectTile();
        }
    }

    public override PathStyleContainer getPathStyleContainer()
    {
        return AssetManager.Instance.queueStyles;
    }

    /// <summary>
    /// Movement links exist only with the two stored connections, and never with employee paths or
    /// exits.
    /// </summary>
    protected override bool canConnectWith(Block otherBlock, Vector3 forward)
    {
        return !(otherBlock is EmployeePath || otherBlock is Exit) && (otherBlock == connection1 || otherBlock == connection2) && base.canConnectWith(otherBlock, forward);
    }

    /// <summary>
    /// Blocks walking from an owned or support-rights land patch into one that is neither, while
    /// any move that starts outside owned land is allowed.
    /// </summary>
    protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
    {
        if (!base.canMoveFromThisTo(otherBlock, forward))
            return false;

        var landPatch1 = this.getRegisteredAtLandPatch();
        var landPatch2 = otherBlock.getRegisteredAtLandPatch();

        return (landPatch1.Ownership != OwnershipState.OWNED && landPatch1.Ownership != OwnershipState.SUPPORT_RIGHTS) || (landPatch2.Ownership == OwnershipState.OWNED || landPatch2.Ownership == OwnershipState.SUPPORT_RIGHTS);
    }
    
    public override List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
    {
        if(!forPathAttachment.canBuildOnQueues)
        {
            return new List<PathAttachmentPoint>();
        }
        
        
        return base.getAttachmentPoints(forPathAttachment);
    }

    /// <summary>
    /// Returns a linked queue with a smaller distance, checking connection1 first, or null at the
    /// head of the queue.
    /// </summary>
    public Queue getNextQueueTowardsEntrance()
    {
        Queue q1 = connection1 as Queue;
        Queue q2 = connection2 as Queue;

        if (q1 != null && q1.distanceToEntrance < distanceToEntrance)
        {
            return q1;
        }
        else if (q2 != null && q2.distanceToEntrance < distanceToEntrance)
        {
            return q2;
        }

        return null;
    }

    /// <summary>
    /// Slots are cleared before propagating, so the entrance removal sent down the chain cannot
    /// come back here; only neighbours farther from the entrance lose it, while the side toward the
    /// entrance keeps it.
    /// </summary>
    protected override void onKill()
    {
        Block saved1 = connection1;
        Block saved2 = connection2;
        connection1 = null;
        connection2 = null;

        if (saved1 is Queue)
        {
            Queue asQueue = saved1 as Queue;
            if (asQueue.distanceToEntrance > distanceToEntrance)
            {
                asQueue.connectToEntrance(null, true);
            }
        }

        if (saved2 is Queue)
        {
            Queue asQueue = saved2 as Queue;
            if (asQueue.distanceToEntrance > distanceToEntrance)
            {
                asQueue.connectToEntrance(null, true);
            }
        }

        base.onKill();
    }

    public override bool onOpenInfoWindow()
    {
        base.onOpenInfoWindow();
        return entrance != null && entrance.onOpenInfoWindow();
    }

    public StationController getStationController()
    {
        if (entrance == null)
        {
            return null;
        }
        return entrance.getStationController();
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // Old saves get their entrance link after every queue is loaded, so the entrance is not
        // claimed by a different tile first.
        if (context.header.savegameVersion <= 4)
        {
            // we need to perform this action after all queues
            // have established their connections, otherwise the entrance
            // could be connected with this queue instead
            Deserializer.Instance.addAfterDeserializationHandler(() =>
            {
                if (connection1 is Entrance)
                {
                    connectToEntrance(connection1 as Entrance, false);
                }
                else if (connection2 is Entrance)
                {
                    connectToEntrance(connection2 as Entrance, false);
                }
            });
        }

        // custom colors were replaced with percentages in the white queue. Change to black to match look from before the update
        if (context.header.savegameVersion < 40 && pathStyleID == "queue3" && customColors != null)
        {
            Deserializer.Instance.addAfterDeserializationHandler(() =>
            {
                customColors.setColor(new Color(185f / 255f, 134f / 255f, 81f / 255f), 1);
            });
        }
    }

    public override string getDebugInfo()
    {
        return base.getDebugInfo()
            + "\nConnection1: " + connection1?.ToString()
            + "\nConnection2: " + connection2?.ToString()
            + "\nDistance to Entrance: " + distanceToEntrance
            + "\nIs end of Queue: " + isEndOfQueue
            + "\nEntrance: " + (entrance != null)
            + "\nStationController: " + (getStationController() != null);
    }
}

/// <summary>
/// Orders keys from largest to smallest and treats equal keys as greater, so the SortedList keeps
/// entries with the same priority instead of rejecting them.
/// </summary>
public class QueueConnectionOrderComparer<TKey> : IComparer<TKey> where TKey : IComparable
{
    public int Compare(TKey x, TKey y)
    {
        int val = y.CompareTo(x);
        if (val == 0)
        {
            // use >= 1 here because the default comparer
            // will otherwise throw an exception if two elements in the
            // same priority category are not comparable
            return 1;
        }
        return val;
    }
}
