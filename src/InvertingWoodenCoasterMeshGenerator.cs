/*
 * Builds a wooden coaster track that switches per segment to a steel style. prepare sets
 * isSteelTrack when the segment passes the isInverting(85) or entranceOrExitIsSteeperThan(46)
 * check. Steel segments get a central tube and 0.25 beam spacing; wooden ones get walkways,
 * handrails, handrail supports and crossbeams at one-sixth spacing. sampleAt extrudes the
 * continuous pieces per t, and afterExtrusion then walks the segment by distance to place discrete
 * crossbeams, with supports on every third one. All of these, plus getRailEdge, share the
 * SegmentSampler field, which each call overwrites. getMesh reads the same flag, so prepare must
 * run first for the segment.
 */
using System;
using UnityEngine;

public class InvertingWoodenCoasterMeshGenerator : MeshGenerator
{
	public Material beamMaterial;
    /// <summary>
    /// Thresholds passed to the two segment checks in prepare that choose the steel style.
    /// </summary>
    public const float invertMaxAngle = 85f;
	public const float steepMaxAngle = 46f;

	//constants
	private const float metalSurfaceWidth = 0.034021f;
	private const float metalSurfaceHeight = 0.00232f;
	private const float metalSurfaceOffsetSide = 0.167542f;
	private const float metalSurfaceOffsetY = 0.001162f;
	private const float centralTubeOffsetY = 0.14942f;
	private const float centralTubeRadius = 0.05859f;
	private const float sideBeamWidth = 0.06356f;
	private const float sideBeamHeight = 0.05329f;
	private const float walkwayHeight = 0.02781f;
	private const float walkwayDistance = 0.08f;
	private const float handrailHeight = 0.01859f;
	private const float handrailWidth = 0.07f;
	private const float handrailVerticalBeamWidth = 0.05f;
	private const float crossBeamWidth = 0.0401f;
	private const float crossBeamHeight = 0.06483f;
	private const float handrailOffsetY = 0.3f;
	private const float buildVolumeHeight = 0.7f;
	private const float totalTrackWidth = 0.9f;

	/// <summary>
	/// Struct field reused for every sample; each sampleAt on it rewrites all of its values.
	/// </summary>
	private SegmentSampler sampler;

	//extruders
	ShapeExtruder leftWoodenBeamExtruder, rightWoodenBeamExtruder;
	BoxExtruder leftMetalSurfaceExtruder, rightMetalSurfaceExtruder;
	ShapeExtruder leftGuidingSurfaceExtruder, rightGuidingSurfaceExtruder;
	BoxExtruder leftWalkwayExtruder, rightWalkwayExtruder;
	BoxExtruder leftHandrailExtruder, rightHandrailExtruder;
	BoxExtruder handrailSupportExtruder;
	BoxExtruder handrailSupportConnectorExtruder;
	BoxExtruder crossBeamExtruder;
	BoxExtruder collisionMeshExtruder;

	//steel
	TubeExtruder centralTubeExtruder;
	bool isSteelTrack;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.335084f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
        base.prepare(trackSegment, putMeshOnGO);
        // Stored per prepare call, so sampleAt, afterExtrusion, getCrossbeamVariation and getMesh
        // all follow the last prepared segment.
        isSteelTrack = trackSegment.isInverting(invertMaxAngle) || trackSegment.entranceOrExitIsSteeperThan(steepMaxAngle);
        crossBeamSpacing = isSteelTrack ? 0.25f : 0.16666667f;

		// The material order matches the two add calls in getMesh: the first group takes material
		// and the second takes beamMaterial.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[] { material, beamMaterial };

		leftWoodenBeamExtruder = new ShapeExtruder();
		// An open profile: no face joins the last point back to the first.
		leftWoodenBeamExtruder.connectLastVertexToFirst=false;
		leftWoodenBeamExtruder.setUV(15, 14);
		leftWoodenBeamExtruder.setShape(new Vector3[] {
			new Vector3(-0.15358f, -0.029975f, 0),
			new Vector3(-0.15358f, -0.053295f, 0),
			new Vector3(-0.199322f, -0.053295f, 0),
			new Vector3(-0.199322f, -0.002323f, 0),
			new Vector3(-0.135762f, -0.002323f, 0),
				}, false);

