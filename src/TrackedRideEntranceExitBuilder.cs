/*
 * Places an entrance or exit for one tracked ride next to that ride's station platform. The
 * builder accepts a position only when an adjacent block is a StationPlatform of trackedRide, and
 * turns the ghost to face away from the closest such platform; the player controls neither height
 * nor rotation. The command carries the ride's objectID besides the block data. The implementation
 * checks the block one step behind the stored forward, replaces the station's existing entrance or
 * exit of the same kind, and links the new object to the ride.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedRideEntranceExitBuilder : BlockBuilder
{
    /// <summary>
    /// Assigned from outside; the placement check and auto-rotation both compare platforms against
    /// it.
    /// </summary>
    [System.NonSerialized]
    public TrackedRide trackedRide;

    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool forceUseHeightMarker()
    {
        return true;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }


    protected override BuildableObject.CanBuild canBuildAt(MultiObjectBuildType multiObjectBuildType,
        bool updateMaterials = false)
    {
        foreach (var adjacentBlock in ghost.GetComponentInChildren<Block>().findAdjacent(ghostPos,
            gameController.park.blockData))
        {
            // Blocks that aren't platforms are ignored; the first platform passing both checks
            // hands over to the base check.
            if (adjacentBlock.block is StationPlatform)
            {

                var stationPlatformBlock = (StationPlatform)adjacentBlock.block;

                // Platforms without inline placement reject neighbours along their forward axis.
                // Example: forward (0,0,1) with the platform one unit to +x of the ghost gives a
                // dot of 0 and is accepted; one unit ahead along z gives 1 > 0.1 and is skipped.
                if (!stationPlatformBlock.allowInlineEntranceExitPlacement &&
                    Mathf.Abs(Vector3.Dot(adjacentBlock.block.centerPosition - ghostPos,
                        adjacentBlock.block.transform.forward)) > 0.1f)
                {
                    continue;
                }

                if (stationPlatformBlock.trackSegment.track.TrackedRide != trackedRide)
                {
                    continue;
                }

                return base.canBuildAt(multiObjectBuildType, updateMaterials);
            }
        }

        // No qualifying platform: placement fails with a message naming the ride.
        return new BuildableObject.CanBuild()
        {
            result = false,
            message = I18N.GetString("This has to be placed next to a station platform of {0}.", trackedRide.getCustomizedName())
        };
    }

    protected override Vector3 getAutoRotation() {
        // find nearest station platform and face away from it
        var forEntranceDecider = ghost.GetComponentInChildren<Block>();

        Block foundEntranceStationPlatformBlock = null;
        foreach (var adjacentBlock in forEntranceDecider.findAdjacent(ghostPos, gameController.park.blockData))
        {
            var stationPlatformBlock = adjacentBlock.block as StationPlatform;

            if (stationPlatformBlock == null || stationPlatformBlock.trackSegment.track.TrackedRide != trackedRide)
                continue;

            // Keeps the platform of this ride nearest the mouse hit, compared by squared distance.
            if(foundEntranceStationPlatformBlock == null || (adjacentBlock.block.centerPosition - currentMousePositionInfo.hitPosition).sqrMagnitude < (foundEntranceStationPlatformBlock.centerPosition-currentMousePositionInfo.hitPosition).sqrMagnitude)
                foundEntranceStationPlatformBlock = stationPlatformBlock;
        }

        if (foundEntranceStationPlatformBlock != null)
        {
            // Points from the platform centre to the ghost, so it faces away: a platform at
            // (5,0,5) and ghost at (6,0,5) give (1,0,0). build() relies on this by looking one
            // step back along forward.
            return ghostPos - foundEntranceStationPlatformBlock.centerPosition;
        }

        // With no platform nearby the current forward is kept.
        return forward;
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new TrackedRideEntranceExitBuildCommand(trackedRide,builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
    }
}

public class TrackedRideEntranceExitBuilderImplementation : BlockBuilderImplementation
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesGO;
    }

    protected override CaldavoEvent getDefaultSpawnSound()
    {
        return ScriptableSingleton<SoundAssetManager>.Instance.buildBuilding;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        // The ride ID comes from the command itself rather than from Data.
        var s = triggeredFromCommand as TrackedRideEntranceExitBuildCommand;
        TrackedRide trackedRide = GameController.Instance.getSerializedObject<TrackedRide>(s.trackedRideID);

        var entranceExit =
            ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<EntranceExit>(data.referenceName);

        StationPlatform stationPlatformBlock = null;

        // The cell at position − forward is the one behind the entrance, where getAutoRotation's
        // facing puts the platform.
        var nextBlock =GameController.Instance.park.blockData.getBlock(data.position - data.forward);
        if (nextBlock is StationPlatform)
        {
            var nextStationPlatformBlock = (nextBlock as StationPlatform);
            if (nextStationPlatformBlock.trackSegment.track.TrackedRide == trackedRide)
            {
                stationPlatformBlock = nextStationPlatformBlock;
            }
        }

        if (stationPlatformBlock == null)
        {
            // No matching platform: the fresh instance is destroyed and nothing is yielded.
            UnityEngine.Object.Destroy(entranceExit.gameObject);
            yield break;
        }

        // An existing entrance or exit of the same kind is killed first, so a station controller
        // keeps one of each; stations without a controller skip this.
        if (stationPlatformBlock.trackSegment.stationController != null)
        {
            if (entranceExit is Entrance &&
                stationPlatformBlock.trackSegment.stationController.getEntrance() != null)
            {
                stationPlatformBlock.trackSegment.stationController.getEntrance().Kill();
            }
            else if (entranceExit is Exit &&
                     stationPlatformBlock.trackSegment.stationController.getExit() != null)
            {
                stationPlatformBlock.trackSegment.stationController.getExit().Kill();
            }
        }

        entranceExit.transform.position = data.position;
        entranceExit.transform.forward = data.forward;
        // The ride link is set before Initialize runs.
        entranceExit.attraction = trackedRide;

        entranceExit.Initialize();

        yield return entranceExit;
    }
}

[System.Serializable]
public class TrackedRideEntranceExitBuildCommand : BlockBuildCommand
{
    /// <summary>
    /// The ride's objectID, resolved again in build().
    /// </summary>
    public uint trackedRideID;

    public TrackedRideEntranceExitBuildCommand()
    {

    }

    public TrackedRideEntranceExitBuildCommand(TrackedRide trackedRide, string referenceName, Vector3 position, Vector3 forward) : base (referenceName,position,forward)
    {
        trackedRideID = trackedRide.objectID;
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new TrackedRideEntranceExitBuilderImplementation();
    }
}
