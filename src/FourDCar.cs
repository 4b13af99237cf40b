using Unity.Mathematics;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FourDCar : Car, IResetCar
{
	public Transform[] seatSpinnerTransforms;
	
	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private SeatSpinner[] seatSpinners;

	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 previousFrontWorldPosition;

	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 previousCarVelocityVector;

	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private int warmUpFrames;
	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool warmedUp;

	class SeatSpinner : SerializedRawObject
	{
		[Serialized]
		private float armLength;
		[Serialized]
		private float angularFriction;
		public Transform seatSpinnerTransform { get; private set; }
		[Serialized]
		public Car.RenderingValue<float> swingAngle = new Car.RenderingValue<float>();

		[Serialized]
		public float angularVelocity { get; private set; }

		private const float maxAngularVelocity =  2 * Mathf.PI * 2;

		private Vector3 initialLocalEulerAngles;
		
		public void Initialize(Train train, Transform seatSpinnerTransform)
		{
			this.seatSpinnerTransform = seatSpinnerTransform;
			initialLocalEulerAngles = (seatSpinnerTransform.localEulerAngles * MathUtility.deg2Rad);

			if (!isDeserialized)
			{
				armLength = train.randomGenerator.Range(0.2f, 0.3f) * 3;
				angularFriction = train.randomGenerator.Range(0.5f, 0.8f);
			}
		}

		public void reset()
		{
			angularVelocity = 0;
			this.swingAngle.Reset(0);
		}

		public void addAngularVelocity(float addition)
		{
			angularVelocity = Mathf.Clamp(angularVelocity + addition, -maxAngularVelocity, maxAngularVelocity);
		}
		
		public void tick(float dt, bool inStation, Vector3 trackDirection, Vector3 trackRight)
		{
			Vector3 transformedNormal =  math.mul(quaternion.AxisAngle(trackRight, swingAngle.current * MathUtility.deg2Rad), trackDirection);
			
			float angle = (Mathf.PI / 2f) - Mathf.Acos(Mathf.Clamp(Vector3.Dot(transformedNormal, Vector3.up), -1.0f, 1.0f));
			float angularAcceleration = -9.8f * Mathf.Sin(angle) / armLength;
			
			float friction =  angularFriction;
			angularVelocity += angularAcceleration * dt;
			angularVelocity -= angularVelocity * friction * dt;

			if (inStation)
			{
				angularVelocity *= 0.95f;
			}
			
			swingAngle.Set(swingAngle.current + angularVelocity * dt * Mathf.Rad2Deg);
		}

		public void setPosition(float animationInterpolationFactor)
		{
			Vector3 newEulerAngles = initialLocalEulerAngles;
			newEulerAngles.z = swingAngle.Lerp(animationInterpolationFactor) * MathUtility.deg2Rad;

			seatSpinnerTransform.localRotation = quaternion.Euler(newEulerAngles, math.RotationOrder.ZXY);
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		if (train != null)
		{
			if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			{
				seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
			
				for (int i = 0; i < seatSpinnerTransforms.Length; i++)
				{
					seatSpinners[i] = new SeatSpinner();
				}
			}
			
			for (int i = 0; i < seatSpinnerTransforms.Length; i++)
			{
				seatSpinners[i].Initialize(train, seatSpinnerTransforms[i]);
			}
		}
	}

	public override void onBeforeResetTrain()
	{
		base.onBeforeResetTrain();
		previousFrontWorldPosition = default(Vector3);
		previousCarVelocityVector = default(Vector3);
		warmUpFrames = 0;
		warmedUp = false;
	}
	
	public override void repositionInWorld()
	{
		base.repositionInWorld();

		if (train == null || !hasBeenInitialized)
			return;

		float animationFactor = getAnimationInterpolationFactor();

		foreach (SeatSpinner seatSpinner in seatSpinners)
		{
			seatSpinner.setPosition(animationFactor);
		}
	}

	public void reset()
	{
		foreach (SeatSpinner seatSpinner in seatSpinners)
		{
			seatSpinner.reset();
		}

		warmedUp = false;
		warmUpFrames = 0;
	}
	
	public override void reposition(float deltaTime, float position, int lane, Car previousCar)
	{
		base.reposition(deltaTime, position, lane, previousCar);

		if (!hasBeenInitialized)
		{
			return;
		}

		if (warmUpFrames > 2)
		{
			warmedUp = true;
		}
		
		Vector3 carFrontVelocity = (currentFrontWorldPosition - previousFrontWorldPosition) / deltaTime * 3.0f;

		if (warmedUp)
		{
			float forwardAcceleration = Vector3.Dot((previousCarVelocityVector - carFrontVelocity) / deltaTime, -currentFrontNormal) / track.TrackedRide.gravity;

			TrackSegment4 currentTrackSegment = track.trackSegments[(int) currentTrackPosition];
			bool inStation = currentTrackSegment is Station;
			float additionalForwardAcceleration = 0f;

			if (currentTrackSegment.isMagneticKicker)
			{
				float kph = train.velocity * 3.6f;
				float cappedAcceleration = Mathf.Clamp01(0.008f * kph * kph + 0.02f * kph);
				additionalForwardAcceleration += (kph / 60.0f) * cappedAcceleration;
			}

			Vector3 backTangent = track.getTangentPoint(train.currentBackTrackPosition).normalized;
			Vector3 frontTangent = track.getTangentPoint(train.currentTrackPosition).normalized;

			Vector3 normal = track.getNormalPoint(train.currentBackTrackPosition).normalized;
			
			Vector3 averageTangent = ((backTangent + frontTangent) / 2.0f).normalized;

			Vector3 averageRight =
				Vector3.Cross(
					((normal + currentFrontNormal)/2.0f).normalized, 
					averageTangent);
			
			foreach (SeatSpinner seatSpinner in seatSpinners)
			{
				seatSpinner.addAngularVelocity(((forwardAcceleration / 12.0f) * train.randomGenerator.value) + additionalForwardAcceleration);
				seatSpinner.tick(deltaTime, inStation, averageTangent, averageRight);
			}
		}

		previousCarVelocityVector = carFrontVelocity;
		previousFrontWorldPosition = currentFrontWorldPosition;

		warmUpFrames++;
	}

	/// <summary>
	/// Since the 4D seats go around we need a different verification for this to check if the seats are upright.
	/// </summary>
	public override bool isReadyForLettingGuestsInAndOut()
	{
		foreach (SeatSpinner seatSpinner in seatSpinners)
		{
			if (Mathf.Abs(seatSpinner.angularVelocity) > 0.1f ||
			    Mathf.Abs(Mathf.DeltaAngle(0.0f ,seatSpinner.swingAngle.current)) >= 1)
			{
				return false;
			}
		}
		
		return base.isReadyForLettingGuestsInAndOut();
	}
}