		rightWoodenBeamExtruder = new ShapeExtruder();
		rightWoodenBeamExtruder.connectLastVertexToFirst = false;
		rightWoodenBeamExtruder.setUV(15, 14);
		// Mirror of the left profile in x with the point order reversed, which keeps the faces
		// turned the same way after the mirroring.
		rightWoodenBeamExtruder.setShape(new Vector3[] {
			new Vector3(0.135762f, -0.002323f, 0),
			new Vector3(0.199322f, -0.002323f, 0),
			new Vector3(0.199322f, -0.053295f, 0),
			new Vector3(0.15358f, -0.053295f, 0),
			new Vector3(0.15358f, -0.029975f, 0),
				}, false);

		leftMetalSurfaceExtruder = new BoxExtruder(metalSurfaceWidth, metalSurfaceHeight);
		leftMetalSurfaceExtruder.setUV(0, 7);
		// No bottom face is generated for the thin metal strip.
		leftMetalSurfaceExtruder.closeBottom = false;

		rightMetalSurfaceExtruder = new BoxExtruder(metalSurfaceWidth, metalSurfaceHeight);
		rightMetalSurfaceExtruder.setUV(0, 7);
		rightMetalSurfaceExtruder.closeBottom = false;

		leftGuidingSurfaceExtruder = new ShapeExtruder();
		leftGuidingSurfaceExtruder.setUV(0, 7);
		leftGuidingSurfaceExtruder.connectLastVertexToFirst = false;
		// Its first and last points equal the left beam's last and first profile points, so this
		// piece closes the beam's open profile with the metal UV.
		leftGuidingSurfaceExtruder.setShape(new Vector3[] {
			new Vector3(-0.135762f, -0.002323f, 0),
			new Vector3(-0.135762f, -0.029975f, 0),
			new Vector3(-0.15358f, -0.029975f, 0)},
			false);

		rightGuidingSurfaceExtruder = new ShapeExtruder();
		rightGuidingSurfaceExtruder.setUV(0, 7);
		rightGuidingSurfaceExtruder.connectLastVertexToFirst = false;
		rightGuidingSurfaceExtruder.setShape(new Vector3[] {
			new Vector3(0.15358f, -0.029975f, 0),
			new Vector3(0.135762f, -0.029975f, 0),
			new Vector3(0.135762f, -0.002323f, 0)},
			false);

		// Only the extruders for the chosen style are created here.
		if (isSteelTrack)
		{
			centralTubeExtruder = new TubeExtruder(centralTubeRadius, 12);
			centralTubeExtruder.setUV(14, 14);
		}
		else
		{
			// Created without a size because width and height are passed on every extrude call in
			// sampleAt, where walkwayWidth changes with bank.
			leftWalkwayExtruder = new BoxExtruder();
			leftWalkwayExtruder.setUV(15, 14);

			rightWalkwayExtruder = new BoxExtruder();
			rightWalkwayExtruder.setUV(15, 14);

			leftHandrailExtruder = new BoxExtruder(handrailWidth, handrailHeight);
			leftHandrailExtruder.setUV(15, 14);

			rightHandrailExtruder = new BoxExtruder(handrailWidth, handrailHeight);
			rightHandrailExtruder.setUV(15, 14);

			handrailSupportExtruder = new BoxExtruder(handrailVerticalBeamWidth, crossBeamWidth);
			handrailSupportExtruder.setUV(15, 14);

			handrailSupportConnectorExtruder = new BoxExtruder(0.060000002f, 0.0802f);
			handrailSupportConnectorExtruder.setUV(15, 15);
			handrailSupportConnectorExtruder.closeEnds = true;

			crossBeamExtruder = new BoxExtruder(crossBeamWidth, crossBeamHeight);
			crossBeamExtruder.setUV(14, 15);
			crossBeamExtruder.closeEnds = true;
		}

		collisionMeshExtruder = new BoxExtruder(trackWidth, sideBeamHeight);

