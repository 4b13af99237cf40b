/*
 * Places attachments on the track of one tracked ride. While the player aims,
 * makeValidBuildPosition searches the hit segment for the point nearest the mouse and stores it in
 * the collided fields (segment, t and signed sideways offset). onNewGhostTargetPosition copies
 * those fields onto the ghost, and generateBuildCommands packs them into a
 * TrackAttachmentBuildCommand. That command's serializable Data carries the segment as its
 * objectID, and TrackAttachmentBuilderImplementation.build resolves it again, instantiates the
 * prefab and applies the same segment, t, offset and orientation the ghost had. trackedRide has to
 * be set before ghosts are made, since onNewGhostInstantiated and the surface check both read it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackAttachmentBuilder : Builder
{
    /// <summary>
    /// Assigned from outside and never serialized; only segments whose ride equals this one count
    /// as a valid surface.
    /// </summary>
    [System.NonSerialized]
    public TrackedRide trackedRide;

    /// <summary>
    /// Set in setBuiltObject; its canPlaceFreely, orientToTrackTangent and orientToTrackSide flags
    /// steer makeValidBuildPosition.
    /// </summary>
    private TrackAttachment trackAttachment;
    private TrackSegment4 collidedTrackSegment;
    /// <summary>
    /// -1 is the "no segment under the mouse" sentinel that onNewGhostTargetPosition tests to pick
    /// a rotation.
    /// </summary>
    private float collidedT = -1f;
    private float collidedOffsetDistance;
    private Vector3 validBuildPosition;

    protected override void OnEnable()
    {
        base.OnEnable();

        onlyBuildOne = false;
        acceleration = 0.1f;
        drag = 0.85f;
        hitLayerMask = 2101760;
    }

    protected override bool canManuallyRotate()
    {
        // Orientation comes from snapRotation and the track normal, not from player input.
        return false;
    }

    public override void setBuiltObject(BuildableObject builtObjectGO)
    {
        base.setBuiltObject(builtObjectGO);
        trackAttachment = builtObjectGO as TrackAttachment;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        (buildableObjectInstance as TrackAttachment).setTrackedRide(trackedRide);
    }

    protected override bool isValidMouseCollisionSurface(MouseCollider.HitInfo hitInfo)
    {
        // Hits on other rides' tracks, or on anything without a TrackSegment4 parent, are
        // rejected.
        var trackSegment = hitInfo.hitObject.GetComponentInParent<TrackSegment4>();
        return trackSegment != null && trackSegment.track.TrackedRide == trackedRide;
    }

    protected virtual bool isValidTrackSurface()
    {
        // A hit on anything under a Station returns false, so makeValidBuildPosition clears the
        // collision there.
        return currentMousePositionInfo.hitSomething &&
               currentMousePositionInfo.hitObject.GetComponentInParent<Station>() == null;
    }

    private void clearCollision()
    {
        collidedTrackSegment = null;
        // Restores the -1 sentinel so later steps treat the ghost as off the track.
        collidedT = -1f;
        collidedOffsetDistance = 0f;
        validBuildPosition = Vector3.zero;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        if (!isValidTrackSurface())
        {
            // Off the track or on a station: fall back to base placement with no segment, so the
            // ghost takes the builder's plain rotation.
            clearCollision();
            return base.makeValidBuildPosition(position);
        }

        collidedTrackSegment = currentMousePositionInfo.hitObject.GetComponentInParent<TrackSegment4>();
        if (collidedTrackSegment == null)
        {
            clearCollision();
            return base.makeValidBuildPosition(position);
        }

        var meshGenerator = collidedTrackSegment.track.TrackedRide.meshGenerator;
        var hitPosition = currentMousePositionInfo.hitPosition;

        // narrow the searched interval down to the part of the segment closest to the mouse
        const float precision = 0.01f;
        // Bisection over arc length: each pass compares the track pivots at both ends of [startT,
        // endT] with the hit, keeps the half whose end is nearer, and splits at the arc-length
        // midpoint through getTForDistance so steps are even in distance rather than in t.
        float startT = 0f;
        float endT = 1f;
        float middleT = (endT - startT) / 2f;
        float middleDistance = collidedTrackSegment.getDistanceForT(middleT, 0);
        int iteration = 0;
        while (true)
        {
            var startPivot = meshGenerator.getTrackPivot(collidedTrackSegment.getPoint(startT, 0),
                collidedTrackSegment.getNormal(startT));
            var endPivot = meshGenerator.getTrackPivot(collidedTrackSegment.getPoint(endT, 0),
                collidedTrackSegment.getNormal(endT));
            // The previous midpoint distance measures how far the midpoint moved this pass.
            float previousMiddleDistance = middleDistance;

            float startDistance = collidedTrackSegment.getDistanceForT(startT, 0);
            float endDistance = collidedTrackSegment.getDistanceForT(endT, 0);
            float halfwayT = collidedTrackSegment.getTForDistance(startDistance + (endDistance - startDistance) / 2f, 0);
            // Example: start pivot 2 units from the hit and end pivot 5 units away, so endT moves
            // to the halfway t and the first half is kept.
            if ((startPivot - hitPosition).sqrMagnitude < (endPivot - hitPosition).sqrMagnitude)
            {
                endT = halfwayT;
            }
            else
            {
                startT = halfwayT;
            }

            startDistance = collidedTrackSegment.getDistanceForT(startT, 0);
            endDistance = collidedTrackSegment.getDistanceForT(endT, 0);
            middleT = collidedTrackSegment.getTForDistance(startDistance + (endDistance - startDistance) / 2f, 0);
            middleDistance = collidedTrackSegment.getDistanceForT(middleT, 0);

            // Stops once the midpoint moves by 0.01 or less, or on the 101st pass, since
            // iteration++ tests the value before incrementing; a NaN difference also fails the >
            // test and ends the loop.
            if (!(Mathf.Abs(middleDistance - previousMiddleDistance) > precision) || iteration++ >= 100)
            {
                break;
            }
        }

        // The final midpoint becomes the attachment's t and its track pivot the build position.
        collidedT = middleT;
        validBuildPosition = meshGenerator.getTrackPivot(collidedTrackSegment.getPoint(middleT, 0),
            collidedTrackSegment.getNormal(middleT));

        // The offset is signed: sideways is normal × tangent, and the offset is positive when the
        // hit lies on the +sideways side. Example: a hit 0.3 units on the −sideways side gives
        // (pivot − hit) along +sideways, a positive dot, so the result is −0.3.
        float offsetDistance = (validBuildPosition - hitPosition).magnitude;
        var tangent = collidedTrackSegment.getTangentPoint(startT);
        var sideways = Vector3.Cross(collidedTrackSegment.getNormal(startT), tangent).normalized;
        offsetDistance *= Vector3.Dot(sideways, (validBuildPosition - hitPosition).normalized) < 0f ? 1 : -1;

        // Free attachments slide sideways toward the mouse; others stay on the pivot but still
        // record the offset.
        if (trackAttachment.canPlaceFreely)
        {
            validBuildPosition += offsetDistance * sideways;
        }

        collidedOffsetDistance = offsetDistance;

        if (trackAttachment.orientToTrackTangent)
        {
            float direction = 1f;
            if (trackAttachment.orientToTrackSide)
            {
                // Faces against the tangent on the +sideways side and along it on the − side;
                // Mathf.Sign(0) is 1, so a zero offset faces against the tangent.
                direction = -Mathf.Sign(offsetDistance);
            }

            snapRotation(collidedTrackSegment.getTangentPoint(collidedT) * direction);
        }

        return validBuildPosition;
    }

    protected override void onNewGhostTargetPosition(Vector3 worldPosition)
    {
        base.onNewGhostTargetPosition(worldPosition);

        foreach (var builtObject in actualBuiltObjects)
        {
            var attachment = builtObject as TrackAttachment;
            // Without a hit the segment is null and t is −1 after clearCollision, and that state
            // is passed on as well.
            attachment.setTrackSegment(collidedTrackSegment, collidedT, collidedOffsetDistance);
            if (collidedT != -1f)
            {
                // Looks along forward with up set to the negated segment normal at t, the same
                // rule build() applies.
                attachment.transform.rotation = Quaternion.LookRotation(forward,
                    -attachment.trackSegment.getNormal(collidedT));
            }
            else
            {
                attachment.transform.rotation = rotation;
            }
        }
    }

    protected override float getGhostOffsetY()
    {
        return 0f;
    }

    protected override float getHeightChangeDelta()
    {
        return 0f;
    }

    protected override void instantiateBuildIndicator()
    {
    }

    protected override void instantiateNoBuildIndicator()
    {
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        // Arguments are evaluated left to right, so collidedTrackSegment is read before
        // makeValidBuildPosition runs and collidedT and collidedOffsetDistance after it.
        yield return new TrackAttachmentBuildCommand(builtObjectGO.getReferenceName(), collidedTrackSegment,
            makeValidBuildPosition(ghostPos), forward, collidedT, collidedOffsetDistance);
    }
}

public class TrackAttachmentBuilderImplementation : BuilderImplementation<TrackAttachmentBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        // The segment is looked up by the ID stored in Data; if none is found, a warning is logged
        // and nothing is built.
        var trackSegment = GameController.Instance.getSerializedObject<TrackSegment4>(data.trackSegmentID);
        if (trackSegment == null)
        {
            Debug.LogWarning("Could not find object by id: " + data.trackSegmentID);
            yield break;
        }

        var trackAttachment =
            ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackAttachment>(data.referenceName);
        trackAttachment.transform.position = data.position;
        trackAttachment.setTrackSegment(trackSegment, data.t, data.offsetDistance);
        // Rotation mirrors the ghost's: look along the stored forward, up along the negated
        // segment normal at the stored t.
        trackAttachment.transform.rotation = Quaternion.LookRotation(data.forward,
            -trackAttachment.trackSegment.getNormal(data.t));
        trackAttachment.Initialize();

        yield return trackAttachment;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        // A fixed small shake, whatever the attachment is.
        return 0.005f;
    }

    protected override float getGhostOffsetY()
    {
        return 0f;
    }
}

[System.Serializable]
public class TrackAttachmentBuildCommand : AbstractBuildCommand<TrackAttachmentBuildCommand.Data>
{
    public TrackAttachmentBuildCommand()
    {

    }

    public TrackAttachmentBuildCommand(string referenceName, TrackSegment4 trackSegment4, Vector3 position,
        Vector3 forward, float t, float offsetDistance)
    {
        // Only the segment's objectID is kept, so Data stays a plain serializable struct that
        // build() resolves again.
        data = new Data()
        {
            referenceName = referenceName,
            position = position,
            forward = forward,
            trackSegmentID = trackSegment4.objectID,
            t = t,
            offsetDistance = offsetDistance
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new TrackAttachmentBuilderImplementation();
    }

    [System.Serializable]
    [CommandData]
    public struct Data
    {
        public string referenceName;
        public Vector3 position;
        public Vector3 forward;
        public uint trackSegmentID;
        public float t;
        public float offsetDistance;
    }
}
