/*
 * Plays a spiral slide through an Animator instead of motors. startCycle picks a sliding speed,
 * plays the slide clip and sets slideAnimationTimer to the clip's baked duration divided by that
 * speed. tick counts the timer down while the station is active, and shouldLetGuestsOut waits for
 * it to reach zero. Boarding and unloading snap the mat and seat transforms to the stored start
 * and end poses. After guests are let out, a coroutine returns the animator to Idle.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpiralSlide : FlatRide
{
	[Serializable]
	public struct SpiralSlideSeatState
	{
		public Vector3 matRotatorPosition;

		public Quaternion matRotatorRotation;

		public Vector3 matPosition;

		public Quaternion matRotation;

		public Vector3 seatPosition;

		public Quaternion seatRotation;
	}

	[NonSerialized]
	private static readonly int animationSlide = Animator.StringToHash("Base Layer.Slide");

	[NonSerialized]
	public static readonly int animationParamSlidingSpeed = Animator.StringToHash("SlidingSpeed");

	private Animator animator;

	[Serialized]
	private float slideAnimationTimer;

	private Vector3 initialSeatPosition;

	private AttractionTransform matRotatorAttractionTransform;

	private AttractionTransform matAttractionTransform;

	private AttractionTransform seatAttractionTransform;

	public Transform matRotatorTransform;

	public Transform matTransform;

	public Transform seatTransform;

	public SpiralSlideSeatState startSeatState;

	public SpiralSlideSeatState endSeatState;

	protected override void Awake()
	{
		base.Awake();
		animator = GetComponent<Animator>();
		matRotatorAttractionTransform = matRotatorTransform.GetComponent<AttractionTransform>();
		matAttractionTransform = matTransform.GetComponent<AttractionTransform>();
		seatAttractionTransform = seatTransform.GetComponent<AttractionTransform>();
	}

	public override void Initialize()
	{
		base.Initialize();
		if (slideAnimationTimer > 0f)
		{
			// A loaded ride with time left resumes at normalized time 1 − timer/duration, e.g. 2
			// of 8 seconds left gives 0.75.
			animator.Play(animationSlide, 0, 1f - Mathf.Clamp01(slideAnimationTimer / ScriptableSingleton<AssetManager>.Instance.spiralSlideBakedDurations.getDuration(animationSlide, 1f)));
		}
	}

	protected override bool startCycle()
	{
		// Speed lies between 0.25 and 0.5 and rises by a quarter in rain; e.g. a duration of 10 at
		// speed 0.4 gives a 25-second timer.
		float slidingSpeed = RandomGenerator.Instance().Range(0.25f, 0.5f);
		if (GameController.Instance.park.weatherController.IsRaining)
		{
			slidingSpeed *= 1.25f;
		}
		animator.SetFloat(animationParamSlidingSpeed, slidingSpeed);
		animator.Play(animationSlide);
		slideAnimationTimer = ScriptableSingleton<AssetManager>.Instance.spiralSlideBakedDurations.getDuration(animationSlide, 1f) / slidingSpeed;
		return true;
	}

	public override void tick(StationController stationController)
	{
		if (!(stationController != null) || stationController.getState() == StationController.State.ACTIVE)
		{
			slideAnimationTimer -= Time.deltaTime;
		}
	}

	public override void letGuestIn(StationController stationController, Guest guest)
	{
		matRotatorAttractionTransform.localPosition = startSeatState.matRotatorPosition;
		matRotatorAttractionTransform.localRotation = startSeatState.matRotatorRotation;
		matAttractionTransform.localPosition = startSeatState.matPosition;
		matAttractionTransform.localRotation = startSeatState.matRotation;
		seatAttractionTransform.localPosition = startSeatState.seatPosition;
		seatAttractionTransform.localRotation = startSeatState.seatRotation;
		// The start pose is applied before readSeatPositions so the base class seats the guest at
		// the boarding position.
		readSeatPositions();
		base.letGuestIn(stationController, guest);
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		matRotatorAttractionTransform.localPosition = endSeatState.matRotatorPosition;
		matRotatorAttractionTransform.localRotation = endSeatState.matRotatorRotation;
		matAttractionTransform.localPosition = endSeatState.matPosition;
		matAttractionTransform.localRotation = endSeatState.matRotation;
		seatAttractionTransform.localPosition = endSeatState.seatPosition;
		seatAttractionTransform.localRotation = endSeatState.seatRotation;
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		if (slideAnimationTimer <= 0f)
		{
			// A broken ride keeps guests on even after the timer has run out.
			return !isBroken();
		}
		return false;
	}

	public override bool letGuestsOut(StationController stationController)
	{
		bool hasLetOut = base.letGuestsOut(stationController);
		if (hasLetOut)
		{
			StartCoroutine(resetToIdle());
		}
		return hasLetOut;
	}

	private IEnumerator resetToIdle()
	{
		// Waits two physics steps after the base class has started letting guests out, then
		// switches to Idle.
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		animator.Play("Idle");
	}
}
