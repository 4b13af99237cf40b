/*
 * Builds tunnel geometry for a track segment wherever the track runs below terrain or, if enabled,
 * water. prepare resets the per-segment state, sampleAt is then called with increasing t to walk
 * the track in half-unit distance steps, and afterMeshGeneration turns what was extruded into a
 * mesh on a "Tunnel" child object created on demand. The shared fields lastT and aboveGround
 * record how far the walk has got and the ground state there. Each change of ground state is
 * narrowed by bisection and gets a frame object, and exiting ends the current extrusion. An outer
 * shell and an inverted inner surface follow the same path.
 */
using UnityEngine;

public class TunnelMeshGenerator : ScriptableObject
{
    public TunnelFrame tunnelFrameGO;

    /// <summary>
    /// Outer shell and inner surface, extruded along the same points; the inner one is inverted so
    /// its faces point into the tunnel.
    /// </summary>
    private ShapeExtruder tunnelExtruder, tunnelInsideExtruder;

    /// <summary>
    /// Parameter up to which the tunnel has been handled; extrusion, underground length and the
    /// endpoint bisection all measure from here.
    /// </summary>
    private float lastT;

    private GameObject tunnelGO;

    /// <summary>
    /// Ground state at lastT, compared against each new sample to detect entering or leaving the
    /// ground.
    /// </summary>
    private bool aboveGround = true;

    private const float innerWidth = 1f;
    private const float outerWidth = 1f;
    private const float innerHeight = 1f;
    private const float outerHeight = 1f;

    private const float outerBevel = 0.05f;
    private const float innerBevel = 0.03f;
    
    /// <summary>
    /// Eight-point cross-section buffers, allocated on first use and rewritten before every
    /// extrusion.
    /// </summary>
    [System.NonSerialized] private Vector3[] tunnelInsideShapeStretched;
    [System.NonSerialized] private Vector3[] tunnelOutsideShapeStretched;

    #region Prepare

    /// <summary>
    /// Must run before any sampleAt for the segment. The starting ground state is taken at t = 0,
    /// so a segment that begins underground is treated as already inside.
    /// </summary>
    public virtual void prepare(TrackSegment4 trackSegment)
    {
        trackSegment.undergroundLength = 0f;
        tunnelGO = null;

        tunnelExtruder = new ShapeExtruder();
        tunnelExtruder.setUV(0, 7);

        tunnelInsideExtruder = new ShapeExtruder();
        tunnelInsideExtruder.setUV(0, 7);
        tunnelInsideExtruder.setInverted(true);

        lastT = 0f;

        aboveGround = isAboveGround(trackSegment, 0f);
    }

    /// <summary>
    /// Walks from half a unit of distance past lastT towards t and hands each sample whose ground
    /// state differs from aboveGround to the endpoint search. Past the early return, the final call
    /// at t runs so underground stretches are extruded up to t. The walk stops with an error log
    /// after 500 steps.
    /// </summary>
    public virtual void sampleAt(TrackSegment4 trackSegment, float t)
    {
        if (trackSegment.isBlueprint || trackSegment.dontRenderTunnels)
        {
            return;
        }

        const float sampleEvery = 0.5f;
        float dist = trackSegment.getDistanceForT(lastT) + sampleEvery;
        float subT = trackSegment.getTForDistance(dist);
        int safety = 0;

        while (subT < t)
        {
            if (isAboveGround(trackSegment, subT) != aboveGround)
            {
                sampleTunnelLookingForEndpoints(trackSegment, subT);
            }

            dist += sampleEvery;
            subT = trackSegment.getTForDistance(dist);

            ++safety;

            if (safety > 500)
            {
                Debug.LogError("Too many iterations!");
                break;
            }
        }

        sampleTunnelLookingForEndpoints(trackSegment, t);
    }

    /// <summary>
    /// Reports whether any half-unit sample between the caller's lastT and t is underground,
    /// touching no field of this generator. The caller's lastT moves to each above-ground sample
    /// checked, so repeated calls resume the scan; on a hit it returns true with lastT at the last
    /// above-ground sample.
    /// </summary>
    public bool hasUndergroundSection(TrackSegment4 trackSegment, float t, ref float lastT)
    {
        const float sampleEvery = 0.5f;
        float dist = trackSegment.getDistanceForT(lastT) + sampleEvery;
        float subT = trackSegment.getTForDistance(dist);
        int safety = 0;

        while (subT < t)
        {
            if (!isAboveGround(trackSegment, subT))
            {
                return true;
            }

            lastT = subT;
            dist += sampleEvery;
            subT = trackSegment.getTForDistance(dist);

            ++safety;

            if (safety > 500)
            {
                Debug.LogError("Too many iterations!");
                break;
            }
        }

        return false;
    }

