/*
 * A behaviour-tree step that picks a random point on the terrain for a person who is not standing
 * on a block. The point lies on the current land patch or on an adjacent one that can be reached
 * without a step in height, and it is written into the data context under outPosition.
 */
using UnityEngine;
using static SerializedMonoBehaviour;

public class DecideNextWalkToTerrainPositionAction : BehaviourTree.Node
{
    private const float walkingRange = 0.1f;

    private Person person;
    private string outPosition;

    LandPatch[] possibleLandPatches = new LandPatch[4];

    public DecideNextWalkToTerrainPositionAction(string outPosition)
    {
        this.outPosition = outPosition;
    }

    public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized,
        SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        person = dataContext.person;
    }

    override protected Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        // This node only handles off-path wandering, so a person on a block makes it fail.
        if (exists(person.currentBlock))
        {
            return Result.FAILED;
        }

        LandPatch currentLandPatch = dataContext.gameController.park.getTerrain(person.currentPosition);

        // A person with no terrain under it is queued for removal on the main thread.
        if (currentLandPatch == null)
        {
            ExecuteOnMainThread.add<ActionSMBKill>().set(person);

            return Result.FAILED;
        }

        int numAvailableLandPatches = 0;
        foreach (var connected in currentLandPatch.getAdjacent())
        {
            LandPatch land = connected.landPatch;
            //skip neighbours in another park area or with water
            if (currentLandPatch.BelongsToPark != land.BelongsToPark || land.hasWater())
                continue;

            // A neighbour tile that holds a block is allowed only if that block is a Path. Empty
            // tiles are allowed.
            Block blockOnTile = dataContext.gameController.park.blockData.getBlock(land.CenterPosition);
            if (exists(blockOnTile))
            {
                //receive path blocks only
                if (!(blockOnTile is Path))
                    continue;
            }

            // Side s of the current patch spans corners s and (s+1)%4. The neighbour's matching
            // corners are (s-1) mod 4 and (s+2)%4. For side 0 that compares current corners 0 and
            // 1 with neighbour corners 3 and 2.
            int heightDiffSide = connected.side;
            int heightDiffSideAdjacent = (connected.side + 1) % 4;
            int heightDiffLand = heightDiffSide - 1;
            if (heightDiffLand < 0)
                heightDiffLand += 4;
            int heightDiffLandAdjacent = (heightDiffSideAdjacent + 1) % 4;

            //check if the shared edge heights match
            if (!(currentLandPatch.h[heightDiffSide] == land.h[heightDiffLand] &&
                  currentLandPatch.h[heightDiffSideAdjacent] == land.h[heightDiffLandAdjacent]))
            {
                continue;
            }

            possibleLandPatches[numAvailableLandPatches] = land;

            numAvailableLandPatches++;
        }

        // With no valid neighbour, the person wanders within its current patch.
        LandPatch next = currentLandPatch;
        if (numAvailableLandPatches > 0)
            next = possibleLandPatches[RandomGenerator.Instance().Range(0, numAvailableLandPatches)];
        Vector3 wanderPoint = new Vector3(next.x, 0, next.z);
        // The offsets stay between 0.1 and 0.9 of a tile from the patch corner, which keeps the
        // point off the patch edges.
        wanderPoint.x += RandomGenerator.Instance().Range(walkingRange, 1f - walkingRange);
        wanderPoint.z += RandomGenerator.Instance().Range(walkingRange, 1f - walkingRange);
        wanderPoint = next.getPoint(wanderPoint);

        dataContext.set(outPosition, wanderPoint);

        return Result.SUCCESS;
    }
}
