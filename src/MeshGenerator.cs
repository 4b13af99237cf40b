/*
 * Builds the geometry and scene objects for one ride track segment, as an abstract base whose
 * subclasses supply the rail cross-section, vertical offsets, main mesh, collision mesh and
 * build-volume extruder. prepare decides from the segment's flags and type which helper extruders
 * and generators exist: lift, launch (LSM), brake, elevator, turntable and seesaw. sampleAt and
 * afterSamplingAt feed those helpers as the segment is walked by t. afterExtrusion turns them into
 * meshes and adds wheels, build volume, supports, indicators and bounding boxes.
 * afterMeshGeneration merges crossbeams into the mesh, destroys meshes queued in cleanedUpMeshes
 * and places deco score trackers; all of these read state left by prepare, so prepare must run
 * first for each segment.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Subclasses must implement trackOffsetY, railHalfHeight, getCollisionMesh, getMesh and
/// getBuildVolumeMeshExtruder, and must assign buildVolumeMeshExtruder before afterExtrusion runs,
/// because afterExtrusion uses it without a null check. Every other hook has a default that can be
/// overridden.
/// </summary>
public abstract class MeshGenerator : ScriptableObject {

	/// <summary>
	/// Set to 0.5 in OnEnable. It is the default rail width in getRailEdge and the box width used
	/// for turntable bounds.
	/// </summary>
	public float trackWidth { get; protected set; }

	[Header("Brake settings")]
	public float brakeWidth = 0.04f;
	public float brakeHeight = 0.06f;

	public float stationHandrailOffset = 0.485f;

	/// <summary>
	/// Cross-section of the default ChainLiftExtruder. NonSerialized fields are not stored with the
	/// asset, so they always start from these initializer values.
	/// </summary>
	[NonSerialized]protected float chainLiftWidth = 0.075f;
	[NonSerialized]protected float chainLiftHeight = 0.02f;

	/// <summary>
	/// Target distance between crossbeams along the track. Each mesh part rounds it so a whole
	/// number of beams fits.
	/// </summary>
	[NonSerialized]protected float crossBeamSpacing = 0.5f;
	/// <summary>
	/// Gap between consecutive brake pieces in addBrakeGraphics, with one friction wheel in the
	/// middle of each gap.
	/// </summary>
	[NonSerialized]protected float frictionWheelSpacing = 0.3f;
	/// <summary>
	/// Target pitch of friction wheels on lift hills. addLiftFrictionWheels stretches it so the
	/// wheels fill the segment length evenly.
	/// </summary>
	[NonSerialized]protected float liftFrictionWheelSpacing = 0.6f;

	public SupportInstantiator supportInstantiator;
	public TunnelMeshGenerator tunnelMeshGenerator;
	public ElevatorTunnelMeshGenerator elevatorTunnelMeshGenerator;

	/// <summary>
	/// When true, instantiateCrossbeams deforms each beam so it reaches back to the previous one.
	/// Otherwise beams are placed as rigid copies.
	/// </summary>
	[NonSerialized] protected bool bendCrossBeamsToTrackShape = false;

	/// <summary>
	/// Added along world up, not along the track normal, in getTrackPivot.
	/// </summary>
	public abstract float trackOffsetY();

	public Material material;

	public Material liftMaterial;
	public GameObject crossBeamGO;

	public GameObject frictionWheelsGO;

	public GameObject lsmFinGO;
	public StationPlatform stationPlatformGO;
	public GameObject stationHandRailGO;
	public float heartlineOffset;

	public StationStateDisplay stationStateDisplayGO;

	public TrackSegmentRotationIndicator rotationIndicatorGO;

	public GameObject targetVelocityIndicatorGO;

	public Color[] customColors;

	[Obsolete("Use instantiateLiftExtruder override")]protected Extruder liftExtruder;
	/// <summary>
	/// Cleared at the start of each prepare and filled there with at most one extruder. Its
	/// emptiness also drives the default useFrictionWheels.
	/// </summary>
	protected List<Extruder> liftExtruders = new List<Extruder>();
	protected LSMExtruder lsmExtruder;
	protected BrakeExtruder brakeExtruder;

	/// <summary>
	/// Used directly by the build-volume loop in afterExtrusion, so it must hold an extruder by
	/// then.
	/// </summary>
	protected BoxExtruder buildVolumeMeshExtruder;
	protected ElevatorMeshGenerator elevatorMeshGenerator;
	protected TurntableMeshGenerator turntableMeshGenerator;
	protected SeesawMeshGenerator seesawMeshGenerator;

	/// <summary>
	/// Extruders whose vertices get uv2 = (t, 0) tagging through afterSamplingAt. Set by subclasses
	/// with setModelExtruders; when it is null, the tagging is skipped.
	/// </summary>
	[NonSerialized] private Extruder[] modelExtruders;

	/// <summary>
	/// Meshes that are replaced or copied during crossbeam building. afterMeshGeneration destroys
	/// and clears them once the combined mesh exists.
	/// </summary>
	[NonSerialized] protected List<Mesh> cleanedUpMeshes = new List<Mesh>();

	/// <summary>
	/// Restores the defaults before calling Initialize, so a subclass can override trackWidth or
	/// createUnderwaterTunnels inside Initialize.
	/// </summary>
	public void OnEnable() {
		trackWidth = 0.5f;
		createUnderwaterTunnels = true;
		Initialize();
	}

	protected virtual void Initialize() {
	}

	/// <summary>
	/// Resets every per-segment helper field to null or empty and then recreates only the ones this
	/// segment needs. This keeps helpers from a previously generated segment from leaking into this
	/// one.
	/// </summary>
	public virtual void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		// On rides where every climb counts as a lift, a segment whose end is more than 0.1 above
		// its start is flagged as a lift hill. The flag is written onto the segment itself.
		if(trackSegment.track.TrackedRide.everyUpIsLift && (trackSegment.getEndpoint().y - trackSegment.getStartpoint().y) > 0.1f) {
			trackSegment.isLifthill = true;
		}

		liftExtruders.Clear();
		liftExtruder = null;
		if(trackSegment.isLifthill) {
			// A lift extruder is built for chain lifts, and also when no friction wheel prefab
			// exists, so a lift hill always gets some lift geometry.
			if(trackSegment.usesChainLift() || frictionWheelsGO == null) {
				var extruder = instantiateLiftExtruder(trackSegment);
				if (extruder != null) {
					liftExtruders.Add(extruder);
				}
			}
		}

		lsmExtruder = null;
		if(trackSegment.isLaunch) {
			lsmExtruder = instantiateLSMExtruder(trackSegment);
		}

		elevatorMeshGenerator = null;
		if(trackSegment is ElevatorStraight) {
			elevatorMeshGenerator = new ElevatorMeshGenerator();
		}

		turntableMeshGenerator = null;
		if(trackSegment is Turntable) {
			turntableMeshGenerator = new TurntableMeshGenerator();
		}

		seesawMeshGenerator = null;
		if(trackSegment is Seesaw) {
			seesawMeshGenerator = new SeesawMeshGenerator();
		}

		brakeExtruder = null;
		// The brake extruder is created for brakes, stations and translating segments, starting at
		// the pivot at t = 0. Later code decides whether it is fed continuously or in pieces.
		if(useBrakeGraphics(trackSegment)) {
			if(trackSegment.isBrake() || trackSegment is Station || trackSegment is ITranslatingTrackSegment) {
				Vector3 normal = trackSegment.getNormal(0f);
				Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(0f), normal);
            	Vector3 tan = trackSegment.getTangentPoint(0f);
				brakeExtruder = new BrakeExtruder(trackPivot, tan, normal, brakeWidth, brakeHeight);
			}
		}

	}

	protected void setModelExtruders(params Extruder[] modelExtruders) {
		this.modelExtruders = modelExtruders;
	}

	/// <summary>
	/// Called at successive t values while the segment is walked. The launch extruder samples every
	/// call. Brakes other than block brakes, stations and translating segments extrude continuously
	/// here, moved by the friction wheel offset along the normal.
	/// </summary>
	public virtual void sampleAt(TrackSegment4 trackSegment, float t) {
		if (lsmExtruder != null) {
			lsmExtruder.sampleAt(trackSegment, t);
		}
		if (brakeExtruder != null) {
			// These three cases are drawn in separate pieces by addBrakeGraphics during
			// afterExtrusion, so they are not sampled here.
			if (!trackSegment.isBlockBrake && !(trackSegment is Station) && !(trackSegment is ITranslatingTrackSegment)) {
				Vector3 normal = trackSegment.getNormal(t);
				Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal) + normal * getFrictionWheelOffsetY() * getInverted();
            	Vector3 tan = trackSegment.getTangentPoint(t);
    			brakeExtruder.sampleAt(trackPivot, tan, normal);
			}
		}
	}

	/// <summary>
	/// Tags the vertices that each model extruder added since the last call with the current t.
	/// </summary>
	public void afterSamplingAt(TrackSegment4 trackSegment, float t) {
		if(modelExtruders != null) {
			foreach(var e in modelExtruders) {
				addExtruderUV2(e, t);
			}
		}
	}

	protected void addExtruderUV2(Extruder extruder, float t) {
		if(extruder == null) return;
		// Pads uv2 up to the vertex count, so each vertex keeps the t of the call in which it was
		// created. For example, 12 vertices with 8 uv2 entries at t = 0.4 gets four (0.4, 0)
		// entries.
		while(extruder.uv2.Count < extruder.vertices.Count) {
            extruder.uv2.Add(new Vector2(t, 0f));
		}
	}

	/// <summary>
	/// Each extruder's end may emit closing vertices, so the uv2 padding runs after the end calls
	/// to tag those too.
	/// </summary>
	public void endModelExtruders(TrackSegment4 trackSegment, float t) {
		if (modelExtruders != null) {
			foreach(var e in modelExtruders) {
				e?.end();
			}
			afterSamplingAt(trackSegment, t);
		}
	}

	/// <summary>
	/// Finishes the model extruders at t = 1 and then builds every extra object for the segment.
	/// Lift, brake and launch parts come first, then the build-volume extrusion, supports,
	/// indicators and, for turntables and seesaws, static build-volume boxes.
	/// </summary>
	public virtual void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		endModelExtruders(trackSegment, 1f);

		if(trackSegment.isLifthill) {
			// Each lift mesh becomes its own child object without shadows. The mesh is generated
			// in putMeshOnGO's local space, which is why the child gets a zero local position and
			// identity rotation.
			foreach (var liftExtruder in liftExtruders) {
				var liftGO = new GameObject("ChainLift");
				var meshRenderer = liftGO.AddComponent<MeshRenderer>();
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				meshRenderer.sharedMaterials = getLiftMaterials();
				
				var meshFilter = liftGO.AddComponent<MeshFilter>();
				var mesh = liftExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(mesh);
				meshFilter.mesh = mesh;
				mesh.RecalculateBounds();
				liftGO.transform.parent = putMeshOnGO.transform;
				liftGO.transform.localPosition = Vector3.zero;
				liftGO.transform.localRotation = Quaternion.identity;

				// The animator needs the tracked ride, so it is only added when the segment
				// belongs to a track.
				if (trackSegment.track != null) {
					var liftAnimator = liftGO.AddComponent<ChainLiftAnimator>();
					liftAnimator.setTrackedRide(trackSegment.track.TrackedRide);
					liftAnimator.Initialize();
				}
			}

			// By default wheels are used only when no lift extruder was created, that is, when
			// frictionWheelsGO is set and the lift is not a chain lift.
			if(useFrictionWheels() && frictionWheelsGO != null) {
				addLiftFrictionWheels(trackSegment, putMeshOnGO);
			}
		}

		if(brakeExtruder != null) {
			// Block brakes, stations and translating segments get their brake pieces here. A
			// multi-part segment gets them only over the parts it reports as brake mesh parts.
			if(trackSegment.isBlockBrake || trackSegment is Station || trackSegment is ITranslatingTrackSegment) {
				if(trackSegment is IMultiPartTrackSegment) {
					foreach(var p in ((IMultiPartTrackSegment)trackSegment).getBrakeMeshParts()) {
						addBrakeGraphics(trackSegment, putMeshOnGO, p.startT, p.endT);
					}
				} else {
					addBrakeGraphics(trackSegment, putMeshOnGO, 0f, 1f);
				}
			}
			// The brake mesh is attached to the segment's trackGameObject rather than to
			// putMeshOnGO.
			brakeExtruder.addToSegment(trackSegment, trackSegment.trackGameObject);
		}
		if(lsmExtruder != null) {
			lsmExtruder.end();
			lsmExtruder.addToSegment(trackSegment, putMeshOnGO);
		}
		if(elevatorMeshGenerator != null) {
			elevatorMeshGenerator.addToSegment(trackSegment, putMeshOnGO);
		}
		if(seesawMeshGenerator != null) {
			seesawMeshGenerator.addToSegment(trackSegment, putMeshOnGO);
		}
		if(turntableMeshGenerator != null) {
			turntableMeshGenerator.addToSegment(trackSegment, putMeshOnGO);
		}
		// The build volume runs from 0.05 in from each end of the segment, measured in distance
		// and converted to t.
		float startT = trackSegment.getTForDistance(0.05f);
		float endT = trackSegment.getTForDistance(trackSegment.getLength() - 0.05f);
		int its = 0;
		while (startT < endT) {
			Vector3 normal = trackSegment.getNormal(startT);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(startT), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(startT);
			beforeBuildVolumeExtrusion(trackSegment, startT);
			buildVolumeMeshExtruder.extrude(trackPivot - normal * (buildVolumeMeshExtruder.height / 2f + getBuildVolumeOffsetY(trackSegment)), tangentPoint, -normal);

			// The first attempt is to jump all the way to endT. The step is halved if the chord
			// strays more than 5 degrees from the segment direction, or if the segment twists a
			// full turn or more.
			float step = (endT - startT);
			if (Vector3.Angle(trackSegment.getDirection(), trackSegment.getPoint(startT + step) - trackSegment.getPoint(startT)) > 5f || Mathf.Abs(trackSegment.deltaRotation) >= 360f) {
				step /= 2f;
			}
			// A segment whose width changes along its length is sampled at least every 0.25 in t,
			// so the width change is followed.
			if (trackSegment.track.TrackedRide.canChangeSegmentWidth) {
				if(trackSegment.specialValueSegmentStartWidth != trackSegment.specialValueSegmentEndWidth) {
					step = Mathf.Min(0.25f, step);
				}
			}
			float angle = 0f;
			angle = Vector3.Angle(trackSegment.getTangentPoint(startT), trackSegment.getTangentPoint(startT + step));
			angle = Mathf.Max(angle, Vector3.Angle(trackSegment.getNormal(startT), trackSegment.getNormal(startT + step)));
			// The step keeps halving until the tangent and normal each turn by at most 20 degrees
			// over it, or until the step is no larger than 0.01.
			while (step > 0.01f && angle > 20f) {
				step /= 2f;
				angle = Vector3.Angle(trackSegment.getTangentPoint(startT), trackSegment.getTangentPoint(startT + step));
				angle = Mathf.Max(angle, Vector3.Angle(trackSegment.getNormal(startT), trackSegment.getNormal(startT + step)));
				its++;
				// `its` is shared with the outer loop, so the halving steps and the advances
				// together are capped at about 500 iterations.
				if (its > 500) {
					break;
				}
			}
			float oldStartT = startT;
			startT += step;
			// Stops when the step no longer changes startT in float precision, which would
			// otherwise loop forever.
			if (Mathf.Approximately(oldStartT, startT)) {
				break;
				
			}
			its++;
			if (its > 500) {
				Debug.LogError("Too many iterations! End: " + endT + " / Current: " + startT + " / step width " + step);
				break;
			}
		}
		// The loop stops before or at endT without sampling endT itself, so the end cross-section
		// is extruded separately here.
		Vector3 normalEnd = trackSegment.getNormal(endT);
		Vector3 trackPivotEnd = getTrackPivot(trackSegment.getPoint(endT), normalEnd);
		Vector3 tangentPointEnd = trackSegment.getTangentPoint(endT);
		buildVolumeMeshExtruder.extrude(trackPivotEnd -
			normalEnd * (buildVolumeMeshExtruder.height / 2f + getBuildVolumeOffsetY(trackSegment)), tangentPointEnd, -normalEnd);

		// Supports are placed only when the segment allows them and an instantiator is assigned,
		// using the ride's support configuration.
		if(trackSegment.canHaveSupports() && supportInstantiator != null) {
			supportInstantiator.instantiateSupports(this, trackSegment, putMeshOnGO, trackSegment.track.TrackedRide.supportConfiguration);
			supportInstantiator.afterSupportInstantiation(trackSegment);
		}

		// The indicator sits at the segment start, lifted along the normal. It is oriented with
		// the tangent as forward and the inverted normal as up.
		if(trackSegment.isChangeCarRotation && rotationIndicatorGO != null) {
			Vector3 normal = trackSegment.getNormal(0f);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(0f), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(0f);

			TrackSegmentRotationIndicator indicator = Instantiate(rotationIndicatorGO) as TrackSegmentRotationIndicator;
			indicator.transform.parent = putMeshOnGO.transform;
			indicator.transform.position = trackPivot + normal * getRotationIndicatorOffsetY();
			indicator.transform.rotation = Quaternion.LookRotation(tangentPoint, -normal);
			indicator.setTrackSegment(trackSegment);
		}
		if(trackSegment.isChangeTrainTargetVelocity && targetVelocityIndicatorGO != null) {
			Vector3 normal = trackSegment.getNormal(0f);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(0f), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(0f);

			GameObject indicator = Instantiate(targetVelocityIndicatorGO) as GameObject;
			indicator.transform.parent = putMeshOnGO.transform;
			indicator.transform.position = trackPivot + normal * getRotationIndicatorOffsetY();
			indicator.transform.rotation = Quaternion.LookRotation(tangentPoint, -normal);
		}

		// The turntable's box covers its base start-to-end span at track width, both in the base
		// pose and in the pose from rotateAndTranslatePoint(false, ...). Its owning object is also
		// made to collide with terrain.
		Turntable turntable = trackSegment as Turntable;
		if(turntable != null) {
			turntable.initBaseValues();
			Vector3 startPoint = turntable.baseStartpoint;
			Vector3 endPoint = turntable.baseEndpoint;

			var box = putMeshOnGO.AddComponent<BoundingBox>();
			box.setSerializedMonoBehaviour(trackSegment);
			box.layers = BoundingVolume.Layers.Buildvolume;
			box.isStatic = true; 
			box.bounds = calculateTranslatingStraight4Bounds(turntable, startPoint, endPoint, -1f);
			putMeshOnGO.GetComponent<BuildableObject>().collidesWith |=  BoundingVolume.Layers.Terrain; 
		}
		// A seesaw is split at its midpoint into two boxes of width 1, so each half's swept
		// position is enclosed more tightly than one box over the whole span.
		if(trackSegment is Seesaw) {
			TranslatingStraight4 straight4 = (TranslatingStraight4) trackSegment;
			straight4.initBaseValues();
			Vector3 startPoint1 = straight4.baseStartpoint;
			Vector3 endPoint1 = straight4.baseEndpoint;
			Vector3 middle = (startPoint1 + endPoint1)/2f;
			var box = putMeshOnGO.AddComponent<BoundingBox>();
			box.setSerializedMonoBehaviour(trackSegment);
			box.layers = BoundingVolume.Layers.Buildvolume;
			box.isStatic = true; 
			box.bounds = calculateTranslatingStraight4Bounds(straight4, startPoint1, middle, 1f);

			var box2 = putMeshOnGO.AddComponent<BoundingBox>();
			box2.setSerializedMonoBehaviour(trackSegment);
			box2.layers = BoundingVolume.Layers.Buildvolume;
			box2.isStatic = true;
			box2.bounds = calculateTranslatingStraight4Bounds(straight4, middle, endPoint1, 1f);

			putMeshOnGO.GetComponent<BuildableObject>().collidesWith |=  BoundingVolume.Layers.Terrain; 
		}
	}

	/// <summary>
	/// Splits the brake span into floor(length) pieces, at least one, each separated by
	/// frictionWheelSpacing with a wheel in the middle of the gap. Example with span 3.4: 3 pieces,
	/// localSpacing = 3.4/3 - 0.3 ≈ 0.833. Wheels go at 0.15, 1.28 and 2.42, and brakes run over
	/// 0.3–1.13, 1.43–2.27 and 2.57–3.4.
	/// </summary>
	private void addBrakeGraphics(TrackSegment4 trackSegment, GameObject putMeshOnGO, float startT, float endT) {
		ITranslatingTrackSegment t = trackSegment as ITranslatingTrackSegment;
		float startDistance = 0f;
		float startTDistance = trackSegment.getDistanceForT(startT);
		float distanceSpan = trackSegment.getDistanceForT(endT) - startTDistance;
		int brakeSegments = Mathf.Max(1, Mathf.FloorToInt(distanceSpan));
		float localSpacing = distanceSpan / brakeSegments - frictionWheelSpacing;
		while (startDistance < distanceSpan - localSpacing) {
			startDistance += frictionWheelSpacing/2f;
			float tt = trackSegment.getTForDistance(startDistance + startTDistance);
			Vector3 normal = trackSegment.getNormal(tt);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(tt), normal) + normal * getFrictionWheelOffsetY() * getInverted();
			Vector3 tangentPoint = trackSegment.getTangentPoint(tt);
			if(frictionWheelsGO != null) {
				// Translating segments place wheels only if they report that they need them. Other
				// segment types always get them when the prefab exists.
				if(t == null || t.requiresFrictionWheels()) {
					GameObject frictionWheels = Instantiate(frictionWheelsGO, trackPivot, Quaternion.LookRotation(tangentPoint, -normal  * getInverted())) as GameObject;
					frictionWheels.transform.parent = trackSegment.trackGameObject.transform;
				}
			}
			
			startDistance += frictionWheelSpacing/2f;
			tt = trackSegment.getTForDistance(startDistance + startTDistance);
			normal = trackSegment.getNormal(tt);
			trackPivot = getTrackPivot(trackSegment.getPoint(tt), normal) + normal * getFrictionWheelOffsetY() * getInverted();
			tangentPoint = trackSegment.getTangentPoint(tt);

			brakeExtruder.sampleAt(trackPivot, tangentPoint, normal);

			// Samples every 0.1 up to the piece end, clamping the final sample exactly to `old`.
			// Then the piece is closed with end() before the next gap.
			float old = startDistance + localSpacing;
			while (startDistance <= old) {
				startDistance += 0.1f;
				tt = trackSegment.getTForDistance(Mathf.Min(startDistance, old) + startTDistance);
				normal = trackSegment.getNormal(tt);
				trackPivot = getTrackPivot(trackSegment.getPoint(tt), normal) + normal * getFrictionWheelOffsetY() * getInverted();
				tangentPoint = trackSegment.getTangentPoint(tt);
				brakeExtruder.sampleAt(trackPivot, tangentPoint, normal);
			}
			startDistance = old;
			brakeExtruder.end();
		}
	}

	/// <summary>
	/// Returns bounds in straight4's local space that enclose the start and end cross-sections:
	/// center, bottom (one tunnel height down the start normal), left and right. Each is taken both
	/// as given and after rotateAndTranslatePoint(false, ...). A width of -1 means trackWidth.
	/// </summary>
	private Bounds calculateTranslatingStraight4Bounds(TranslatingStraight4 straight4, Vector3 startPoint, Vector3 endPoint, float width = -1) {
		if (width == -1) {
			width = trackWidth;
		}
		Vector3 startNormal = straight4.baseStartNormal;
		Vector3 startSide = Vector3.Cross(startNormal, straight4.baseStartDirection);

		Vector3 startPointBottom = startPoint - startNormal * getTunnelHeight();
		Vector3 endPointBottom = endPoint - startNormal * getTunnelHeight();

		Vector3 startPointLeft = startPoint + startSide * width/2f;
		Vector3 endPointLeft = endPoint + startSide * width/2f;
		Vector3 startPointRight = startPoint - startSide * width/2f;
		Vector3 endPointRight = endPoint - startSide * width/2f;
		
		// The box starts as a zero-size point at the start point, so it never includes the local
		// origin unless a corner does.
		var bounds = new Bounds(straight4.transform.InverseTransformPoint(startPoint), Vector3.zero);
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(startPoint));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(startPointBottom));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(startPointLeft));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(startPointRight));
		
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(endPoint));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(endPointBottom));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(endPointLeft));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(endPointRight));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, startPoint)));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, startPointBottom)));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, startPointLeft)));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, startPointRight)));
		
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, endPoint)));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, endPointBottom)));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, endPointLeft)));
		bounds.Encapsulate(straight4.transform.InverseTransformPoint(straight4.rotateAndTranslatePoint(false, endPointRight)));
		return bounds;
	}

	/// <summary>
	/// Runs after the main mesh exists, because addCrossbeams reads and may replace the
	/// MeshFilter's sharedMesh.
	/// </summary>
	public virtual void afterMeshGeneration(TrackSegment4 trackSegment, GameObject putMeshOnGO) {

		addCrossbeams(trackSegment, putMeshOnGO);
		
		// If the preview has generated track without support we need to generate tunnels again
		if(trackSegment.isPreview && !trackSegment.isBlueprint) {
			trackSegment.regenerateTunnels();
		}

		// Destroyed only now, after CombineMeshes has copied their data into the combined mesh.
		for (int i = 0; i < cleanedUpMeshes.Count; i++) {
			UnityEngine.Object.Destroy(cleanedUpMeshes[i]);
		}
		cleanedUpMeshes.Clear();
		addDecoScoreTrackers(trackSegment, 1f);
	}

	/// <summary>
	/// Previews get no trackers. The spacing is stretched so a whole number fits, with the first at
	/// half a spacing. Example: length 7.4 with spacing 1 gives 7 steps of about 1.057, so trackers
	/// sit at 0.53, 1.59 and onward up to about 6.87.
	/// </summary>
	protected virtual void addDecoScoreTrackers(TrackSegment4 trackSegment, float decoScoreTrackerSpacing) {
		if(trackSegment.isPreview) return;
		int stepCount = Mathf.RoundToInt(trackSegment.getLength() / decoScoreTrackerSpacing);
		decoScoreTrackerSpacing = trackSegment.getLength() / stepCount;
		float startDistance = decoScoreTrackerSpacing/2f;
		while (startDistance < trackSegment.getLength()) {
			float tt = trackSegment.getTForDistance(startDistance);
			startDistance += decoScoreTrackerSpacing;
			Vector3 normal = trackSegment.getNormal(tt);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(tt), normal);
			trackSegment.addDecoScoreTracker(trackPivot);
		}
	}

	/// <summary>
	/// Uses round((L - s)/s) intervals of L/stepCount, starting at s/2. Example: L = 6, s = 0.6
	/// gives 9 intervals of 0.667, so wheels sit at 0.3, 0.97 and onward up to 5.63, nine in total.
	/// </summary>
	protected virtual void addLiftFrictionWheels(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		//Make sure it starts and ends with a wheel.
		int stepCount = Mathf.RoundToInt((trackSegment.getLength() - liftFrictionWheelSpacing)/(liftFrictionWheelSpacing));
		float localSpacing = trackSegment.getLength()/stepCount;

		float fricSpacing = liftFrictionWheelSpacing/2f;
		int its = 0;
		while (fricSpacing < trackSegment.getLength()) {
			float tt = trackSegment.getTForDistance(fricSpacing);
			Vector3 normal = trackSegment.getNormal(tt);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(tt), normal) + normal * getFrictionWheelOffsetY() * getInverted();
			Vector3 tangentPoint = trackSegment.getTangentPoint(tt);
			GameObject liftWheel = Instantiate(frictionWheelsGO, trackPivot, Quaternion.LookRotation(tangentPoint, -normal * getInverted())) as GameObject;
			liftWheel.transform.parent = putMeshOnGO.transform;

			liftWheel.transform.localScale = getFrictionWheelScaling(trackSegment, tt);

			fricSpacing += localSpacing;
			its++;
			if (its > 500) {
				Debug.LogError("Too many iterations!");
				break;
			}
		}
	}

	/// <summary>
	/// Combines all crossbeam instances into one mesh in putMeshOnGO's local space, together with
	/// each vertex's uv2 t value.
	/// </summary>
	protected virtual void addCrossbeams(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		if(crossBeamGO == null) return;

		var crossbeamData = instantiateCrossbeams(trackSegment);

		if (crossbeamData.crossbeamInstances == null || crossbeamData.crossbeamInstances.Count <= 0) return;

		var meshFilter = putMeshOnGO.GetComponent<MeshFilter>();
		// With a single submesh, the beams are merged into the main mesh. Otherwise they go to a
		// separate "Crossbeams" child that uses the crossbeam prefab's materials.
		bool combineWithMesh = meshFilter.sharedMesh.subMeshCount == 1;

		var uv2FromMainMesh = new List<Vector2>();

		var meshInstances = default(CombineInstance[]);

		int i = 0;
		long currentVertexCount = 0;
		if (combineWithMesh) {
			meshInstances = new CombineInstance[crossbeamData.crossbeamInstances.Count + 1];
			meshInstances[0].mesh = meshFilter.sharedMesh;
			meshInstances[0].transform = Matrix4x4.identity;
			currentVertexCount += meshFilter.sharedMesh.vertexCount;
			// The main mesh's uv2 comes first and is zero-padded to its vertex count. This matters
			// because CombineMeshes appends vertices in CombineInstance order, so the uv2 list
			// must follow the same order.
			meshFilter.sharedMesh.GetUVs(1, uv2FromMainMesh);
			for (int j = uv2FromMainMesh.Count; j < meshFilter.sharedMesh.vertexCount; j++) {
				uv2FromMainMesh.Add(Vector2.zero);
			}
			i++;
		} else {
			meshInstances = new CombineInstance[crossbeamData.crossbeamInstances.Count];
		}
		for (int j = 0; j < crossbeamData.crossbeamInstances.Count; j++) {
			var inst = crossbeamData.crossbeamInstances[j];
			meshInstances[i].mesh = inst.mesh;
			meshInstances[i].transform = putMeshOnGO.transform.worldToLocalMatrix * inst.transform;
			currentVertexCount += inst.mesh.vertexCount;
			i++;
		}
		// Crossbeam uv2 entries were added in the same order as the instances, one per vertex, so
		// they line up after the main mesh's entries.
		uv2FromMainMesh.AddRange(crossbeamData.uv2);

		var combinedMesh = new Mesh();
		// A 16-bit index buffer cannot address more than 65535 vertices, so larger combined meshes
		// switch to 32-bit indices.
		if (currentVertexCount > ushort.MaxValue) {
			combinedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		}
		combinedMesh.name = "MeshGeneratorMesh";
		combinedMesh.CombineMeshes(meshInstances);
		combinedMesh.SetUVs(1, uv2FromMainMesh);
		trackSegment.addGeneratedMesh(combinedMesh);
		
		// The old main mesh is queued in cleanedUpMeshes and destroyed at the end of
		// afterMeshGeneration.
		if (combineWithMesh) {
			meshFilter.sharedMesh = combinedMesh;
			// first mesh is the old shared mesh, can be deleted
			cleanedUpMeshes.Add(meshInstances[0].mesh);
		} else {
			var crossbeamGO = new GameObject("Crossbeams") { transform = { parent = putMeshOnGO.transform, localPosition = Vector3.zero, localRotation = Quaternion.identity } };
			crossbeamGO.AddComponent<MeshRenderer>().sharedMaterials = this.crossBeamGO.GetComponent<MeshRenderer>().sharedMaterials;
			crossbeamGO.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
		}
		meshInstances = null;
	}

	/// <summary>
	/// CrossbeamData is a struct passed by value, but its two lists are references. Instances and
	/// uv2 entries added by the helpers therefore end up in the returned data.
	/// </summary>
	protected virtual CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment) {
		var data = new CrossbeamData();
		data.crossbeamInstances = new List<CrossbeamInstance>();
		data.uv2 = new List<Vector2>();
		
		if(bendCrossBeamsToTrackShape) {
            instantiateBentCrossbeams(trackSegment, data, getCrossbeamVariation, crossBeamSpacing);
		} else {
			instantiatePositionedCrossbeams(trackSegment, data, getCrossbeamVariation, crossBeamSpacing);
		}
        return data;
	}

	/// <summary>
	/// Picks the prefab for a given beam index. The positioned path skips a beam when this returns
	/// null.
	/// </summary>
	protected delegate GameObject CrossbeamVariation(TrackSegment4 trackSegment, int beamNumber);

	protected struct CrossbeamData {
		public List<CrossbeamInstance> crossbeamInstances;
		public List<Vector2> uv2;

		public void addInstance(Mesh mesh, Matrix4x4 transform) {
			var instance = default(CrossbeamInstance);
			instance.mesh = mesh;
			instance.transform = transform;
			crossbeamInstances.Add(instance);
		}
	}

	protected struct CrossbeamInstance {
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	/// <summary>
	/// For a multi-part segment, beams are spaced within each track mesh part separately. Otherwise
	/// they cover the whole 0–1 range.
	/// </summary>
	protected virtual void instantiatePositionedCrossbeams(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossbeamVariation, float crossBeamSpacing) {
		if(trackSegment is IMultiPartTrackSegment) {
			foreach(var p in ((IMultiPartTrackSegment)trackSegment).getTrackMeshParts()) {
				instantiatePositionedCrossbeamsPart(trackSegment, crossbeamData, getCrossbeamVariation, crossBeamSpacing, p.startT, p.endT);
			}
		} else {
			instantiatePositionedCrossbeamsPart(trackSegment, crossbeamData, getCrossbeamVariation, crossBeamSpacing, 0f, 1f);
		}
	}

	/// <summary>
	/// Beams sit at the end of each interval, not at its start. Example: span 2.2 with spacing 0.5
	/// gives round(4.4) = 4 beams 0.55 apart, at 0.55, 1.1, 1.65 and 2.2 from the part start.
	/// </summary>
	protected virtual void instantiatePositionedCrossbeamsPart(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossbeamVariation, float crossBeamSpacing, float startT, float endT) {
		float startDistance = trackSegment.getDistanceForT(startT);
		float distanceSpan = trackSegment.getDistanceForT(endT) - startDistance;
		int crossbeamSegments = Mathf.Max(1, Mathf.RoundToInt(distanceSpan / crossBeamSpacing));
		float localSpacing = distanceSpan / crossbeamSegments;

		var localDistance = localSpacing;
		for (int i = 0; i < crossbeamSegments; i++) {
			float t = trackSegment.getTForDistance(localDistance + startDistance);
			localDistance += localSpacing;
			Vector3 normal = trackSegment.getNormal(t);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
			Vector3 tangent = trackSegment.getTangentPoint(t);
			Vector3 offsetTrackPivot = trackPivot + normal * getCrossBeamOffsetY();
			var crossbeam = getCrossbeamVariation(trackSegment, i);
			// A skipped beam adds neither an instance nor uv2 entries, so the two lists stay
			// aligned.
			if (crossbeam == null) continue;
			var mesh = crossbeam.GetComponent<MeshFilter>().sharedMesh;
			
			crossbeamData.addInstance(mesh, Matrix4x4.TRS(offsetTrackPivot, Quaternion.LookRotation(tangent, -normal), getCrossbeamScaling(trackSegment, t)));

			var uv = new Vector2(t, 0f);
			for (int j = 0; j < mesh.vertexCount; j++) {
				crossbeamData.uv2.Add(uv);
			}
		}
	}

	/// <summary>
	/// Same part handling as instantiatePositionedCrossbeams, but the beams are deformed copies
	/// instead of shared meshes.
	/// </summary>
	protected void instantiateBentCrossbeams(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossBeamVariation, float crossBeamSpacing) {
		if(trackSegment is IMultiPartTrackSegment) {
			foreach(var p in ((IMultiPartTrackSegment)trackSegment).getTrackMeshParts()) {
				instantiateBentCrossbeamsPart(trackSegment, crossbeamData, getCrossbeamVariation, crossBeamSpacing, p.startT, p.endT);
			}
		} else {
			instantiateBentCrossbeamsPart(trackSegment, crossbeamData, getCrossbeamVariation, crossBeamSpacing, 0f, 1f);
		}
	}

	/// <summary>
	/// Each beam is placed at its own pivot. Its rear vertices are then rotated and moved in the
	/// beam's local space so its back end meets the previous beam's pivot. The first beam reaches
	/// back to the pivot at the part's startT.
	/// </summary>
	protected void instantiateBentCrossbeamsPart(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossBeamVariation, float crossBeamSpacing, float startT, float endT) {
		float startDistance = trackSegment.getDistanceForT(startT);
		float distanceSpan = trackSegment.getDistanceForT(endT) - startDistance;
		int crossbeamSegments = Mathf.Max(1, Mathf.RoundToInt(distanceSpan / crossBeamSpacing));
		float localSpacing = distanceSpan / crossbeamSegments;

		var localDistance = localSpacing;
		Vector3 previousPoint = trackSegment.getPoint(startT);
		Vector3 previousPointNormal = trackSegment.getNormal(startT);
		Vector3 previousTangent = trackSegment.getTangentPoint(startT);
		Vector3 offsetTrackPivot = getTrackPivot(previousPoint, previousPointNormal) + previousPointNormal * getCrossBeamOffsetY();

		// Reused for every beam: GetVertices clears the list and refills it with the current
		// copy's vertices.
		var indicesOfShiftedVertices = new List<Vector3>();

		for (int i = 0; i < crossbeamSegments; i++) {
			//calculate point and normal!! adjust by pivot
			float t = trackSegment.getTForDistance(localDistance + startDistance);
			localDistance += localSpacing;
			Vector3 normal = trackSegment.getNormal(t);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
			Vector3 tangent = trackSegment.getTangentPoint(t);
			Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
			Vector3 offsetTrackPivotCurrent = trackPivot + normal * getCrossBeamOffsetY();

			//Get mesh for t
			var mesh = getCrossBeamVariation(trackSegment, i).GetComponent<MeshFilter>().sharedMesh;

			// Get transform for point and normal (crossbeamTRS)
			Matrix4x4 crossbeamTRS = Matrix4x4.TRS(offsetTrackPivotCurrent, Quaternion.LookRotation(tangent, -normal), getCrossbeamScaling(trackSegment, t));
			//Get transform for previous point (-> inverse of crossbeamTRS)
			Matrix4x4 crossbeamTRSInverse = crossbeamTRS.inverse;

			//Calculate transform from difference in normal (to fix rotation)
			Vector3 currentNormalInOldRotation = Vector3.Cross(previousPointNormal, previousTangent).normalized;
			// In the beam's local frame, this rotates the current binormal onto the previous
			// sample's binormal, so the rear end takes the earlier banking.
			Matrix4x4 rotationTransform = Matrix4x4.TRS(Vector3.zero, Quaternion.FromToRotation(crossbeamTRSInverse.MultiplyVector(binormal), crossbeamTRSInverse.MultiplyVector(currentNormalInOldRotation)), Vector3.one);
			
			// Get translation + rotation global transform from (point + normal -> previous point + normal -> InverseTRS -> RotationFix -> TRS)
			Vector3 endPointPreviousLocal = -Vector3.forward * crossBeamSpacing;
			// The local point one crossBeamSpacing behind the beam is where its rear end would sit
			// without bending. differenceTransform then moves that point onto the previous pivot.
			Vector3 endPointPreviousLocalFixedRotation = rotationTransform.MultiplyPoint3x4(endPointPreviousLocal);
			Vector3 endPointPrevious = crossbeamTRS.MultiplyPoint3x4(endPointPreviousLocalFixedRotation);
			Matrix4x4 differenceTransform = Matrix4x4.TRS(crossbeamTRSInverse.MultiplyVector(offsetTrackPivot - endPointPrevious), Quaternion.identity, Vector3.one);

			//Apply translation to end of mesh and set uv2
			Mesh crossBeamInstanciated = Instantiate(mesh) as Mesh;
			// Each copy is queued in cleanedUpMeshes and destroyed after the combined mesh is
			// built.
			cleanedUpMeshes.Add(crossBeamInstanciated);
			crossBeamInstanciated.GetVertices(indicesOfShiftedVertices);
			Vector2 uv = new Vector2(t, 0f);
			for (int j = 0; j < indicesOfShiftedVertices.Count; j++) {
				Vector3 current = indicesOfShiftedVertices[j];
				// A vertex counts as rear when it lies closer to that rear point than to the beam
				// origin, meaning more than half a spacing behind the origin. Only those vertices
				// are bent.
				if((current - endPointPreviousLocal).sqrMagnitude < current.sqrMagnitude) {
					current = (differenceTransform * rotationTransform).MultiplyPoint3x4(current);
					indicesOfShiftedVertices[j] = current;
				}
				crossbeamData.uv2.Add(uv);
			}
			crossBeamInstanciated.SetVertices(indicesOfShiftedVertices);

			crossbeamData.addInstance(crossBeamInstanciated, crossbeamTRS);

			//set track pivot and normal to current for next iteration
			offsetTrackPivot = offsetTrackPivotCurrent;
			previousPointNormal = normal;
			previousTangent = tangent;
		}
	}

	protected virtual GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		return crossBeamGO;
	}

	/// <summary>
	/// Raises the sample point by railHalfHeight along the normal and by trackOffsetY along world
	/// up. Most placement code in this class builds on this point.
	/// </summary>
	public Vector3 getTrackPivot(Vector3 samplePoint, Vector3 normal) {
		return samplePoint + normal * railHalfHeight() + Vector3.up * trackOffsetY();
	}

	public Vector3 getTrackPivotLocal(TrackSegment4 trackSegment, float t, Vector3 normal) {
		return trackSegment.transform.InverseTransformPoint(getTrackPivot(trackSegment.getPoint(t), normal));
	}
    
    /// <summary>
    /// Tunnel bottom is the pivot moved by getTunnelOffsetY along the normal, flipped by
    /// getInverted.
    /// </summary>
    public Vector3 getTunnelBottom(Vector3 samplePoint, Vector3 normal) {
        Vector3 trackPivot = getTrackPivot(samplePoint, normal);
        return trackPivot + normal * getInverted() * getTunnelOffsetY();
    }

	public Vector3 getTunnelSampleBottom(TrackSegment4 trackSegment, Vector3 samplePoint, Vector3 normal) {
        Vector3 trackPivot = getTrackPivot(samplePoint, normal);
        return trackPivot + normal * getInverted() * getTunnelSampleOffsetY(trackSegment);
    }

	/// <summary>
	/// By default a tunnel is needed only where the sample lies below the obstacle height.
	/// </summary>
	public virtual bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY) {
		return samplePoint.y < obstacleY;
	}

	/// <summary>
	/// dir chooses the side: +1 moves along normal × tangent, -1 moves the other way. Each edge is
	/// half the rail width from the pivot.
	/// </summary>
	public virtual Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir) {
		Vector3 samplePoint = trackSegment.getPoint(t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 pivot = getTrackPivot(samplePoint, normal);
		Vector3 tan = trackSegment.getTangentPoint(t);
		Vector3 side = Vector3.Cross(normal, tan).normalized;
		Vector3 edge = pivot + side * (dir * getRailWidth(trackSegment, t) / 2f);
		return edge;
	}

	protected abstract float railHalfHeight();

	public virtual float railHalfWidth() {
		return railHalfHeight();
	}

	public virtual float trackElevatorCarOffsetY() {
		return trackOffsetY();
	}

	public virtual float trackTurntableOffsetY() {
		return 0f;
	}

	public virtual float trackSeesawOffsetY() {
		return 0f;
	}

	public virtual float getCenterPointOffsetY() {
		return 0f;
	}

	public virtual float getCrossBeamOffsetY() {
		return getCenterPointOffsetY();
	}

	/// <summary>
	/// By default wheels sit half a rail height back down the normal, which places them level with
	/// the sampled centerline.
	/// </summary>
	public virtual float getFrictionWheelOffsetY() {
		return -railHalfHeight();
	}

	public virtual float getSupportOffsetY() {
		return 0f;
	}

	public virtual float getElevatorSupportOffsetY() {
		return 0f;
	}

	public virtual float getTurntableSupportOffsetY() {
		return 0f;
	}

	public virtual float getSeesawSupportOffsetY() {
		return 0f;
	}

	public virtual float getRotationIndicatorOffsetY() {
		return getCenterPointOffsetY();
	}

	protected virtual float getBuildVolumeOffsetY(TrackSegment4 trackSegment) {
		return 0f;
	}

	public virtual float getTunnelOffsetY() {
		return 0f;
	}

	public virtual float getTunnelSampleOffsetY(TrackSegment4 trackSegment) {
		return getTunnelOffsetY();
	}

	public virtual float getTunnelSampleWidth(TrackSegment4 trackSegment, float t) {
		return getTunnelWidth(trackSegment, t);
	}

	public virtual float getTunnelWidth(TrackSegment4 trackSegment, float t) {
		return 0.5f;
	}

	public virtual float getTunnelHeight() {
		return 1f;
	}

	/// <summary>
	/// Factor of 1 or -1 applied to normal-based offsets for wheels, brakes and tunnels. The
	/// default of 1 keeps them on the normal's side.
	/// </summary>
	public virtual int getInverted() {
		return 1;
	}

	public virtual float getRailWidth(TrackSegment4 trackSegment, float t = 0f) {
		return trackWidth;
	}

	public virtual Vector3 getCrossbeamScaling(TrackSegment4 trackSegment, float t) {
		return Vector3.one;
	}

	public virtual Vector3 getFrictionWheelScaling(TrackSegment4 trackSegment, float t) {
		return Vector3.one;
	}

	public abstract Mesh getCollisionMesh(GameObject putMeshOnGO);

	/// <summary>
	/// Friction wheels replace the lift extrusion only when no lift extruder was created in
	/// prepare.
	/// </summary>
	protected virtual bool useFrictionWheels() {
		return liftExtruders.Count == 0;
	}

	/// <summary>
	/// Order matches the lift mesh's submeshes: lift material first, then the track material.
	/// </summary>
	protected virtual Material[] getLiftMaterials() {
		return new[]{
			liftMaterial, 
			material
		};
	}

	/// <summary>
	/// The segment length is passed to the chain extruder along with its cross-section.
	/// </summary>
	protected virtual Extruder instantiateLiftExtruder(TrackSegment4 trackSegment) {
		return new ChainLiftExtruder(chainLiftWidth, chainLiftHeight, trackSegment.getLength());
	}

	protected virtual LSMExtruder instantiateLSMExtruder(TrackSegment4 trackSegment) {
		return new LSMExtruder(lsmFinGO);
	}
	/// <summary>
	/// Brake graphics depend on whether the ride type allows brakes at all, not on the individual
	/// segment.
	/// </summary>
	protected virtual bool useBrakeGraphics(TrackSegment4 trackSegment) {
		return trackSegment.track.TrackedRide.canHaveBrakes;
	}
	public abstract Extruder getBuildVolumeMeshExtruder();

	protected virtual void beforeBuildVolumeExtrusion(TrackSegment4 trackSegment, float t) {
        
    }

	public abstract Mesh getMesh(GameObject putMeshOnGO);

	/// <summary>
	/// Set to true in OnEnable. Subclasses may change it in Initialize.
	/// </summary>
	public bool createUnderwaterTunnels {get; protected set;}
}