    private void sampleTunnelLookingForEndpoints(TrackSegment4 trackSegment, float t)
    {
        // Parameters already passed are ignored, so extrusion and the underground length only move
        // forward.
        if (t < lastT)
        {
            return;
        }

        bool currentIsAboveGround = isAboveGround(trackSegment, t);

        float subT = t;

        int safety = 0;

        while (currentIsAboveGround != aboveGround &&
               trackSegment.getDistanceForT(subT) -
               trackSegment.getDistanceForT(lastT) > outerBevel)
        {
            // Halve the interval in t towards lastT. A midpoint still in the old state becomes the
            // new lastT and the search restarts from t; a midpoint in the new state becomes subT.
            // With lastT at distance 10 and t at 10.5, an old-state midpoint moves lastT to
            // roughly 10.25, and so on until subT is a new-state point within outerBevel (0.05) of
            // lastT.
            subT = lastT + (subT - lastT) / 2f;

            currentIsAboveGround = isAboveGround(trackSegment, subT);

            if (currentIsAboveGround == aboveGround)
            {
                lastT = subT;
                subT = t;
                // Keeps the loop going from the restored subT = t, whose state is known to differ
                // from aboveGround.
                currentIsAboveGround = !aboveGround;

            }

            ++safety;

            if (safety > 500)
            {
                Debug.LogError("Too many iterations!");
                break;
            }
        }

        // When a transition point was found it is sampled first, so the tunnel starts or ends
        // there rather than at the coarser sample t.
        if (subT != t)
        {
            sampleTunnelAt(trackSegment, subT);
        }

        sampleTunnelAt(trackSegment, t);
    }


    /// <summary>
    /// Extrudes unless both the previous and the current state are above ground, so the exit point
    /// still gets a closing section. Frames are placed on each state change and both extruders are
    /// ended on exit. aboveGround is updated last because every check here compares against the
    /// previous state.
    /// </summary>
    private void sampleTunnelAt(TrackSegment4 trackSegment, float t)
    {
        bool currentIsAboveGround = isAboveGround(trackSegment, t);

        if (!currentIsAboveGround || (currentIsAboveGround && !aboveGround))
        {
            extrudeTunnelAt(trackSegment, t);
        }

        if (currentIsAboveGround != aboveGround)
        {

            float lookAtT = t;

            //we always want to select the previous point if we are going underground, as it will always be the only one "nudged" in
            if (!currentIsAboveGround && aboveGround)
            {
                //end point, inverted, just get previous t
                lookAtT = lastT;
            }

            Vector3 upVector = trackSegment.getNormal(lookAtT);
            Vector3 tunnelBottom = trackSegment.track.TrackedRide.meshGenerator.getTunnelBottom(trackSegment.getPoint(lookAtT), upVector);
            Vector3 forwardVector = trackSegment.getTangentPoint(lookAtT);

            // tunnelGO exists at this point because extrudeTunnelAt ran above for both entering
            // and exiting.
            var instance = Instantiate(tunnelFrameGO);

            instance.setSize(trackSegment.track.TrackedRide.meshGenerator.getTunnelWidth(trackSegment, t),
                             trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight());

            instance.transform.parent = tunnelGO.transform;

            instance.transform.position = tunnelBottom;

            // Exit frames are turned to face back along the track, so on both ends the frame's
            // forward axis points into the tunnel.
            int lookDown = 1;

            if (currentIsAboveGround && !aboveGround)
            {
                lookDown = -1;
            }

            instance.transform.rotation = Quaternion.LookRotation(lookDown * forwardVector, -upVector * trackSegment.track.TrackedRide.meshGenerator.getInverted());
        }

        if (currentIsAboveGround && !aboveGround)
        {
            // Both extruders are ended together at the exit, after the exit section was extruded
            // above.
            tunnelInsideExtruder.end();
            tunnelExtruder.end();
        }

        aboveGround = currentIsAboveGround;
    }

    /// <summary>
    /// Tests the ground state using the generator's tunnel sample bottom at t as the reference
    /// point.
    /// </summary>
    public bool isAboveGround(TrackSegment4 trackSegment, float t)
    {
        var generator = trackSegment.track.TrackedRide.meshGenerator;

        Vector3 upVector = trackSegment.getNormal(t);

        return isAboveGround(trackSegment, t, generator.getTunnelSampleBottom(trackSegment, trackSegment.getPoint(t), upVector));
    }

