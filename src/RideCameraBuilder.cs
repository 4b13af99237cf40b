/*
 * Deco placement tool for ride cameras bound to a track segment. Every new ghost is given that
 * segment, and the build command carries it together with the snapped position and the facing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RideCameraBuilder : DecoBuilder
{
    [System.NonSerialized]
    public TrackSegment4 trackSegment;

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new RideCameraBuildCommand(builtObjectGO.getReferenceName(), trackSegment, makeValidBuildPosition(ghostPos), forward);
    }


    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);

        (buildableObjectInstance as RideCamera).setTrackSegment(trackSegment);
    }
}
