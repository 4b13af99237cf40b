/*
 * Builds the meshes for one water coaster track segment. A segment can be a tube-rail track with
 * side tubes and bottom beams, a flat water channel for splashdown segments, or both for a
 * splashdown ChangeHeight4 piece. prepare picks the mode from the segment, creates the matching
 * extruders and registers them as model extruders. sampleAt is then called for each sample
 * position and passes every extruder a point, tangent and up axis. afterExtrusion turns the water
 * and terrain-cut strips into child objects, and getMesh and getCollisionMesh merge the extruded
 * geometry. The normalTrack and waterTrack flags set in prepare steer every later call, so prepare
 * has to run first for each segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parkitect.UI;

public class WaterCoasterMeshGenerator : MeshGenerator
{
	// Normal track
	const float sideTopTubeRadius = 0.011879f;
	const int sideTopTubeVertCount = 5;
	const float sideTopTubeOffsetY = 0.040825f+0.145361f;
	const float sideTopTubeOffsetSide = 0.146711f+0.142711f;

	const float sideMiddleTubeRadius = 0.008987f;
	const int sideMiddleTubeVertCount = 5;
	const float sideMiddleTubeOffsetY = 0.037188f+0.122340f;
	const float sideMiddleTubeOffsetSide = 0.198728f+0.118143f;

	const float sideBottomTubeRadius = 0.021961f;
	const int sideButtomTubeVertCount = 6;
	const float sideBottomTubeOffsetY = 0.127112f;
	const float sideBottomTubeOffsetSide = 0.198728f+0.118143f;
	
	const float sideTubesRadius = 0.022189f;
	const int sideTubesVertCount = 6;

	const float bottomBeamOffsetSide = 0.206765f;
	
	/// <summary>
	/// Box size for the build volume; for Turntable segments prepare widens it to the segment
	/// length when that is larger than 0.75.
	/// </summary>
	const float buildVolumeHeight = 0.7f;
	const float buildVolumeWidth = 0.75f;
	
	TubeExtruder leftSideTopTubeExtruder;
	TubeExtruder leftSideMiddleTubeExtruder;
	TubeExtruder leftSideBottomTubeExtruder;

	TubeExtruder rightSideTopTubeExtruder;
	TubeExtruder rightSideMiddleTubeExtruder;
	TubeExtruder rightSideBottomTubeExtruder;
	
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;
	
	ShapeExtruder leftBottomBeamExtruder;
	ShapeExtruder rightBottomBeamExtruder;
	
	PlaneExtruder collisionMeshExtruder;

	/// <summary>
	/// Owns the splashdown channel geometry: six thin side beams, the trough profile, the water
	/// surface strip and the terrain-cut strip. Unlike the rail track, it ignores the segment's
	/// banking and slope and extrudes everything level at the lower of the segment's two end
	/// heights.
	/// </summary>
	class WaterTrackExtruder
	{
		const float sideBeamHeight = 0.010102f; 
		const float sideBeamWidth = 0.010103f;
		/// <summary>
		/// Heights of the three beams above the channel pivot, applied as -down in sampleAt.
		/// </summary>
		const float sideTopBeamOffsetY = 0.303813f;
		const float sideMiddleBeamOffsetY = 0.283731f;
		const float sideBottomBeamOffsetY = 0.26331902f;
		const float sideBeamOffsetSide = 0.383209f;
		
		const float centerPointOffsetY = 0f;
		
		const float waterWidth = 0.752f;
		/// <summary>
		/// Height of the water surface above the channel pivot; shouldCreateTunnel uses the same
		/// 0.230 as a literal.
		/// </summary>
		public const float waterHeight = 0.230f;
		
		public BoxExtruder leftSideTopBeamExtruder;
		public BoxExtruder leftSideMiddleBeamExtruder;
		public BoxExtruder leftSideBottomBeamExtruder;

		public BoxExtruder rightSideTopBeamExtruder;
		public BoxExtruder rightSideMiddleBeamExtruder;
		public BoxExtruder rightSideBottomBeamExtruder;
		
		public ShapeExtruder tubeExtruder;
		
		public PlaneExtruder waterExtruder;
		

		public PlaneExtruder cutTerrainExtruder;
		
		WaterCoasterMeshGenerator meshGenerator;
		
		public WaterTrackExtruder(WaterCoasterMeshGenerator meshGenerator)
		{
			this.meshGenerator = meshGenerator;
		}
		
		/// <summary>
		/// Rebuilds every extruder for each segment so no geometry carries over from the previous
		/// one; the water and cut strips get a U range of 0 to the segment length, which sampleAt
		/// may shorten on height-change pieces.
		/// </summary>
		public void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
		{
			leftSideTopBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
			leftSideTopBeamExtruder.setUV(14, 14);
			
			leftSideMiddleBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
			leftSideMiddleBeamExtruder.setUV(14, 14);
			
			leftSideBottomBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
			leftSideBottomBeamExtruder.setUV(14, 14);
			

			rightSideTopBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
			rightSideTopBeamExtruder.setUV(14, 14);
			
			rightSideMiddleBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
			rightSideMiddleBeamExtruder.setUV(14, 14);
			
			rightSideBottomBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
			rightSideBottomBeamExtruder.setUV(14, 14);
			
			tubeExtruder = new ShapeExtruder();
			// Closed 12-point cross-section mirrored about the centre line, lying in the plane
			// across the tangent.
			tubeExtruder.setShape(new Vector3[] {
							new Vector3(0.375824f,0.246553f,0f),
							new Vector3(0.406714f,0.246553f,0f),
							new Vector3(0.403316f,-0.024233f,0f),
							new Vector3(0.37721f,-0.05f,0f),
							new Vector3(-0.37721f,-0.05f,0f),
							new Vector3(-0.403316f,-0.024233f,0f),
							new Vector3(-0.406714f,0.246553f,0f),
							new Vector3(-0.375824f,0.246553f,0f),
							new Vector3(-0.375824f,0.051909f,0f),
							new Vector3(-0.349887f,0.025972f,0f),
							new Vector3(0.349887f,0.025972f,0f),
							new Vector3(0.375824f,0.051909f,0f)
			}, true);
			tubeExtruder.setUV(15, 14);
			
			waterExtruder = new PlaneExtruder(waterWidth, false);
			waterExtruder.setUVRange(0, 1, trackSegment.getLength(), 1);

			cutTerrainExtruder = new PlaneExtruder(waterWidth, false);
			cutTerrainExtruder.setUVRange(0, 1, trackSegment.getLength(), 1);
		}
		
		/// <summary>
		/// Adds one level cross-section of the channel at t. On ChangeHeight4 pieces it may move t
		/// to where the track reaches the water and place a tube cap object there.
		/// </summary>
		public void sampleAt(TrackSegment4 trackSegment, float t)
		{
			
			float startHeight = trackSegment.getStartpoint().y;
			float endHeight = trackSegment.getEndpoint().y;
			float minHeight = Mathf.Min(startHeight, endHeight);
			
			if (trackSegment is ChangeHeight4)
			{

				// On a height-change piece the channel is a single flat stretch from one end
				// sample to the other, so interior samples add nothing.
				if (t > 0 && t < 1) // only spawn waterfloor on start or end
				{
					return;
				}
				
				
				// fromDown means the segment descends, so t == 0 is its high end; the search below
				// runs only for the sample at the high end.
				bool fromDown = startHeight > endHeight;
				if ((fromDown && t == 0) || (!fromDown && t == 1))
				{
					float targetT = t;
					
					float lastT = 0;
					
					Vector3 lastPoint = trackSegment.getStartpoint();
					
					const float sampleDistance = 0.25f;
					// Walks the segment in 0.25 steps of length until the track comes within 0.43
					// (water height plus 0.2) of the low end height. If it never does, t and the
					// UV range stay unchanged.
					for (float distance = 0; distance < trackSegment.getLength(); distance += sampleDistance)
					{
						float sampleT = trackSegment.getTForDistance(distance);
						Vector3 point = trackSegment.getPoint(sampleT);
						
						// Example: minHeight 2.0 gives a threshold of 2.43. On a descending piece
						// this fires at the first sample at or below 2.43. On an ascending piece
						// it fires at the first sample above 2.43.
						if ((point.y > minHeight + waterHeight + 0.2f) != fromDown)
						{
							
							// Descending: the flat stretch starts at the last sample still above
							// the threshold and runs to the endpoint.
							targetT = lastT;
							
							Vector3 minPoint = lastPoint;
							Vector3 maxPoint = trackSegment.getEndpoint();
							// Ascending: the flat stretch runs from the start point to the first
							// sample above the threshold.
							if (!fromDown)
							{
								targetT = sampleT;
								minPoint = trackSegment.getStartpoint();
								maxPoint = point;
							}
							
							t = targetT;
							
							// Dropping y measures only the horizontal length, since the channel is
							// laid flat. The UVs then span that length instead of the longer
							// sloped length.
							minPoint.y = 0;
							maxPoint.y = 0;
							float length = Vector3.Distance(minPoint, maxPoint);
														
							waterExtruder.setUVRange(0, 1, length, 1);
							cutTerrainExtruder.setUVRange(0, 1, length, 1);
							break;
						}
						
						lastT = sampleT;
						lastPoint = point;
					}
					
					
					Vector3 downwards = Vector3.down; 
					Vector3 centerPoint = trackSegment.getPoint(t);
					// The cap sits 0.05 below the channel level and faces along the horizontal
					// tangent with world up.
					centerPoint.y = minHeight - 0.05f;
					Vector3 pivotPoint = meshGenerator.getTrackPivot(centerPoint, downwards);
					
					Vector3 tangent = trackSegment.getTangentPoint(t);
					tangent.y = 0;
					tangent.Normalize();
					

					var capGo = Instantiate(meshGenerator.tubeCapGO, pivotPoint, Quaternion.LookRotation(tangent, -downwards));
						
					capGo.transform.parent = trackSegment.transform;
				}
			}
				
			
			// Every channel cross-section is flattened to minHeight with a horizontal tangent and
			// world-down as the down axis, so the channel stays level regardless of slope or
			// banking.
			Vector3 down = Vector3.down; 
			Vector3 newCenterPoint = trackSegment.getPoint(t);
			newCenterPoint.y = minHeight;
			Vector3 newPivotPoint = meshGenerator.getTrackPivot(newCenterPoint, down);
			
			Vector3 newTangent = trackSegment.getTangentPoint(t);
			newTangent.y = 0;
			newTangent.Normalize();
			
			// Horizontal axis across the channel: left beams go on +newSide, right beams on
			// −newSide.
			Vector3 newSide = Vector3.Cross(down, newTangent).normalized;

			Vector3 newCrossSectionCenter = newPivotPoint + down * centerPointOffsetY;

			leftSideTopBeamExtruder.extrude(newCrossSectionCenter - down * sideTopBeamOffsetY + newSide * sideBeamOffsetSide, newTangent, down);
			leftSideMiddleBeamExtruder.extrude(newCrossSectionCenter - down * sideMiddleBeamOffsetY + newSide * sideBeamOffsetSide, newTangent, down);
			leftSideBottomBeamExtruder.extrude(newCrossSectionCenter - down * sideBottomBeamOffsetY + newSide * sideBeamOffsetSide, newTangent, down);
			
			rightSideTopBeamExtruder.extrude(newCrossSectionCenter - down * sideTopBeamOffsetY - newSide * sideBeamOffsetSide, newTangent, down);
			rightSideMiddleBeamExtruder.extrude(newCrossSectionCenter - down * sideMiddleBeamOffsetY - newSide * sideBeamOffsetSide, newTangent, down);
			rightSideBottomBeamExtruder.extrude(newCrossSectionCenter - down * sideBottomBeamOffsetY - newSide * sideBeamOffsetSide, newTangent, down);
			
			tubeExtruder.extrude(newCrossSectionCenter, newTangent, down);
			
			waterExtruder.extrude(newCrossSectionCenter - down * waterHeight, newTangent, down);
			

			// The terrain cut sits at 0.22, just below the 0.23 water surface.
			cutTerrainExtruder.extrude(newCrossSectionCenter - down * 0.22f, newTangent, down);
		}
	}
	
	WaterTrackExtruder waterTrackExtruder;
	
	protected override void Initialize()
	{
		base.Initialize();

		// Rail spacing; sampleAt puts each side rail half of this from the pivot, and the
		// collision strip uses it as its width.
		trackWidth = 0.41353f;
		
		crossBeamSpacing = 0.2f;
		
		waterTrackExtruder = new WaterTrackExtruder(this);
	}
	
	/// <summary>
	/// Sets the material and mode flags, then builds only the extruders the mode needs. The
	/// extruder list order here matches the one in getMesh.
	/// </summary>
	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		
		base.prepare(trackSegment, putMeshOnGO);
		
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		
		waterTrack = trackSegment.isSplashdown;
		// A splashdown ChangeHeight4 sets both flags, so it gets rails as well as the water
		// channel.
		normalTrack = !waterTrack || trackSegment is ChangeHeight4;

		if (normalTrack)
		{
			leftSideTopTubeExtruder = new TubeExtruder(sideTopTubeRadius, sideTopTubeVertCount);
			leftSideTopTubeExtruder.setUV(14, 14);
			
			leftSideMiddleTubeExtruder = new TubeExtruder(sideMiddleTubeRadius, sideMiddleTubeVertCount);
			leftSideMiddleTubeExtruder.setUV(14, 14);
			
			leftSideBottomTubeExtruder = new TubeExtruder(sideBottomTubeRadius, sideButtomTubeVertCount);
			leftSideBottomTubeExtruder.setUV(14, 14);
			

			rightSideTopTubeExtruder = new TubeExtruder(sideTopTubeRadius, sideTopTubeVertCount);
			rightSideTopTubeExtruder.setUV(14, 14);
			
			rightSideMiddleTubeExtruder = new TubeExtruder(sideMiddleTubeRadius, sideMiddleTubeVertCount);
			rightSideMiddleTubeExtruder.setUV(14, 14);
			
			rightSideBottomTubeExtruder = new TubeExtruder(sideBottomTubeRadius, sideButtomTubeVertCount);
			rightSideBottomTubeExtruder.setUV(14, 14);
			
			
			leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
			leftTubeExtruder.setUV(15, 14);
			
			rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
			rightTubeExtruder.setUV(15, 14);
			
			leftBottomBeamExtruder = new ShapeExtruder();
			leftBottomBeamExtruder.setShape(new Vector3[] {
							new Vector3(0.003496f,-0.017996f,0f),
							new Vector3(0.003496f,-0.050127f,0f),
							new Vector3(0.021712f,-0.052891f,0f),
							new Vector3(0.021712f,-0.056974f,0f),
							new Vector3(-0.021712f,-0.056974f,0f),
							new Vector3(-0.021712f,-0.052891f,0f),
							new Vector3(-0.003496f,-0.050127f,0f),
							new Vector3(-0.003496f,-0.017996f,0f),
			}, true);
			leftBottomBeamExtruder.setUV(15, 14);
			
			rightBottomBeamExtruder = new ShapeExtruder();
			rightBottomBeamExtruder.setShape(new Vector3[] {
							new Vector3(0.003496f,-0.017996f,0f),
							new Vector3(0.003496f,-0.050127f,0f),
							new Vector3(0.021712f,-0.052891f,0f),
							new Vector3(0.021712f,-0.056974f,0f),
							new Vector3(-0.021712f,-0.056974f,0f),
							new Vector3(-0.021712f,-0.052891f,0f),
							new Vector3(-0.003496f,-0.050127f,0f),
							new Vector3(-0.003496f,-0.017996f,0f),
			}, true);
			rightBottomBeamExtruder.setUV(15, 14);
		}
		
		if (waterTrack)
		{
			waterTrackExtruder.prepare(trackSegment, putMeshOnGO);
		}
		
		collisionMeshExtruder = new PlaneExtruder(trackWidth, false);
		// Turntable build volumes stretch to cover the whole segment length, never narrower than
		// buildVolumeWidth.
		if (trackSegment is Turntable)
		{
			buildVolumeMeshExtruder = new BoxExtruder(Mathf.Max(buildVolumeWidth, trackSegment.getLength()), buildVolumeHeight);
		}
		else
		{
			buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		}
		buildVolumeMeshExtruder.closeEnds = true;

		// The list is shared with getMesh and is cleared before each refill, so no extruder
		// appears twice.
		extruderList.Clear();
		if (normalTrack)
		{
			extruderList.Add(leftSideTopTubeExtruder);
			extruderList.Add(leftSideMiddleTubeExtruder);
			extruderList.Add(leftSideBottomTubeExtruder);
			
			extruderList.Add(rightSideTopTubeExtruder);
			extruderList.Add(rightSideMiddleTubeExtruder);
			extruderList.Add(rightSideBottomTubeExtruder);
			
			extruderList.Add(leftTubeExtruder);
			extruderList.Add(rightTubeExtruder);
			extruderList.Add(leftBottomBeamExtruder);
			extruderList.Add(rightBottomBeamExtruder);
		}

		if (waterTrack)
		{
			extruderList.Add(waterTrackExtruder.leftSideTopBeamExtruder);
			extruderList.Add(waterTrackExtruder.leftSideMiddleBeamExtruder);
			extruderList.Add(waterTrackExtruder.leftSideBottomBeamExtruder);

			extruderList.Add(waterTrackExtruder.rightSideTopBeamExtruder);
			extruderList.Add(waterTrackExtruder.rightSideMiddleBeamExtruder);
			extruderList.Add(waterTrackExtruder.rightSideBottomBeamExtruder);
			extruderList.Add(waterTrackExtruder.tubeExtruder);
		}

		setModelExtruders(extruderList.ToArray());
	}

	/// <summary>
	/// Both flags are overwritten in prepare; these initial values only matter before the first
	/// prepare.
	/// </summary>
	bool normalTrack = true;

	private List<Extruder> extruderList = new List<Extruder>();

	/// <summary>
	/// Assigned through Unity serialization; used only by afterExtrusion and the tube cap in
	/// WaterTrackExtruder.sampleAt.
	/// </summary>
	[SerializeField]
	Material waterMaterial;
	
	[SerializeField]
	Material cutTerrainMaterial;

	[SerializeField]
	GameObject tubeCapGO;

	/// <summary>
	/// Unlike the channel, the rail parts follow the segment's own normal and tangent, so they bank
	/// and slope with the track.
	/// </summary>
	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t: t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 centerPoint = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		
		if (normalTrack)
		{
			Vector3 centerSide = Vector3.Cross(normal, tangent).normalized;
			Vector3 leftTubePoint = centerPoint + centerSide * trackWidth / 2;
			Vector3 rightTubePoint = centerPoint - centerSide * trackWidth / 2;
			
			Vector3 centerCrossSectionCenter = centerPoint + normal * getCenterPointOffsetY();
			

			// Side Tubes
			leftSideTopTubeExtruder.extrude(centerPoint - normal * sideTopTubeOffsetY + centerSide * sideTopTubeOffsetSide, tangent, normal);
			leftSideMiddleTubeExtruder.extrude(centerPoint - normal * sideMiddleTubeOffsetY + centerSide * sideMiddleTubeOffsetSide, tangent, normal);
			leftSideBottomTubeExtruder.extrude(centerPoint - normal * sideBottomTubeOffsetY + centerSide * sideMiddleTubeOffsetSide, tangent, normal);
			
			rightSideTopTubeExtruder.extrude(centerPoint - normal * sideTopTubeOffsetY - centerSide * sideTopTubeOffsetSide, tangent, normal);
			rightSideMiddleTubeExtruder.extrude(centerPoint - normal * sideMiddleTubeOffsetY - centerSide * sideMiddleTubeOffsetSide, tangent, normal);
			rightSideBottomTubeExtruder.extrude(centerPoint - normal * sideBottomTubeOffsetY - centerSide * sideMiddleTubeOffsetSide, tangent, normal);
			
			// Bottom Beams
			leftBottomBeamExtruder.extrude(centerPoint + centerSide * bottomBeamOffsetSide , tangent, normal);
			rightBottomBeamExtruder.extrude(centerPoint - centerSide * bottomBeamOffsetSide , tangent, normal);
			
			
			leftTubeExtruder.extrude(leftTubePoint, tangent, normal);
			rightTubeExtruder.extrude(rightTubePoint, tangent, normal);

			// Lift extruders sit half the chain lift height below the centre cross-section.
			foreach(Extruder liftExtruder in liftExtruders)
			{
				liftExtruder.extrude(centerCrossSectionCenter - normal * (chainLiftHeight/2f), tangent, normal);
			}
		}
		
		if (waterTrack)
		{
			// Runs after the rail extrusion for the same t; the channel may shift its own t on
			// height-change pieces without affecting the rails.
			waterTrackExtruder.sampleAt(trackSegment, t);
		}
		
		collisionMeshExtruder.extrude(centerPoint, tangent, normal);
	}
	
	/// <summary>
	/// Turns the water and terrain-cut strips into separate child objects with their own materials,
	/// because they are not in the combined model mesh from getMesh. Each strip is skipped when
	/// nothing was extruded into it.
	/// </summary>
	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		if (waterTrack)
		{
			WaterTrackExtruder waterTrackExtruder = this.waterTrackExtruder;
			if (waterTrackExtruder.waterExtruder.vertices.Count > 0)
			{
				// Vertices are in world space and are converted into putMeshOnGO's local space, so
				// the child at local zero with no rotation lines up.
				Mesh watermesh = waterTrackExtruder.waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(watermesh);
				
				GameObject waterGo = new GameObject("Water")
				{
					transform =
					{
						parent = putMeshOnGO.transform,
						localPosition = Vector3.zero,
						localRotation = Quaternion.identity
					}
				};

				var renderer = waterGo.AddComponent<MeshRenderer>();
				renderer.sharedMaterial = waterMaterial;

				var props = new MaterialPropertyBlock();
				renderer.GetPropertyBlock(props);
				
				// Example: a targetVelocity of 36 gives 36 / 3.6 / 3 = 3.33 as the flow speed.
				props.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * (1 / 3.6f) * (1 / 3f));

				renderer.SetPropertyBlock(props);
				
				waterGo.AddComponent<MeshFilter>().mesh = watermesh;
			}

			if (waterTrackExtruder.cutTerrainExtruder.vertices.Count > 0)
			{
				Mesh cutmesh = waterTrackExtruder.cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(cutmesh);

				GameObject waterGo = new GameObject("CutTerrain")
				{
					transform =
					{
						parent = putMeshOnGO.transform,
						localPosition = Vector3.zero,
						localRotation = Quaternion.identity
					},
					layer = 25
				};

				waterGo.AddComponent<MeshRenderer>().sharedMaterial = cutTerrainMaterial;

				waterGo.AddComponent<MeshFilter>().mesh = cutmesh;
			}
		}
	}

	bool waterTrack = false;

	/// <summary>
	/// Segments that are only water channel get an empty CrossbeamData instead of the base
	/// crossbeams.
	/// </summary>
	protected override CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		if (normalTrack)
		{
			return base.instantiateCrossbeams(trackSegment);
		}
		
		return new CrossbeamData();
	}
	
	/// <summary>
	/// Refills the shared list in the same order as prepare and merges those extruders into one
	/// mesh in putMeshOnGO's local space; water and cut strips are not included.
	/// </summary>
	public override Mesh getMesh(GameObject putMeshOnGO) {
		extruderList.Clear();
		if (normalTrack)
		{
			extruderList.Add(leftSideTopTubeExtruder);
			extruderList.Add(leftSideMiddleTubeExtruder);
			extruderList.Add(leftSideBottomTubeExtruder);
			
			extruderList.Add(rightSideTopTubeExtruder);
			extruderList.Add(rightSideMiddleTubeExtruder);
			extruderList.Add(rightSideBottomTubeExtruder);
			
			extruderList.Add(leftTubeExtruder);
			extruderList.Add(rightTubeExtruder);
			extruderList.Add(leftBottomBeamExtruder);
			extruderList.Add(rightBottomBeamExtruder);
		}

		if (waterTrack)
		{
			extruderList.Add(waterTrackExtruder.leftSideTopBeamExtruder);
			extruderList.Add(waterTrackExtruder.leftSideMiddleBeamExtruder);
			extruderList.Add(waterTrackExtruder.leftSideBottomBeamExtruder);

			extruderList.Add(waterTrackExtruder.rightSideTopBeamExtruder);
			extruderList.Add(waterTrackExtruder.rightSideMiddleBeamExtruder);
			extruderList.Add(waterTrackExtruder.rightSideBottomBeamExtruder);
			extruderList.Add(waterTrackExtruder.tubeExtruder);
		}
		
		
		return MeshCombiner.start()
			.add(extruderList.ToArray())
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}
	
	public override float trackOffsetY() {
		return 0.075f;
	}
	
	
	/// <summary>
	/// For splashdowns, no tunnel is made when the water surface at this point (pivot at the low
	/// end height plus 0.230) lies above obstacleY. Example: a pivot y of 5.0 and an obstacleY of
	/// 5.2 give 5.23 &gt; 5.2, so the result is false. Otherwise the base rule decides.
	/// </summary>
	public override bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY)
	{
		if (trackSegment.isSplashdown)
		{
			float startHeight = trackSegment.getStartpoint().y;
			float endHeight = trackSegment.getEndpoint().y;
			float minHeight = Mathf.Min(startHeight, endHeight);
			
			Vector3 point = samplePoint;
			point.y = minHeight;
			
			Vector3 centerPivot = getTrackPivot(point, Vector3.down);

			if (centerPivot.y + 0.230f > obstacleY)
			{
				return false;
			}
		}
		
		return base.shouldCreateTunnel(trackSegment, samplePoint, obstacleY);
		
	}
	
	public override float getTunnelOffsetY()
	{
		return 0.05f;
	}

	/// <summary>
	/// Splashdown segments sample for tunnels 0.1 lower than the base offset.
	/// </summary>
	public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
	{
		if (trackSegment.isSplashdown)
		{
			return -0.100f;
		}
		
		return base.getTunnelSampleOffsetY(trackSegment);
	}
	
	public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
	{
		return buildVolumeHeight;
	}
	
	public override float getTunnelHeight()
	{
		return 0.85f;
	}

	/// <summary>
	/// The rail half height equals the side tube radius.
	/// </summary>
	protected override float railHalfHeight()
	{
		return sideTubesRadius;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	public override float trackTurntableOffsetY()
	{
		return -0.07f;
	}

	public override float getTurntableSupportOffsetY()
	{
		return 0.085f;
	}
}