        // getRailWidth returns totalTrackWidth, so the build volume is 0.9 wide and 0.7 high with
        // capped ends.
        buildVolumeMeshExtruder = new BoxExtruder(getRailWidth(trackSegment), buildVolumeHeight);
        ((BoxExtruder)buildVolumeMeshExtruder).closeEnds = true;

		if (isSteelTrack)
		{
			setModelExtruders(new Extruder[]
			{
				leftWoodenBeamExtruder, rightWoodenBeamExtruder,
				leftMetalSurfaceExtruder, rightMetalSurfaceExtruder,
				leftGuidingSurfaceExtruder, rightGuidingSurfaceExtruder,
				crossBeamExtruder, centralTubeExtruder
			});
		}
		else
		{
			setModelExtruders(new Extruder[]
			{
				leftWoodenBeamExtruder, rightWoodenBeamExtruder,
				leftMetalSurfaceExtruder, rightMetalSurfaceExtruder,
				leftGuidingSurfaceExtruder, rightGuidingSurfaceExtruder,
				leftWalkwayExtruder, rightWalkwayExtruder,
				leftHandrailExtruder, rightHandrailExtruder,
				handrailSupportExtruder, handrailSupportConnectorExtruder,
				crossBeamExtruder,
			});
		}
	}

	/// <summary>
	/// Wooden segments get no crossbeam variation object, because their crossbeams are built in
	/// afterExtrusion instead.
	/// </summary>
	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		if (!isSteelTrack)
		{
			return null;
		}
		return base.getCrossbeamVariation(trackSegment, beamNumber);
	}

	protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
	{
		Extruder extruder = base.instantiateLiftExtruder(trackSegment);
		// Lift extruders get UV (0, 9) on top of whatever the base class sets up.
		extruder.setUV(0, 9);
		return extruder;
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		sampler.sampleAt(trackSegment, this, t);
		// 0.026645 along the normal from the pivot; used only to place the lift.
		Vector3 center = sampler.point + sampler.normal * getCenterPointOffsetY();

		collisionMeshExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);

		leftWoodenBeamExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);
		rightWoodenBeamExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);

		leftMetalSurfaceExtruder.extrude(sampler.point + sampler.normal * metalSurfaceOffsetY + sampler.left * metalSurfaceOffsetSide, sampler.tangent, sampler.normal);
		rightMetalSurfaceExtruder.extrude(sampler.point + sampler.normal * metalSurfaceOffsetY - sampler.left * metalSurfaceOffsetSide, sampler.tangent, sampler.normal);

		leftGuidingSurfaceExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);
		rightGuidingSurfaceExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);

		if (isSteelTrack)
		{
			centralTubeExtruder.extrude(sampler.point + sampler.normal * centralTubeOffsetY, sampler.tangent, sampler.normal);
		}
		else
		{
			// Stations get no walkways or handrails.
			if (!(trackSegment is Station))
			{
				Vector3 horizontalLeft = sampler.left;

				// Dropping y keeps walkways and handrails level when the track banks. When left is
				// vertical, the flattened vector is near zero and the offsets collapse onto the
				// rail edges.
				horizontalLeft.y = 0;
				horizontalLeft.Normalize();

				// Places the walkway centre 0.08 plus half the walkway width out from the rail
				// edge, raised half its height. The down normal keeps the box horizontal.
				Vector3 leftWalkwayPoint = sampler.leftTrackEdge + horizontalLeft * (walkwayDistance + sampler.walkwayWidth / 2f) + Vector3.up * walkwayHeight / 2f;
				leftWalkwayExtruder.extrude(leftWalkwayPoint, sampler.tangent, Vector3.down, sampler.walkwayWidth, walkwayHeight);

				Vector3 rightWalkwayPoint = sampler.rightTrackEdge - horizontalLeft * (walkwayDistance + sampler.walkwayWidth / 2f) + Vector3.up * walkwayHeight / 2f;
				rightWalkwayExtruder.extrude(rightWalkwayPoint, sampler.tangent, Vector3.down, sampler.walkwayWidth, walkwayHeight);

				// The post line sits just past the walkway's outer edge, dropped by
				// crossBeamHeight. Adding handrailOffsetY below leaves the rail 0.23517 above the
				// edge.
				Vector3 leftHandrailPoint = (sampler.leftTrackEdge) + horizontalLeft * (walkwayDistance + sampler.walkwayWidth + 0.5f * handrailVerticalBeamWidth) - Vector3.up * crossBeamHeight;
				Vector3 rightHandrailPoint = (sampler.rightTrackEdge) - horizontalLeft * (walkwayDistance + sampler.walkwayWidth + 0.5f * handrailVerticalBeamWidth) - Vector3.up * crossBeamHeight;

				leftHandrailExtruder.extrude(leftHandrailPoint + Vector3.up*handrailOffsetY, sampler.tangent, Vector3.down);
				rightHandrailExtruder.extrude(rightHandrailPoint + Vector3.up*handrailOffsetY, sampler.tangent, Vector3.down);
			}
		}

		foreach (var liftExtruder in liftExtruders)
		{
			// The lift is placed 0.01 along -normal from the centre point.
			liftExtruder.extrude(center - sampler.normal * 0.01f, sampler.tangent, sampler.normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);

		// Steel segments place no discrete beams or supports.
		if (isSteelTrack)
		{
			return;
		}

		CrossedTiles crossedTiles = trackSegment.getCrossedTiles();

		// For example, a length of 2.0 gives 12 beams at spacing 0.16667. A length under half the
		// spacing rounds to 0, which makes spacing infinite, so the loop places a single beam at
		// distance 0.
		int crossBeams = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);

		float spacing = trackSegment.getLength() / crossBeams;

		float distance = 0;
		int i = 0;
		// Places beams at distance 0, spacing, 2·spacing and so on while the distance stays below
		// the length, so no beam is added at the far end.
		while (distance < trackSegment.getLength())
		{
			float beamT = trackSegment.getTForDistance(distance);
			distance += spacing;

			sampler.sampleAt(trackSegment, this, beamT);

			Vector3 horizontalLeft = sampler.left;

			horizontalLeft.y = 0;
			horizontalLeft.Normalize();

			// Supports go on beams 0, 3, 6 and so on, and never in stations.
			if (!(trackSegment is Station) && i % 3 == 0)
			{
				Vector3 handrailSupportBase = sampler.point;
				float targetHeight = handrailSupportBase.y;

				// Same outer positions as the handrail lines in sampleAt, without the
				// crossBeamHeight drop.
				Vector3 handrailSupportA = sampler.leftTrackEdge + horizontalLeft * (walkwayDistance + sampler.walkwayWidth + 0.5f * handrailVerticalBeamWidth);
				Vector3 handrailSupportB = sampler.rightTrackEdge - horizontalLeft * (walkwayDistance + sampler.walkwayWidth + 0.5f * handrailVerticalBeamWidth);

				float trackRailY = Mathf.Min(handrailSupportA.y, handrailSupportB.y);

				int leftTileX = Mathf.FloorToInt(handrailSupportA.x);
				int leftTileZ = Mathf.FloorToInt(handrailSupportA.z);

				// The target height starts at the pivot's y. A crossed tile under the left post
				// replaces it with that tile's getMinYOnRails, and a crossed tile under the right
				// post can only raise it.
				if (crossedTiles.isCrossed(leftTileX, leftTileZ))
				{
					targetHeight = crossedTiles.getCrossedTile(leftTileX, leftTileZ).getMinYOnRails();
				}

				int rightTileX = Mathf.FloorToInt(handrailSupportB.x);
				int rightTileZ = Mathf.FloorToInt(handrailSupportB.z);

				if (crossedTiles.isCrossed(rightTileX, rightTileZ))
				{
					targetHeight = Mathf.Max(targetHeight, crossedTiles.getCrossedTile(rightTileX, rightTileZ).getMinYOnRails());
				}

				// The posts never start above the lower of the two support points.
				targetHeight = Mathf.Min(targetHeight, trackRailY);

				float targetHeightStep = MathUtility.floorToNearest(targetHeight, 0.5f);

				// If the rounded base falls below the terrain height at the pivot, the posts
				// instead start one crossbeam height below the lower support point.
				if (targetHeightStep < GameController.Instance.park.getHeightAt(sampler.point))
				{
					targetHeightStep = trackRailY - crossBeamHeight;
				}

				Vector3 handrailSupportBottomA = handrailSupportA;
				handrailSupportBottomA.y = targetHeightStep;

				Vector3 handrailSupportBottomB = handrailSupportB;
				handrailSupportBottomB.y = targetHeightStep;

				// Each post is one piece from its base to the handrail height used in sampleAt
				// (handrailOffsetY - crossBeamHeight above the support point). end() closes it
				// before the next post starts.
				handrailSupportExtruder.extrude(handrailSupportBottomA, Vector3.up, sampler.tangent);
				handrailSupportExtruder.extrude(handrailSupportA + Vector3.up * (handrailOffsetY - crossBeamHeight), Vector3.up, sampler.tangent);
				handrailSupportExtruder.end();

				handrailSupportExtruder.extrude(handrailSupportBottomB, Vector3.up, sampler.tangent);
				handrailSupportExtruder.extrude(handrailSupportB + Vector3.up * (handrailOffsetY - crossBeamHeight), Vector3.up, sampler.tangent);
				handrailSupportExtruder.end();

				Vector3 handrailDiff = (handrailSupportBottomB - handrailSupportBottomA).normalized;

				// The connector runs between the two post bases and extends walkwayDistance past
				// each one.
				handrailSupportConnectorExtruder.extrude(handrailSupportBottomA - handrailDiff * walkwayDistance, handrailDiff, Vector3.down);
				handrailSupportConnectorExtruder.extrude(handrailSupportBottomB + handrailDiff * walkwayDistance, handrailDiff, Vector3.down);
				handrailSupportConnectorExtruder.end();
			}

			// The beam runs from the right outer walkway edge to the left one along
			// horizontalLeft. crossBeamDirection is perpendicular to both the tangent and
			// horizontalLeft.
			Vector3 crossBeamRightPoint = sampler.rightTrackEdge - horizontalLeft * (walkwayDistance + sampler.walkwayWidth) - Vector3.up * crossBeamHeight / 2f;
			Vector3 crossBeamDirection = Vector3.Cross(sampler.tangent, horizontalLeft).normalized;
			crossBeamExtruder.extrude(crossBeamRightPoint, horizontalLeft, crossBeamDirection);
			// When the normal here, or at the segment end, is more than 1° from straight down, two
			// extra points at the rail edges let the beam follow the track.
			if (Vector3.Angle(Vector3.down, sampler.normal) > 1f || Vector3.Angle(Vector3.down, trackSegment.getNormal(1f)) > 1f)
			{
				crossBeamExtruder.extrude(sampler.rightTrackEdge - Vector3.up * crossBeamHeight / 2f, horizontalLeft, crossBeamDirection);
				crossBeamExtruder.extrude(sampler.leftTrackEdge - Vector3.up * crossBeamHeight / 2f, horizontalLeft, crossBeamDirection);
			}

			Vector3 crossBeamLeftPoint = sampler.leftTrackEdge + horizontalLeft * (walkwayDistance + sampler.walkwayWidth) - Vector3.up * crossBeamHeight / 2f;
			crossBeamExtruder.extrude(crossBeamLeftPoint, horizontalLeft, crossBeamDirection);

			crossBeamExtruder.end();

			// UV coordinates
			addExtruderUV2(handrailSupportExtruder, beamT);
			addExtruderUV2(handrailSupportConnectorExtruder, beamT);
			addExtruderUV2(crossBeamExtruder, beamT);

			i++;
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		MeshCombiner combiner = MeshCombiner.start();

		if (isSteelTrack)
		{
			// The steel style uses the wooden beams as the first group; the tube and metal pieces
			// form the second, beamMaterial group.
			combiner.add(leftWoodenBeamExtruder, rightWoodenBeamExtruder);
			combiner.add(centralTubeExtruder, leftMetalSurfaceExtruder, rightMetalSurfaceExtruder, leftGuidingSurfaceExtruder, rightGuidingSurfaceExtruder);
		}
		else
		{
			combiner.add(leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder, handrailSupportExtruder, handrailSupportConnectorExtruder, crossBeamExtruder, leftWoodenBeamExtruder, rightWoodenBeamExtruder);
			combiner.add(leftMetalSurfaceExtruder, rightMetalSurfaceExtruder, leftGuidingSurfaceExtruder, rightGuidingSurfaceExtruder);
		}

		return combiner.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir)
	{
		sampler.sampleAt(trackSegment, this, t);

		Vector3 edge = sampler.leftTrackEdge;
		// dir >= 0 starts from the left edge and dir < 0 from the right.
		if (dir < 0)
		{
			edge = sampler.rightTrackEdge;
		}

		Vector3 horizontalLeft = sampler.left;

		horizontalLeft.y = 0;
		horizontalLeft.Normalize();

		// dir also sets the side and size of the offset. For dir = 1 the point is 0.08 plus
		// walkwayWidth past the left edge along horizontalLeft, raised half the walkway height.
		return edge + horizontalLeft * dir * (walkwayDistance + sampler.walkwayWidth) + Vector3.up * walkwayHeight / 2f;
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY()
	{
		return 0.026645f;
	}

	public override float getCrossBeamOffsetY()
	{
		return 0.00424f;
	}

	public override float trackOffsetY()
	{
		return 0.09436f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.06f;
	}

	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return 0.96f;
	}

	public override float getTunnelHeight()
	{
		// Returns totalTrackWidth, so the tunnel height is 0.9.
		return totalTrackWidth;
	}

	public override float getRailWidth(TrackSegment4 trackSegment, float t = 0.0f)
	{
		return totalTrackWidth;
	}

	protected override float railHalfHeight()
	{
		return 0;
	}

	public override float getSupportOffsetY()
	{
		return 0.20017f;
	}

	/// <summary>
	/// Holds the frame, rail edges and walkway width for one t, shared by sampleAt, afterExtrusion
	/// and getRailEdge.
	/// </summary>
	private struct SegmentSampler
    {
        public Vector3 point;
        public Vector3 normal;
        public Vector3 tangent;

        public Vector3 left;
        public Vector3 leftCorner;
        public Vector3 rightCorner;
        public Vector3 leftTrackEdge;
        public Vector3 rightTrackEdge;

        public float horizontalTrackWidth;
        public float walkwayWidth;

        public void sampleAt(TrackSegment4 trackSegment, MeshGenerator meshGenerator, float t)
        {
            normal = trackSegment.getNormal(t);
            point = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normal);

            tangent = trackSegment.getTangentPoint(t);
            left = Vector3.Cross(normal, tangent).normalized;

            leftCorner = point + left * meshGenerator.trackWidth / 2f;
            rightCorner = point - left * meshGenerator.trackWidth / 2f;
            // Each edge is its corner moved sideBeamHeight along the normal and half a side beam
            // further outward.
            leftTrackEdge = leftCorner + normal * sideBeamHeight+left*sideBeamWidth/2f;
            rightTrackEdge = rightCorner + normal * sideBeamHeight-left*sideBeamWidth/2f;

            Vector3 dif = leftTrackEdge - point;
            dif.y = 0;
            // Twice the horizontal reach from the pivot to the left edge. With left horizontal
            // this is 2 × (0.167542 + 0.03178) = 0.398644, matching the beam profile's outer x of
            // 0.199322.
            horizontalTrackWidth = dif.magnitude*2f;

            // Splits what remains of the 0.9 total between the two walkways. Flat case: (0.9 -
            // 0.398644 - 0.16 - 0.1) / 2 = 0.120678. Banking narrows horizontalTrackWidth, so the
            // walkways widen.
            walkwayWidth = (totalTrackWidth - horizontalTrackWidth - 2f * walkwayDistance - 2f * handrailVerticalBeamWidth) / 2.0f;
        }
    }
}
