/*
 * Places a new tracked ride as a single one-unit station segment. The builder shows a preview ride
 * with its own track and station, snaps to whole tiles, and emits a TrackedRideBuildCommand
 * carrying the tile corner and rotation. TrackedRideBuilderImplementation rebuilds the ride, track
 * and rotated station at the tile centre, and for the local player's own live command opens the
 * track builder on the new ride. Preview objects are flagged dontSerialize, isPreview and
 * non-refundable; built ones are not.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class TrackedRideBuilder : Builder
{
    public GameObject buildIndicatorGO;
    public GameObject buildIndicatorNoBuildGO;

    private TrackedRide builtRide;

    protected override void Start()
    {
        base.Start();
        // Mask 16 is always used; rides not restricted to water also accept hits on 4096, which
        // getHitInfo lifts to land height.
        hitLayerMask = 16;
        var trackedRide = builtObjectGO as TrackedRide;
        if(!trackedRide.canOnlyPlaceOnWater) {
            hitLayerMask |= 4096;
        }
    }

    protected override float getGhostOffsetY()
    {
        return 0f;
    }

    protected override void instantiateBuildableObjectPreview()
    {
        // The ghost is a copy of the template ride, marked as a preview that is neither serialized
        // nor refundable.
        var trackedRide = Instantiate(builtObjectGO as TrackedRide);
        trackedRide.canBeRefunded = false;
        trackedRide.dontSerialize = true;
        trackedRide.isPreview = true;
        ghost = trackedRide.gameObject;
        ghost.name = "Ghost";
        ghost.transform.parent = transform;

        var track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
        trackedRide.Track = track;
        track.dontSerialize = true;
        track.isPreview = true;

        // Ride and track are initialized before the station is added, the same order build() uses.
        trackedRide.Initialize();
        track.Initialize();

        var pos = new Vector3(0, 0, 0);

        Station stationSegment = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Station>(Prefabs.Station);
        stationSegment.canBeRefunded = false;
        stationSegment.dontSerialize = true;
        stationSegment.isPreview = true;

        stationSegment.dontRenderTunnels = true;


        // All four points lie on the x axis, so the curve is a straight piece one unit long from
        // −0.5 to 0.5 around pos.
        var curve = new CubicBezier();
        curve.p0 = pos + new Vector3(-0.5f, 0, 0.0f);
        curve.p1 = pos + new Vector3(-0.25f, 0, 0.0f);
        curve.p2 = pos + new Vector3( 0.25f, 0, 0.0f);
        curve.p3 = pos + new Vector3(0.5f, 0, 0.0f);

        stationSegment.addCurve(curve);

        // The station is added as segment 0 and initialized only after it is on the track.
        track.addSegment(stationSegment, 0);

        stationSegment.Initialize();

        stationSegment.stationPlatformBlock.transform.localPosition = new Vector3(0.5f,0,0);
        // Ride and station are both tracked as the ghost's built objects.
        actualBuiltObjects.Add(trackedRide);
        actualBuiltObjects.Add(stationSegment);
    }

    protected override void instantiateBuildIndicator()
    {
        buildIndicator = Instantiate(buildIndicatorGO);
        buildIndicator.transform.parent = transform;

        var gridCellProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
        gridCellProjector.transform.parent = buildIndicator.transform;
        // The grid projector floats one unit above the indicator.
        gridCellProjector.transform.localPosition = Vector3.up * 1;
    }

    protected override void instantiateNoBuildIndicator()
    {
        buildIndicator = Instantiate(buildIndicatorNoBuildGO);
        buildIndicator.transform.parent = transform;
    }

    protected override void setBuildIndicatorRotation()
    {
        // Turned 90° about up: forward (0,0,1) becomes (1,0,0), the local x axis along which the
        // station runs.
        buildIndicator.transform.forward = Quaternion.AngleAxis(90, Vector3.up) * forward;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        // The preview sits on the tile centre and the build position on the corner; x 3.7 gives
        // 3.5 and 3, and build() adds 0.5 back to reach 3.5. The int cast truncates toward zero.
        return new Vector3((int)position.x + 0.5f, getRoundedHeight(position.y), (int)position.z + 0.5f);
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        return new Vector3((int)position.x, getRoundedHeight(position.y), (int)position.z);
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new TrackedRideBuildCommand(builtObjectGO.getReferenceName(),
            makeValidBuildPosition(ghostPos), rotation);
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
    {
        var info = base.getHitInfo(mousePosition, layerMask);

        // Hits on layer 4096 take the highest height of the land at that point, so the ride sits
        // on top of it.
        if(info.hitLayerMask == 4096) {
           var land = gameController.park.getTerrain(gameController.park.clampToValidPosition(info.hitPosition + new Vector3(0.0001f,0,0.0001f)));
           if(land != null) {
              info.hitPosition.y = land.getHighestHeight();
           }
        }

        return info;
    }

    protected override void releaseData() {
        base.releaseData();
        if(builtRide != null) {
           // The first segment's tunnel sample bottom at its end (t = 1) decides whether
           // underground mode is forced on.
           var track = builtRide.Track.trackSegments[0];
           gameController.park.checkForceEnableUndergroundMode(
               builtRide.meshGenerator.getTunnelSampleBottom(track, track.getPoint(1f, 0), track.getNormal(1f)));
        }
    }
}

public class TrackedRideBuilderImplementation : BuilderImplementation<TrackedRideBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesGO;
    }

    protected override CaldavoEvent getDefaultSpawnSound()
    {
        return ScriptableSingleton<SoundAssetManager>.Instance.buildBuilding;
    }

    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
    }

    protected override void onAfterBuild(BuildableObject builtObjectInstance)
    {
        base.onAfterBuild(builtObjectInstance);

        // Only the local player's own, non-replayed command opens the track builder; other
        // players' commands and replays skip it.
        if (triggeredFromCommand.isOwnCommand == true && triggeredFromCommand.isReplayCommand == false)
        {
            var trackedRide = builtObjectInstance as TrackedRide;
            // The null check skips objects that aren't a TrackedRide, such as the station segment
            // that build() also yields.
            if (trackedRide != null)
            {
                var window = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(
                    ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO, null);
                var trackBuilder = window.GetComponent<TrackBuilder>();
                trackBuilder.stationToggle.isOn = true;
                trackBuilder.onStartEditing(trackedRide);
            }
        }
    }

    protected override IEnumerable<BuildableObject> build()
    {
        var trackedRide =
            ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackedRide>(data.referenceName);
        // data.position is the tile corner; +0.5 on x and z centres ride and station on the tile,
        // matching the preview.
        trackedRide.transform.position = data.position+new Vector3(0.5f, 0, 0.5f);

        var track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
        trackedRide.Track = track;

        trackedRide.Initialize();
        track.Initialize();

        var pos = data.position + new Vector3(0.5f, 0, 0.5f);
        var rot = data.rotation;

        TrackSegment4 segment1 = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackSegment4>(Prefabs.Station);

        var curve1 = new CubicBezier();
        // Unlike the preview, the points are rotated about the centre by the stored rotation, so a
        // 90° yaw makes the station run along z.
        curve1.p0 = pos + rot*new Vector3(-0.5f, 0, 0.0f);
        curve1.p1 = pos + rot*new Vector3(-0.25f, 0, 0.0f);
        curve1.p2 = pos + rot*new Vector3(0.25f, 0, 0.0f);
        curve1.p3 = pos + rot*new Vector3(0.5f, 0, 0.0f);

        segment1.addCurve(curve1);

        track.addSegment(segment1, 0);

        segment1.Initialize();

        // The ride is yielded before its station segment.
        yield return trackedRide;
        yield return segment1;
    }

    protected override float getGhostOffsetY()
    {
        return 0;
    }
}