    /// <summary>
    /// Probes four points: each side of point at half the tunnel sample width, and each of those
    /// shifted by the tunnel height along -up times getInverted. Any probe over terrain for which
    /// shouldCreateTunnel accepts the terrain height, or the water height when
    /// createUnderwaterTunnels is set, returns false. Probes with no terrain patch are skipped, so
    /// with no terrain under any probe the track counts as above ground.
    /// </summary>
    public bool isAboveGround(TrackSegment4 trackSegment, float t, Vector3 point)
    {
        var generator = trackSegment.track.TrackedRide.meshGenerator;

        Vector3 upVector = trackSegment.getNormal(t);
        Vector3 forwardVector = trackSegment.getTangentPoint(t);
        // Despite the name this is the sideways direction, perpendicular to both the normal and
        // the tangent.
        Vector3 forwardVectorNormalized = Vector3.Cross(upVector, forwardVector).normalized;

        Vector3 point1 = point + forwardVectorNormalized * generator.getTunnelSampleWidth(trackSegment, t) / 2f;

        LandPatch land = GameController.Instance.park.getTerrain(point1);

        if (land != null)
        {
            // Parsed as a || (b && c): the water check only counts when underwater tunnels are
            // enabled.
            if (generator.shouldCreateTunnel(trackSegment, point1, land.getPoint(point1).y) ||
                generator.createUnderwaterTunnels &&
                    generator.shouldCreateTunnel(trackSegment, point1, land.WaterHeight))
            {
                return false;
            }
        }

        //try point from above
        point1 -= upVector * generator.getTunnelHeight() * generator.getInverted();

        land = GameController.Instance.park.getTerrain(point1);

        if (land != null)
        {
            if (generator.shouldCreateTunnel(trackSegment, point1, land.getPoint(point1).y) ||
                generator.createUnderwaterTunnels &&
                    generator.shouldCreateTunnel(trackSegment, point1, land.WaterHeight))
            {
                return false;
            }
        }

        Vector3 point2 = point - forwardVectorNormalized * generator.getTunnelSampleWidth(trackSegment, t) / 2f;

        land = GameController.Instance.park.getTerrain(point2);

        if (land != null)
        {
            if (generator.shouldCreateTunnel(trackSegment, point2, land.getPoint(point2).y) ||
                generator.createUnderwaterTunnels &&
                    generator.shouldCreateTunnel(trackSegment, point2, land.WaterHeight))
            {
                return false;
            }
        }

        //try point from above
        point2 -= upVector * generator.getTunnelHeight() * generator.getInverted();

        land = GameController.Instance.park.getTerrain(point2);

        if (land != null)
        {
            if (generator.shouldCreateTunnel(trackSegment, point2, land.getPoint(point2).y) ||
                generator.createUnderwaterTunnels &&
                    generator.shouldCreateTunnel(trackSegment, point2, land.WaterHeight))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Extrudes one cross-section of both shells at t and adds the distance from lastT to
    /// undergroundLength before moving lastT to t.
    /// </summary>
    private void extrudeTunnelAt(TrackSegment4 trackSegment, float t)
    {
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 tunnelBottom = trackSegment.track.TrackedRide.meshGenerator.getTunnelBottom(trackSegment.getPoint(t), normal);
        Vector3 forwardVector = trackSegment.getTangentPoint(t);

        // The shapes span ±height/2 around their origin, so the extrusion point is moved half the
        // tunnel height from the bottom, with getInverted choosing the direction.
        Vector3 inTunnel =
            tunnelBottom - normal * trackSegment.track.TrackedRide.meshGenerator.getInverted() * trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight() / 2;

        // Shapes are rebuilt first because the tunnel width may vary with t.
        applyStretchedShapes(trackSegment, t);

        tunnelExtruder.extrude(inTunnel, forwardVector, -normal);
        tunnelInsideExtruder.extrude(inTunnel, forwardVector, -normal);

        trackSegment.undergroundLength += trackSegment.getDistanceForT(t) - trackSegment.getDistanceForT(lastT);
        lastT = t;

        // The tunnel object is only created on the first extrusion and sits at the segment's
        // origin with no local rotation.
        if (tunnelGO == null)
        {
            tunnelGO = new GameObject("Tunnel");
            tunnelGO.tag = "Tunnel";

            tunnelGO.AddComponent<TrackTunnel>();

            tunnelGO.transform.parent = trackSegment.transform;
            tunnelGO.transform.localPosition = Vector3.zero;
			tunnelGO.transform.localRotation = Quaternion.identity;
			
			tunnelGO.layer = 13;
		}
	}

    public virtual void afterMeshGeneration(TrackSegment4 trackSegment)
    {
        // An empty outer extruder means no extrusion ran, and tunnelGO is only created together
        // with an extrusion.
        if (tunnelExtruder.vertices.Count <= 0)
        {
            return;
        }

        var tunnelRenderer = tunnelGO.AddComponent<MeshRenderer>();

        tunnelRenderer.sharedMaterial = AssetManager.Instance.diffuseMaterial;

        var tunnelMeshFilter = tunnelGO.AddComponent<MeshFilter>();

        // Both shells become one mesh in tunnelGO's local space.
        tunnelMeshFilter.sharedMesh = MeshCombiner.start().add(tunnelExtruder, tunnelInsideExtruder).end(tunnelGO.transform.worldToLocalMatrix);

        // Previews get the mesh but are not reported to the park.
        if (!trackSegment.isPreview)
        {
            GameController.Instance.park.onAddedTunnelObject(tunnelGO);
        }
    }

    /// <summary>
    /// Rebuilds both cross-sections for the width at t: rectangles with each corner cut by a bevel,
    /// listed clockwise starting at the top-left edge point. The outer one is 0.11 wider and
    /// taller. Width 1 and height 1.3 give an inner top edge from x = -0.47 to 0.47 at y = 0.65 and
    /// an outer top edge from -0.505 to 0.505 at y = 0.705.
    /// </summary>
    private void applyStretchedShapes(TrackSegment4 trackSegment, float t)
    {
        float theWidth = trackSegment.track.TrackedRide.meshGenerator.getTunnelWidth(trackSegment, t);
        float theHeight = trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight();

        float outerTunnelWidth = theWidth + 0.11f;
        float outerTunnelHeight = theHeight + 0.11f;

        if (tunnelInsideShapeStretched == null)
        {
            tunnelInsideShapeStretched = new Vector3[8];
        }

        if (tunnelOutsideShapeStretched == null)
        {
            tunnelOutsideShapeStretched = new Vector3[8];
        }

        int i = 0;

        tunnelInsideShapeStretched[i++] = new Vector3(-theWidth / 2f + innerBevel, theHeight / 2f, 0);
        tunnelInsideShapeStretched[i++] = new Vector3(theWidth / 2f - innerBevel, theHeight / 2f, 0);
        tunnelInsideShapeStretched[i++] = new Vector3(theWidth / 2f, theHeight / 2f - innerBevel, 0);
        tunnelInsideShapeStretched[i++] = new Vector3(theWidth / 2f, -theHeight / 2f + innerBevel, 0);
        tunnelInsideShapeStretched[i++] = new Vector3(theWidth / 2f - innerBevel, -theHeight / 2f, 0);
        tunnelInsideShapeStretched[i++] = new Vector3(-theWidth / 2f + innerBevel, -theHeight / 2f, 0);
        tunnelInsideShapeStretched[i++] = new Vector3(-theWidth / 2f, -theHeight / 2f + innerBevel, 0);
        tunnelInsideShapeStretched[i] = new Vector3(-theWidth / 2f, theHeight / 2f - innerBevel, 0);

        i = 0;

        tunnelOutsideShapeStretched[i++] = new Vector3(-outerTunnelWidth / 2f + outerBevel, outerTunnelHeight / 2f, 0);
        tunnelOutsideShapeStretched[i++] = new Vector3(outerTunnelWidth / 2f - outerBevel, outerTunnelHeight / 2f, 0);
        tunnelOutsideShapeStretched[i++] = new Vector3(outerTunnelWidth / 2f, outerTunnelHeight / 2f - outerBevel, 0);
        tunnelOutsideShapeStretched[i++] = new Vector3(outerTunnelWidth / 2f, -outerTunnelHeight / 2f + outerBevel, 0);
        tunnelOutsideShapeStretched[i++] = new Vector3(outerTunnelWidth / 2f - outerBevel, -outerTunnelHeight / 2f, 0);
        tunnelOutsideShapeStretched[i++] = new Vector3(-outerTunnelWidth / 2f + outerBevel, -outerTunnelHeight / 2f, 0);
        tunnelOutsideShapeStretched[i++] = new Vector3(-outerTunnelWidth / 2f, -outerTunnelHeight / 2f + outerBevel, 0);
        tunnelOutsideShapeStretched[i] = new Vector3(-outerTunnelWidth / 2f, outerTunnelHeight / 2f - outerBevel, 0);

        tunnelExtruder.setShape(tunnelOutsideShapeStretched);
        tunnelInsideExtruder.setShape(tunnelInsideShapeStretched);
    }

    #endregion
}
