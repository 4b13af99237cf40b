/*
 * Runs a track piece that catches a train, holds it, swings the whole piece to a new pose, lets
 * the train go and swings back, plus a vertical curve piece and a tunnel mesh cleanup.
 * TranslatingStraight4 drives a four-state cycle from logicUpdate, which is called every fixed
 * update, or from eventUpdate on unscaled time when the ride ticks there. Progress is eased with a
 * Hermite curve over getAnimationDuration. Every geometry query is rotated about a pivot by
 * subclass offsets at the current progress. Mesh, crossed tiles and the untranslated gravitation
 * table are computed with progress forced to 0 and then restored. Turntable supplies a yaw offset
 * and can turn the train around.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TranslatingStraight4 : Straight4, IFixedUpdateEvent, IEventedObject, IUpdateEvent, ITranslatingTrackSegment, IResettableTrackSegment
{
	/// <summary>
	/// The cycle runs WAITING_FOR_TRAIN_ENTER, TRANSLATING, WAITING_FOR_TRAIN_LEAVE, RETURNING,
	/// then back to the start; only logicUpdate and resetToInitialState change it.
	/// </summary>
	private enum State
	{
		WAITING_FOR_TRAIN_ENTER,
		TRANSLATING,
		WAITING_FOR_TRAIN_LEAVE,
		RETURNING
	}

	/// <summary>
	/// Saved with the park but not in blueprints, so a loaded ride resumes mid-cycle; Initialize
	/// then replays the matching entry hook with initial set.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State state;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	protected float translationProgress { get; private set; }

	/// <summary>
	/// Progress at the moment the current move began; the Hermite ease runs from here to
	/// translatingTo.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float lastTranslationProgressStart;

	/// <summary>
	/// Normalized time of the current move, from 0 to 1, advanced by delta time divided by the
	/// animation duration.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float lastTranslationProgressT;

	/// <summary>
	/// Set when car 0 of a train enters; cleared once the train's back position is on another
	/// segment, and on reset.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Train caughtTrain;

	/// <summary>
	/// Geometry queries read this value rather than translationProgress; it is set after each logic
	/// step and reset whenever progress is forced for a calculation.
	/// </summary>
	protected Motor.InterpolatedFloat interpolatedTranslationProgress = new Motor.InterpolatedFloat();

	/// <summary>
	/// A half turn about the end normal, set on arrival when reversing; points and directions use
	/// it only in WAITING_FOR_TRAIN_LEAVE and RETURNING.
	/// </summary>
	private Quaternion curveRotation = Quaternion.identity;

	[SerializeField]
	private CaldavoEvent runloopSound;
	/// <summary>
	/// True while a move runs; translatingTo is 1 when moving out and 0 when returning.
	/// </summary>
	private bool translating;
	private float translatingFrom;
	private float translatingTo;
	/// <summary>
	/// Untransformed geometry captured once by initBaseValues; getStartpoint and getStartNormal
	/// return these directly, and the end values are rotated by the full offset.
	/// </summary>
	public Vector3 baseStartpoint { get; protected set; }
	public Vector3 baseStartDirection { get; protected set; }
	public Vector3 baseEndpoint { get; protected set; }
	public Vector3 baseEndDirection { get; protected set; }
	public Vector3 baseStartNormal { get; protected set; }
	public Vector3 baseEndNormal { get; protected set; }
	private bool baseInited;

	protected abstract Quaternion getTrackRotationOffset(bool reversed, float percentage = 1);
	protected abstract Vector3 getTrackPositionOffset(Vector3 position, float percentage = 1);
	public virtual bool acceleratesOnTrainLeave => true;
	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
	public virtual bool requiresFrictionWheels()
	{
		return true;
	}

	/// <summary>
	/// Returns the largest front or back offset of the front and back vehicles; when no dedicated
	/// front or back vehicle exists, the generic vehicle is used instead.
	/// </summary>
	public virtual float calculateAdditionalBrakingDistance()
	{
		CoasterCarInstantiator vehicleInstantiator = track.TrackedRide.getVehicleInstantiator();
		Vehicle frontVehicle = vehicleInstantiator.frontVehicleGO;
		if (frontVehicle == null)
		{
			frontVehicle = vehicleInstantiator.vehicleGO;
		}
		Vehicle backVehicle = vehicleInstantiator.backVehicleGO;
		if (backVehicle == null)
		{
			backVehicle = vehicleInstantiator.vehicleGO;
		}
		return Mathf.Max(frontVehicle.offsetFront, frontVehicle.offsetBack, backVehicle.offsetFront, backVehicle.offsetBack);
	}

	public float calculateAdditionalEmptyDistance()
	{
		return 0f;
	}

	protected override void clearLength()
	{
		base.clearLength();
		// Nulling the cached translated table makes the next calculateGravitationValues rebuild it
		// for the new length.
		translatedGravitationValues = null;
	}

	/// <summary>
	/// Guarded by baseInited, so only the first call captures values; the start direction is the
	/// tangent at t = 0.
	/// </summary>
	public void initBaseValues()
	{
		if (!baseInited)
		{
			baseStartpoint = base.getStartpoint();
			baseEndpoint = base.getEndpoint();
			baseEndDirection = base.getDirection();
			baseStartNormal = base.getStartNormal();
			baseStartDirection = getTangentPoint(0f);
			baseEndNormal = base.getEndNormal();
			baseInited = true;
		}
	}

	protected override bool canUseMeshChunk()
	{
		return false;
	}

	public override void Initialize()
	{
		base.Initialize();
		initBaseValues();
		repositionTranslatedSegment();
		interpolatedTranslationProgress.set(translationProgress);
		// Each hook runs with initial true, so sounds and curveRotation are restored without
		// reversing the train again; an interrupted move resumes toward its target.
		switch (state)
		{
		case State.WAITING_FOR_TRAIN_ENTER:
			onWaitingForTrainEnter(initial: true);
			break;
		case State.TRANSLATING:
			onTranslating(initial: true);
			translating = true;
			translatingTo = 1f;
			break;
		case State.WAITING_FOR_TRAIN_LEAVE:
			onWaitingForTrainLeave(initial: true);
			break;
		case State.RETURNING:
			onReturning(initial: true);
			translating = true;
			translatingTo = 0f;
			break;
		}
	}

	/// <summary>
	/// Stops any move, puts the piece back in its base pose, drops the caught train and stops the
	/// loop sound.
	/// </summary>
	public void resetToInitialState()
	{
		translating = false;
		translationProgress = 0f;
		interpolatedTranslationProgress.reset(0f);
		repositionTranslatedSegment();
		state = State.WAITING_FOR_TRAIN_ENTER;
		caughtTrain = null;
		if (runloopSound.isPlaying())
		{
			runloopSound.stop();
		}
	}

	/// <summary>
	/// Refuses to attach when the previous segment's direction has a vertical component above 0.05
	/// or is banked more than 1 degree; a splashdown makes it unavailable without giving a reason.
	/// </summary>
	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDirection().y) > 0.05f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		if (Mathf.Abs(Mathf.DeltaAngle(previousSegment.totalRotation, 0f)) > 1f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		if (previousSegment.isSplashdown)
		{
			trackOptionAvailability.isAvailable = false;
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}

	/// <summary>
	/// The mesh is built at progress 0 so it has the base pose. It is then moved onto a child
	/// "track" object, which repositionTranslatedSegment rotates, and the segment's own renderer is
	/// destroyed so only the child draws.
	/// </summary>
	public override void generateMesh(MeshGenerator meshGenerator)
	{
		trackGameObject = new GameObject("track");
		trackGameObject.transform.parent = base.transform;
		trackGameObject.transform.localPosition = Vector3.zero;
		trackGameObject.transform.localRotation = Quaternion.identity;
		float savedProgress = translationProgress;
		translationProgress = 0f;
		interpolatedTranslationProgress.reset(0f);
		base.generateMesh(meshGenerator);
		translationProgress = savedProgress;
		interpolatedTranslationProgress.reset(savedProgress);
		MeshFilter ownMeshFilter = GetComponent<MeshFilter>();
		MeshRenderer ownMeshRenderer = GetComponent<MeshRenderer>();
		trackGameObject.AddComponent<MeshRenderer>().sharedMaterials = ownMeshRenderer.sharedMaterials;
		trackGameObject.AddComponent<MeshFilter>().mesh = ownMeshFilter.mesh;
		UnityEngine.Object.Destroy(ownMeshRenderer);
	}

	/// <summary>
	/// Tiles are counted in the untranslated pose and progress is restored afterwards.
	/// </summary>
	public override CrossedTiles getCrossedTiles()
	{
		float savedProgress = translationProgress;
		translationProgress = 0f;
		interpolatedTranslationProgress.reset(0f);
		CrossedTiles crossedTiles = base.getCrossedTiles();
		translationProgress = savedProgress;
		interpolatedTranslationProgress.reset(savedProgress);
		return crossedTiles;
	}

	/// <summary>
	/// When the ride ticks here, unscaled time builds up and one logic tick runs per fixed step.
	/// For example, with fixedDeltaTime 0.02 and 0.05 built up, two ticks run and 0.01 is left
	/// over. The visual pose is updated every frame either way.
	/// </summary>
	public void eventUpdate()
	{
		if (track.TrackedRide.shouldTickInEventUpdate)
		{
			accumulatedPauseTickTime += Time.unscaledDeltaTime;
			while (accumulatedPauseTickTime > Time.fixedDeltaTime)
			{
				logicUpdate();
				accumulatedPauseTickTime -= Time.fixedDeltaTime;
			}
		}
		else
		{
			accumulatedPauseTickTime = 0f;
		}
		repositionTranslatedSegment();
	}

	public void eventFixedUpdate()
	{
		logicUpdate();
	}

	/// <summary>
	/// The checks run in order, so several transitions can happen in one tick, such as a train
	/// leaving and the return starting. A move starts only when the caught train has stopped with
	/// its back on this segment. Arrival is detected by exact equality, which works because the
	/// final step snaps progress to its target.
	/// </summary>
	private void logicUpdate()
	{
		if (state == State.WAITING_FOR_TRAIN_ENTER && caughtTrain != null && caughtTrain.velocity == 0f && index == (int)caughtTrain.currentBackTrackPosition)
		{
			state = State.TRANSLATING;
			onTranslating();
			translating = true;
			lastTranslationProgressStart = translationProgress;
			lastTranslationProgressT = 0f;
			translatingTo = 1f;
		}
		if (state == State.TRANSLATING && translationProgress == 1f)
		{
			state = State.WAITING_FOR_TRAIN_LEAVE;
			translating = false;
			onWaitingForTrainLeave();
		}
		if (state == State.WAITING_FOR_TRAIN_LEAVE && caughtTrain != null && track.trackSegments[(int)caughtTrain.currentBackTrackPosition] != this)
		{
			caughtTrain = null;
		}
		if (state == State.WAITING_FOR_TRAIN_LEAVE && caughtTrain == null)
		{
			state = State.RETURNING;
			onReturning();
			translating = true;
			lastTranslationProgressStart = translationProgress;
			lastTranslationProgressT = 0f;
			translatingTo = 0f;
		}
		if (state == State.RETURNING && translationProgress == 0f)
		{
			state = State.WAITING_FOR_TRAIN_ENTER;
			translating = false;
			onWaitingForTrainEnter();
		}
		if (translating)
		{
			if (lastTranslationProgressT < 1f)
			{
				// Progress is computed from T before T advances, so the first tick keeps the start
				// value. With a duration of 3 and a step of 0.02, a move takes 150 ticks.
				translationProgress = Mathf.Clamp01(Mathfx.Hermite(lastTranslationProgressStart, translatingTo, lastTranslationProgressT));
				lastTranslationProgressT = Mathf.Clamp01(lastTranslationProgressT + getDeltaTime() / getAnimationDuration());
			}
			// Snapping to the exact target lets the equality checks in the next tick fire.
			if (lastTranslationProgressT >= 1f)
			{
				translationProgress = translatingTo;
				translating = false;
			}
			interpolatedTranslationProgress.set(translationProgress);
		}
	}

	protected virtual void onWaitingForTrainEnter(bool initial = false)
	{
		runloopSound.stop();
	}

	protected virtual void onTranslating(bool initial = false)
	{
		runloopSound.playFlat(base.transform);
	}

	/// <summary>
	/// When reversing, the piece is treated as turned half around. If the train lies wholly on one
	/// segment and this is not a restore, it is reversed and its distance d from the start becomes
	/// length minus d; for example, with length 10 a back at distance 3 is moved to 7.
	/// </summary>
	protected virtual void onWaitingForTrainLeave(bool initial = false)
	{
		runloopSound.stop();
		if (isReversing())
		{
			curveRotation = Unity.Mathematics.quaternion.AxisAngle(getEndNormal(), (float)Math.PI);
			if (!initial && caughtTrain != null && (int)caughtTrain.currentTrackPosition == (int)caughtTrain.currentBackTrackPosition)
			{
				int segmentIndex = (int)caughtTrain.currentTrackPosition;
				float distanceForT = getDistanceForT(caughtTrain.currentBackTrackPosition - (float)segmentIndex);
				caughtTrain.reverse();
				caughtTrain.setToPosition((float)segmentIndex + getTForDistance(getLength() - distanceForT));
			}
		}
	}

	protected virtual void onReturning(bool initial = false)
	{
		runloopSound.playFlat(base.transform);
	}

	/// <summary>
	/// The point is first rotated about the pivot by the current offset; after arrival on a
	/// reversing piece, it gets an extra half turn about the same pivot.
	/// </summary>
	public override Vector3 transformPoint(Vector3 point)
	{
		Vector3 transformedPoint = base.transformPoint(point);
		if (baseInited)
		{
			transformedPoint = rotateAndTranslatePoint(isReversing(), transformedPoint, interpolatedTranslationProgress.getValue());
		}
		if ((state == State.WAITING_FOR_TRAIN_LEAVE || state == State.RETURNING) && isReversing())
		{
			Vector3 pivotPoint = getPivotPoint();
			return curveRotation * (transformedPoint - pivotPoint) + pivotPoint;
		}
		return transformedPoint;
	}

	/// <summary>
	/// Directions get the same rotations as points but without a pivot, since only orientation
	/// matters.
	/// </summary>
	public override Vector3 transformDirection(Vector3 direction)
	{
		Vector3 transformedDirection = direction;
		if (baseInited)
		{
			transformedDirection = getTrackRotationOffset(isReversing(), interpolatedTranslationProgress.getValue()) * transformedDirection;
		}
		if ((state == State.WAITING_FOR_TRAIN_LEAVE || state == State.RETURNING) && isReversing())
		{
			return base.transformDirection(curveRotation * transformedDirection);
		}
		return base.transformDirection(transformedDirection);
	}

	public override Vector3 getStartpoint()
	{
		return baseStartpoint;
	}

	/// <summary>
	/// The endpoint, direction and end normal always use the full offset (percentage 1), so
	/// connections see the final pose; getUpDirection follows the current progress instead.
	/// </summary>
	public override Vector3 getEndpoint()
	{
		return rotateAndTranslatePoint(reversed: false, baseEndpoint);
	}

	public virtual Vector3 getPivotPoint()
	{
		return getMiddlepoint();
	}

	protected Vector3 getMiddlepoint()
	{
		return (baseStartpoint + baseEndpoint) / 2f;
	}

	public override Vector3 getDirection()
	{
		return logicTransform.TransformDirection(getTrackRotationOffset(reversed: false) * logicTransform.InverseTransformDirection(baseEndDirection));
	}

	public override Vector3 getUpDirection()
	{
		return logicTransform.TransformDirection(getTrackRotationOffset(reversed: false, interpolatedTranslationProgress.getValue()) * base.getUpDirection());
	}

	public override Vector3 getStartNormal()
	{
		return baseStartNormal;
	}

	public override Vector3 getEndNormal()
	{
		return logicTransform.TransformDirection(getTrackRotationOffset(reversed: false) * logicTransform.InverseTransformDirection(baseEndNormal));
	}

	public virtual float getBrakeDistance(Train train)
	{
		return 0.01f;
	}

	/// <summary>
	/// The train is braked to a stop getBrakeDistance before the end of the segment.
	/// </summary>
	public override float getBrakedPositionT(Train train)
	{
		return getTForDistance(getLength() - getBrakeDistance(train));
	}

	/// <summary>
	/// While waiting for a train, speed falls off with the fourth power of brake progress: at 0.5
	/// progress the factor is 0.0625, so the speed is 93.75% of the entry speed. While the piece is
	/// moving, the speed is 0.
	/// </summary>
	public override float getBrakeSpeed(float brakeEnterSpeed, float brakeExitSpeed, float brakeProgress)
	{
		switch (state)
		{
		case State.WAITING_FOR_TRAIN_ENTER:
			if (caughtTrain != null)
				getTrainMaxSpeed(caughtTrain, index);

			return Mathf.Lerp(brakeEnterSpeed, 0f, Mathf.Clamp01(brakeProgress * brakeProgress * brakeProgress * brakeProgress));
		case State.TRANSLATING:
			return 0f;
		default:
			return base.getBrakeSpeed(brakeEnterSpeed, brakeExitSpeed, brakeProgress);
		}
	}

	/// <summary>
	/// While the train is leaving, it is pushed at the ride's lift speed unless a subclass turns
	/// this off.
	/// </summary>
	public override float getAcceleration(Train train)
	{
		if (state == State.WAITING_FOR_TRAIN_LEAVE)
		{
			if (!acceleratesOnTrainLeave)
			{
				return 0f;
			}
			return track.TrackedRide.liftSpeed;
		}
		return base.getAcceleration(train);
	}

	/// <summary>
	/// The point is taken into logicTransform space and rotated about the local pivot, then taken
	/// back to world space, and the subclass position offset is applied last.
	/// </summary>
	public Vector3 rotateAndTranslatePoint(bool reversed, Vector3 point, float percentage = 1f)
	{
		Vector3 localPivot = logicTransform.InverseTransformPoint(getPivotPoint());
		Quaternion trackRotationOffset = getTrackRotationOffset(reversed, percentage);
		Vector3 position = logicTransform.TransformPoint(trackRotationOffset * (logicTransform.InverseTransformPoint(point) - localPivot) + localPivot);
		return getTrackPositionOffset(position, percentage);
	}

	/// <summary>
	/// A segment waiting for a train accepts only trains that are stopped or moving forward; once
	/// the piece has moved, only the caught train backing in is accepted.
	/// </summary>
	public override bool canAcceptTrain(Train train)
	{
		if (!base.canAcceptTrain(train))
		{
			return false;
		}
		if (state == State.WAITING_FOR_TRAIN_ENTER && train.velocity >= 0f)
		{
			return true;
		}
		if (state == State.WAITING_FOR_TRAIN_LEAVE && caughtTrain == train && train.velocity < 0f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Lets the caught train creep at 0.2 until its back reaches the given segment, then returns 0
	/// so it stops there.
	/// </summary>
	private float getTrainMaxSpeed(Train train, int trackSegmentIndex)
	{
		if (train == caughtTrain && trackSegmentIndex != (int)train.currentBackTrackPosition)
		{
			return 0.2f;
		}
		return 0;
	}

	/// <summary>
	/// The caught train is held still while the piece moves in either direction.
	/// </summary>
	public override float getMaxSpeed(Train train, int trackSegmentIndex)
	{
		if (train == caughtTrain)
		{
			if (state == State.RETURNING)
			{
				return 0f;
			}
			if (state == State.TRANSLATING)
			{
				return 0f;
			}
			if (state == State.WAITING_FOR_TRAIN_ENTER)
			{
				return getTrainMaxSpeed(train, trackSegmentIndex);
			}
		}
		return base.getMaxSpeed(train, trackSegmentIndex);
	}

	public override void onCarEnters(Train train, int carNumber)
	{
		base.onCarEnters(train, carNumber);
		if (carNumber == 0)
		{
			caughtTrain = train;
		}
	}

	public override bool isBlockSegment()
	{
		return true;
	}

	public override bool enforcesBlockSectionedMode()
	{
		return true;
	}

	public override bool isSpawnSegment()
	{
		return true;
	}

	/// <summary>
	/// Needs the trackGameObject created by generateMesh. The child is rotated locally and placed
	/// where the base startpoint lands after the pivot rotation.
	/// </summary>
	protected virtual void repositionTranslatedSegment()
	{
		float currentProgress = interpolatedTranslationProgress.getValue();
		trackGameObject.transform.localRotation = getTrackRotationOffset(isReversing(), currentProgress);
		trackGameObject.transform.position = rotateAndTranslatePoint(isReversing(), baseStartpoint, currentProgress);
	}

	protected virtual float getAnimationDuration()
	{
		return 3f;
	}

	protected override bool preventsTunnelGeneration()
	{
		return true;
	}

	/// <summary>
	/// While the ride is being edited with time stopped, unscaled time keeps the animation running.
	/// </summary>
	private float getDeltaTime()
	{
		if (track.TrackedRide.isBeingEdited && Time.timeScale == 0f)
		{
			return Time.unscaledDeltaTime;
		}
		return Time.deltaTime;
	}

	private float[] translatedGravitationValues;
	private float accumulatedPauseTickTime;

	public override float getGravitationAt(float t)
	{
		if (state != State.WAITING_FOR_TRAIN_LEAVE)
		{
			return base.getGravitationAt(t);
		}
		// With lengthCount 10 and t = 0.35, exactIndex is 3.5 and the result is halfway between entries 3
		// and 4; t = 1 hits index 10, the last of the lengthCount + 1 entries, and is returned
		// without interpolating.
		float exactIndex = t * (float)lengthCount;
		int lowerIndex = (int)exactIndex;
		if (lowerIndex == lengthCount)
		{
			return translatedGravitationValues[lowerIndex];
		}
		return translatedGravitationValues[lowerIndex] + (translatedGravitationValues[lowerIndex + 1] - translatedGravitationValues[lowerIndex]) * (exactIndex - (float)lowerIndex);
	}

	/// <summary>
	/// The base values are computed at progress 0. The translated table is computed at progress 1
	/// only once unless forced, as gravity times the cosine of the angle between straight down and
	/// the tangent; a level tangent is at 90 degrees and gives 0. Progress is restored on both
	/// paths.
	/// </summary>
	public override void calculateGravitationValues(bool force = false)
	{
		float savedProgress = translationProgress;
		translationProgress = 0f;
		interpolatedTranslationProgress.reset(0f);
		base.calculateGravitationValues(force);
		if (!force && translatedGravitationValues != null)
		{
			translationProgress = savedProgress;
			interpolatedTranslationProgress.reset(savedProgress);
			return;
		}
		initBaseValues();
		translationProgress = 1f;
		interpolatedTranslationProgress.reset(1f);
		translatedGravitationValues = new float[lengthCount + 1];
		float gravity = track.TrackedRide.gravity;
		for (int i = 0; i <= lengthCount; i++)
		{
			float t = (float)i / (float)lengthCount;
			translatedGravitationValues[i] = gravity * Mathf.Cos(Vector3.Angle(Vector3.down, getTangentPoint(t).normalized) * ((float)Math.PI / 180f));
		}
		translationProgress = savedProgress;
		interpolatedTranslationProgress.reset(savedProgress);
	}

	public override string getDebugInfo()
	{
		return base.getDebugInfo() + "\nState: " + state.ToString() + "\nTranslation progress: " + translationProgress + "\nCaught train: " + ((caughtTrain != null) ? caughtTrain.trainNumber.ToString() : "-");
	}
}
/// <summary>
/// A one-tile turntable that yaws about the segment's middle point by turntableDegrees in the
/// direction of sideDirection, with no position offset; it costs 2.5 times as much to build and 3
/// times as much to maintain.
/// </summary>
public class Turntable : TranslatingStraight4, ITrackSegmentWithSideDirection
{
	public TurntableSettingsUI segmentSettingsUIGO;

	[NonSerialized]
	[Serialized]
	public int sideDirection;

	[NonSerialized]
	[Serialized]
	public bool reversing = true;

	[NonSerialized]
	public Transform turntableTransform;

	protected virtual float turntableDegrees => 90f;

	protected virtual bool canOnlyReverse => false;

	protected override int getMinimumSize()
	{
		return 1;
	}

	public override int getMaximumSize()
	{
		return 1;
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override float getPriceMultiplier()
	{
		return base.getPriceMultiplier() * 2.5f;
	}

	public override float calculateMaintenanceCost()
	{
		return base.calculateMaintenanceCost() * 3f;
	}

	/// <summary>
	/// canOnlyReverse overrides the per-segment setting and forces reversing.
	/// </summary>
	public override bool isReversing()
	{
		if (!canOnlyReverse)
		{
			return reversing;
		}
		return true;
	}

	protected override void repositionTranslatedSegment()
	{
		base.repositionTranslatedSegment();
		if (turntableTransform != null)
		{
			// The visible table faces the base start direction and adds the yaw for
			// translationProgress rather than the interpolated value.
			turntableTransform.rotation = Quaternion.LookRotation(baseStartDirection) * getTrackRotationOffset(isReversing(), translationProgress);
		}
	}

	protected override Vector3 getTrackPositionOffset(Vector3 position, float percentage = 1f)
	{
		return position;
	}

	/// <summary>
	/// The target yaw is turntableDegrees times sideDirection, negated when reversed, and eased
	/// again with Hermite. For example, 90 degrees with sideDirection 1 at percentage 1 gives a 90
	/// degree turn about the up axis.
	/// </summary>
	protected override Quaternion getTrackRotationOffset(bool reversed, float percentage = 1f)
	{
		Quaternion targetRotation = Unity.Mathematics.quaternion.Euler(0f, ((!reversed) ? turntableDegrees : (0f - turntableDegrees)) * (float)sideDirection * ((float)Math.PI / 180f), 0f, Unity.Mathematics.math.RotationOrder.ZXY);
		return Quaternion.Lerp(Quaternion.identity, targetRotation, Mathfx.Hermite(0f, 1f, percentage));
	}

	/// <summary>
	/// Yields the base settings panels first, then this piece's own panel unless it can only
	/// reverse.
	/// </summary>
	public override IEnumerable<SegmentSettingsUI> instantiateSettingsUI()
	{
		foreach (SegmentSettingsUI item in base.instantiateSettingsUI())
		{
			yield return item;
		}
		if (!canOnlyReverse)
		{
			yield return UnityEngine.Object.Instantiate(segmentSettingsUIGO);
		}
	}

	public override void applySpecialSegmentSettings(TrackSpecialSegmentSettings trackSpecialSegmentSettings)
	{
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		reversing = (canOnlyReverse ? true : trackSpecialSegmentSettings.reversing);
	}

	public void setSideDirection(int sideDirection)
	{
		this.sideDirection = sideDirection;
	}

	public int getSideDirection()
	{
		return sideDirection;
	}

	/// <summary>
	/// The previous segment must point along a grid axis: the dot product of its horizontal and
	/// axis directions must be at least 0.8, or within about 37 degrees.
	/// </summary>
	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = default(TrackOptionAvailability);
		if (Vector3.Dot(previousSegment.getHorizontalDirection(), previousSegment.getAxisDirection()) < 0.8f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_DIAGONALLY);
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}
}
public class VerticalCurve : Straight4, ITracksegmentCurve
{
	[NonSerialized]
	[Serialized]
	public float curveAngle;

	/// <summary>
	/// If the previous segment ends heading upward, deltaRotation is +curveAngle, otherwise
	/// -curveAngle; directionAngle always drops by curveAngle.
	/// </summary>
	protected override void initiate(TrackSegment4 previousSegment)
	{
		base.initiate(previousSegment);
		if (Vector3.Dot(previousSegment.getTangentPoint(1f), Vector3.up) > 0f)
		{
			deltaRotation = curveAngle;
		}
		else
		{
			deltaRotation = 0f - curveAngle;
		}
		directionAngle -= curveAngle;
	}

	public float getCurveAngle()
	{
		return curveAngle;
	}

	public override float getAdditionalTotalRotation()
	{
		// Total rotation is changed by the opposite of deltaRotation.
		return 0f - deltaRotation;
	}

	public override void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		curveAngle = settings.curveAngle;
	}
}
/// <summary>
/// Destroys the mesh shared by its MeshFilter when the object goes away, so that mesh must not be
/// used by any other object.
/// </summary>
public class TrackTunnel : MonoBehaviour
{
	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(GetComponent<MeshFilter>().sharedMesh);
	}
}
