using Unity.Mathematics;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif
using System;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class Car : Vehicle
{
	[Serialized]
	public int carNumber { get; protected set; } = -1;

	[SerializeField]
	[HideInInspector]
	[Obsolete("Use frontAxisArray")]
	protected Transform frontAxis;
	[SerializeField]
	[HideInInspector]
	[Obsolete("Use backAxisArray")]
	protected Transform backAxis;

	public Transform[] frontAxisArray;
	public Transform[] backAxisArray;

	[SerializeField] public Transform carRotationAxis;
	protected Vector3 initialCarRotationAxisLocalEulerAngles;

	[SerializeField] protected CaldavoEvent changeCarRotationSound;

	[SerializeField] protected DrivingAxisConfiguration[] drivingAxes;

	[SerializeField] protected bool keepUpright;
	/// <summary>
	/// For cars with back to front seats, we have to use the back axis to determine the car rotation.
	/// </summary>
	[SerializeField] private bool backAxisDeterminesCarRotation;

	//used in the Editor for preview mode
	[NonSerialized]
	public Track4 track;
	
	[NonSerialized] [Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentTrackPosition = 0;
	
	public float renderedTrackPosition { get; protected set; }
	public float renderedBackTrackPosition { get; protected set; }
	public Vector3 renderedWorldPosition { get; protected set; }
	/// <summary>
	/// The world position for the back of the car.
	/// </summary>
	[NonSerialized]
	protected Vector3 renderedBackWorldPosition;

	[NonSerialized]
	protected Quaternion renderedRotation;

	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	protected Vector3 currentBackWorldPosition;
	
	/// <summary>
	/// front world position of the car
	/// </summary>
	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public Vector3 currentFrontWorldPosition { get; protected set; }

	[Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	protected Vector3 currentFrontNormal;

	/// <summary>
	/// The distance from the back axis to the front axis.
	/// </summary>
	[NonSerialized]
	public float lengthAxis;

	[NonSerialized]
	public bool derailed;
	public Quaternion currentRotation { get; private set; }

	/// <summary>
	/// Contains the "current" and "previous" track position value for carRotationAxis.localEulerAngles.
	/// Note: Y-axis value is being used for z-axis rotation, because it would literally take a MILLION more lines of code
	/// if someone else decided to rewrite every script in this ride to use Transforms.
	/// </summary>
	[Serialized] RenderingValue<float> carRotationAxisEulerAngles = new RenderingValue<float>();

	[Serialized]
	[DontSerializeIfValue(0f)]
	protected float changeCarRotationToAngle = 0;
	[Serialized]
	[DontSerializeIfValue(0f)]
	protected float changeCarRotationFromAngle = 0;
	
	
	[NonSerialized] [Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentBackTrackPosition = -1;
	
	[NonSerialized] [Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float previousTrackPosition = -1;
	
	[NonSerialized] [Serialized] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float previousBackTrackPosition = -1;

	public Train train { get; protected set; }

	public Renderer meshRenderer { get; protected set; }

	[Serialized] [DontSerializeIfValue(0)] [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	protected int repositionCount = 0;

	/// <summary>
	/// Total mass of the car.
	/// </summary>
	public float mass = 1.0f;

	public Transform backAxisMarker { get; private set; }

	protected override void Awake()
	{
		base.Awake();

		meshRenderer = GetComponentInChildren<Renderer>();

		backAxisMarker = transform.Find("backAxis");

		if(backAxisMarker != null)
		{
			lengthAxis = Mathf.Abs(backAxisMarker.localPosition.z);
		}
		else
		{
			Debug.LogError("backAxis marker is missing! " + getReferenceName());
		}
		
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach (Collider collider in colliders)
		{
			collider.enabled = false;
		}

		if (drivingAxes != null)
		{
			for (int i = 0; i < drivingAxes.Length; i++)
			{
				drivingAxes[i].defaultLocalRotation = drivingAxes[i].axis.localRotation;
			}
		}
	}


	public override void Initialize()
	{
		if (!isPreview)
		{
			if (train == null)
			{
				Debug.LogWarning("Car ("+getDebugData()+") doesn't belong to any train! Killing.");
				Kill();
				return;
			}
		}

		base.Initialize();

		if (carRotationAxis != null)
		{
			initialCarRotationAxisLocalEulerAngles = (carRotationAxis.localEulerAngles * MathUtility.deg2Rad);
			if (!isDeserialized)
			{
				carRotationAxisEulerAngles.Set(0.0f);
			}
		}

#pragma warning disable CS0618
		if (frontAxis != null)
		{
			if (frontAxisArray == null || frontAxisArray.Length == 0)
			{
				frontAxisArray = new []{frontAxis};
			}
		}
		
		if (backAxis != null)
		{
			if (backAxisArray == null || backAxisArray.Length == 0)
			{
				backAxisArray = new []{backAxis};
			}
		}   
#pragma warning restore CS0618
	}

	public float calculateForce(Train train)
	{
		float frontForce = calculateForceAt(train, currentTrackPosition);
		float backForce = calculateForceAt(train, track.getTForDistance(currentTrackPosition, -lengthAxis, train.lane));
		
		return (frontForce + backForce) / 2.0f;
	}

	private float calculateForceAt(Train train, float t)
	{
		int segment = (int) t;
		if (segment >= track.trackSegments.Count || segment < 0 || track.TrackedRide.gravity == 0)
		{
			return 0;
		}
		
		return track.getGravitationAt(t);
	}
		
	public float getTrackAcceleration()
	{
		int frontSegment = (int) currentTrackPosition;
		int backSegment = (int) track.getTForDistance(currentTrackPosition, -lengthAxis, train.lane);
		
		if (frontSegment >= track.trackSegments.Count || frontSegment < 0 ||
		    backSegment >= track.trackSegments.Count || backSegment < 0)
		{
			return 0;
		}
		
		TrackSegment4 front = track.trackSegments[frontSegment];
		TrackSegment4 back = track.trackSegments[backSegment];

		return MathUtility.maxByAbs(
			front.getAcceleration(train),
			back.getAcceleration(train)
		);
	}

	protected float getAnimationInterpolationFactor()
	{
		if (train.isPositioningForLettingGuestsInOrOut)
		{
			return 1.0f;
		}

		return track.getAnimationInterpolationFactor();
	}
	
	public virtual void repositionInWorld()
	{
		renderedTrackPosition = currentTrackPosition;
		renderedBackTrackPosition = currentBackTrackPosition;

		if (train == null)
		{
			//Assume that the editor calls this method
			transform.SetPositionAndRotation(offsetWorldPositionFromTrackPosition(renderedTrackPosition, 0), currentRotation);
			renderedBackWorldPosition = offsetWorldPositionFromTrackPosition(renderedBackTrackPosition, 0);
			return;
		}

		float factor = getAnimationInterpolationFactor();
		
		float lower = previousTrackPosition;
		float upper = currentTrackPosition;

		int trackSegments = track.trackSegments.Count;
		
		if (lower - upper >= Mathf.Floor(trackSegments / 2.0f))
		{
			// past > current → Loop happened
			upper += trackSegments;
		}
		else if (upper - lower >= Mathf.Floor(trackSegments / 2.0f))
		{
			// Reversed loop happened
			lower += trackSegments;
		}
		
		if (train.velocity >= 0.0f)
		{
			if (lower > upper)
			{
				lower = upper;
			}
		}
		else
		{
			if (upper > lower)
			{
				upper = lower;
			}
		}
		
		float trackLength = track.getDistanceBetween(lower, upper, (int) Mathf.Sign(train.velocity), train.lane);
		renderedTrackPosition = track.getTForDistance(lower, Mathf.Lerp(0, trackLength, factor), train.lane);
		renderedBackTrackPosition = track.getTForDistance(renderedTrackPosition, -lengthAxis, train.lane);

		if (train.isReversed)
		{
			renderedWorldPosition = offsetWorldPositionFromTrackPosition(renderedBackTrackPosition, train.lane);
			renderedBackWorldPosition = offsetWorldPositionFromTrackPosition(renderedTrackPosition, train.lane);
		}
		else
		{
			renderedWorldPosition = offsetWorldPositionFromTrackPosition(renderedTrackPosition, train.lane);
			renderedBackWorldPosition = offsetWorldPositionFromTrackPosition(renderedBackTrackPosition, train.lane);
		}

		Debug.DrawRay(renderedBackWorldPosition, track.getNormalPoint(renderedBackTrackPosition), Color.cyan);

		float normalForFront = renderedTrackPosition;

		if (backAxisDeterminesCarRotation)
		{
			normalForFront = renderedBackTrackPosition;
		}
		
		Vector3 normal = track.getNormalPoint(normalForFront).normalized;

		Vector3 front;
		
		if (lengthAxis > 0 && 
		    // If the back and the front are at the same piece, or the piece is connected to the previous one,
		    // use the direction from the back to the front
		    ((int) renderedBackTrackPosition == (int)renderedTrackPosition ||
		     track.trackSegments[(int)renderedTrackPosition].isConnectedToPreviousSegment)
		   )
		{
			front = renderedWorldPosition - renderedBackWorldPosition;
		}
		else
		{
			front = track.getTangentPoint(renderedTrackPosition);
		}
		
		renderedRotation = Quaternion.LookRotation(front, -normal);

		transform.SetPositionAndRotation(renderedWorldPosition, renderedRotation);

		if (repositionAxisDuringCarRepositioningStep())
		{
			if (train.isReversed)
			{
				onRepositionAxis(Time.deltaTime, renderedBackTrackPosition, renderedTrackPosition);
			}
			else
			{
				onRepositionAxis(Time.deltaTime, renderedTrackPosition, renderedBackTrackPosition);
			}
		}
	}

	public virtual void updateWorldPositionFromTrackPosition()
	{
		int lane = train != null ? train.lane : 0;
		
		currentFrontWorldPosition = offsetWorldPositionFromTrackPosition(currentTrackPosition, lane);
		
		if (previousBackTrackPosition < 0 || previousBackTrackPosition >= track.trackSegments.Count)
		{
			previousBackTrackPosition = currentBackTrackPosition;
		}
		
		currentBackTrackPosition = track.getTForDistance(currentTrackPosition, -lengthAxis, lane);
		currentBackWorldPosition = offsetWorldPositionFromTrackPosition(currentBackTrackPosition, lane);
	}

	protected Vector3 offsetWorldPositionFromTrackPosition(float position, int lane)
	{
		position %= track.trackSegments.Count;
		TrackSegment4 trackSegment = track.trackSegments[(int)position];

		return track.getPoint(position, lane) + trackSegment.getUpDirection() * track.TrackedRide.meshGenerator.trackOffsetY();
	}

	public virtual void reposition(float deltaTime, float position, int lane, Car previousCar)
	{
		repositionCount++;
        
		float offset = 0f;

		if (previousCar != null)
		{
			// If the train is going backwards, we need to use the offsets from the back, instead the front.
			if (train.isReversed)
			{
				offset = offsetBack + previousCar.offsetFront;
			}
			else
			{
				offset = offsetFront + previousCar.offsetBack;
			}
		}

		if (position == currentTrackPosition && currentBackTrackPosition != -1)
		{
			// Nothing to do here!
			previousTrackPosition = currentTrackPosition;
			previousBackTrackPosition = currentBackTrackPosition;
			return;
		}

		previousTrackPosition = currentTrackPosition;
		int tmpCurrentTrackIndex = (int) currentTrackPosition;

		if (offset != 0.0f)
		{
			position = track.getTForDistance(position, -offset, lane);
		}
			
		currentTrackPosition = position;
		previousBackTrackPosition = currentBackTrackPosition;
		updateWorldPositionFromTrackPosition();
		
		if (previousBackTrackPosition < 0 || previousBackTrackPosition >= track.trackSegments.Count)
		{
			previousBackTrackPosition = currentBackTrackPosition;
		}


		if (train != null && train.velocity < 0 && (int)previousBackTrackPosition != (int)currentBackTrackPosition &&
		    train.checkIsDerailed(track.trackSegments[(int) previousBackTrackPosition], out var didExplode))
		{
			train.onDerail(deltaTime, didExplode);
			return;
		}

		currentFrontNormal = track.getNormalPoint(currentTrackPosition).normalized;
		
		Vector3 front = lengthAxis > 0
			? (currentFrontWorldPosition - currentBackWorldPosition)
			: track.getTangentPoint(currentTrackPosition);

		currentRotation =
			quaternion.LookRotation(
				front.normalized, -currentFrontNormal);

		int tmpNewTrackIndex = (int) currentTrackPosition;
		if (tmpCurrentTrackIndex != tmpNewTrackIndex)
		{
			if (tmpNewTrackIndex < track.trackSegments.Count)
			{
				track.trackSegments[tmpNewTrackIndex].onCarEnters(train, carNumber);
			}

			if (tmpCurrentTrackIndex < track.trackSegments.Count)
			{
				track.trackSegments[tmpCurrentTrackIndex].onCarLeaves(train, carNumber);
			}
				
			onReachedNewTrackSegment(track.trackSegments[tmpNewTrackIndex]);
		}

		if (track.TrackedRide.canChangeCarRotation && changeCarRotationToAngle != changeCarRotationFromAngle && carRotationAxis != null)
		{
			float hermite = currentTrackPosition - tmpNewTrackIndex;

			carRotationAxisEulerAngles.Set(
				Mathf.LerpAngle(changeCarRotationFromAngle, changeCarRotationToAngle, Mathfx.Hermite(0, 1, hermite)));
		}
	}

	public virtual void onBeforeResetTrain()
	{
	}

	protected virtual void onReachedNewTrackSegment(TrackSegment4 trackSegment)
	{
		if (track.TrackedRide.canChangeCarRotation)
		{
			if (changeCarRotationFromAngle != changeCarRotationToAngle)
			{
				changeCarRotationFromAngle = changeCarRotationToAngle;
				carRotationAxisEulerAngles.Set(changeCarRotationFromAngle);
			}

			float oldChangeCarRotationToAngle = changeCarRotationToAngle;
			
			if (trackSegment.isChangeCarRotation)
			{
				changeCarRotationToAngle = trackSegment.specialValueCarRotationAngle;
			}

			if (trackSegment is Station)
			{
				changeCarRotationToAngle = 0.0f;
			}

			if (changeCarRotationToAngle != oldChangeCarRotationToAngle &&
			    changeCarRotationToAngle != carRotationAxisEulerAngles.current &&
			    !isPreview)
			{
				changeCarRotationSound.playFlat(transform);
			}
		}
	}

	protected virtual bool repositionAxisDuringCarRepositioningStep()
	{
		return true;
	}
	
	public void onDerail()
	{
		if (!derailed)
		{
			derailed = true;
		
			dontSerialize = true;
			transform.parent = null;
			gameObject.AddComponent<DerailedCarParticleSpawner>();
			Collider[] colliders = GetComponentsInChildren<Collider>();
			foreach (Collider collider in colliders)
			{
				collider.enabled = true;
			}
		
			StartCoroutine(despawnDerailed());
		}
	}

	private System.Collections.IEnumerator despawnDerailed()
	{
		yield return new WaitForSecondsRealtime(30.0f);
		
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach (Collider collider in colliders)
		{
			collider.enabled = false;
		}
		
		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rigidbody in rigidbodies)
		{
			rigidbody.isKinematic = true;
		}
		
		float t = 0;
		Vector3 pos = transform.position;
		float startY = pos.y;
		while(t < 1)
		{
			t+= Time.unscaledDeltaTime/2f;
			pos.y = Mathfx.Coserp(startY, startY - 1.5f, t);
			transform.position = pos;
			yield return null;
		}
		
		Kill();
	}
	
	public void onAddToTrain(Train train)
	{
		this.train = train;
		if (carNumber < 0)
		{
			carNumber = train.cars.Count;
		}
	}

	protected virtual void onRepositionAxis(float deltaTime, float frontAxisPosition, float backAxisPosition)
	{
		// do not invoke when car is not visible and not until the guests have exited or entered, so we don't waste frame performance.
		if (meshRenderer.isVisible || train.isPositioningForLettingGuestsInOrOut)
		{
			if (carRotationAxis != null)
			{
				// Sometimes we want to keep the cars upright (should only happen when the track is orthogonal to the horizontal plane!)
				if (keepUpright)
				{
					Vector3 normal = track.getNormalPoint(frontAxisPosition);
					Vector3 tan = track.getTangentPoint(frontAxisPosition);

					if (Mathf.Abs(Vector3.Dot(tan, Vector3.up)) > 0.99f)
					{
						int i = (int) currentTrackPosition;
						tan = track.trackSegments[i].getHorizontalDirection(0f);
					}
					
					carRotationAxis.rotation =
						math.mul(
									quaternion.AxisAngle(Vector3.up,
										carRotationAxisEulerAngles
											.LerpAngle(getAnimationInterpolationFactor()) *
										MathUtility.deg2Rad),
									quaternion.LookRotation(Vector3.ProjectOnPlane(tan, Vector3.up).normalized,
										Vector3.up)
								);
				}
				else
				{
					Vector3 carRotationAxisAngles = initialCarRotationAxisLocalEulerAngles;
					carRotationAxisAngles.y =
						carRotationAxisEulerAngles.LerpAngle(getAnimationInterpolationFactor()) *
						MathUtility.deg2Rad;
					carRotationAxis.localRotation = quaternion.Euler(carRotationAxisAngles, math.RotationOrder.ZXY);
				}
			}
		}

		if (!meshRenderer.isVisible && !train.isPositioningForLettingGuestsInOrOut)
		{
			return;
		}
		
		if (drivingAxes != null)
		{
			foreach (DrivingAxisConfiguration driveAxes in drivingAxes)
			{
				driveAxes.axis.localRotation = driveAxes.defaultLocalRotation;
			}
		}

		if (frontAxisArray != null && frontAxisArray.Length != 0)
		{
			Vector3 normalFrontAxis = track.getNormalPoint(frontAxisPosition);
			Quaternion lookRotationFrontAxis = Quaternion.LookRotation(track.getTangentPoint(frontAxisPosition), -normalFrontAxis);
			foreach (Transform frontMarker in frontAxisArray)
			{
				frontMarker.rotation = lookRotationFrontAxis;
			}
		}

		if (backAxisArray != null && backAxisArray.Length != 0)
		{
			Vector3 normalBackAxis = track.getNormalPoint(backAxisPosition);
			Quaternion lookRotationBackAxis = Quaternion.LookRotation(track.getTangentPoint(backAxisPosition), -normalBackAxis);

			foreach (Transform backMarker in backAxisArray)
			{
				backMarker.rotation = lookRotationBackAxis;
			}
		}

		if (drivingAxes != null)
		{
			for (int i = 0; i < drivingAxes.Length; i++)
			{
				if (drivingAxes[i].wheelRadius != 0)
				{
					drivingAxes[i].totalRotation += ((train.velocity * (1.0f / 3.0f)) / drivingAxes[i].wheelRadius) * deltaTime * Mathf.Rad2Deg;
					drivingAxes[i].axis.Rotate(drivingAxes[i].rotatesAround * drivingAxes[i].totalRotation, Space.Self);
				}
			}
		}
	}

	protected override int getTrainIndex()
	{
		if (train == null)
		{
			return 0;
		}
		return train.trainNumber;
	}

	protected override int getCarIndex()
	{
		if (train == null)
		{
			return 0;
		}
		return train.cars.IndexOf(this);
	}
	
	public bool hasFreeSeat()
	{
		return seats.getFreeSeat(0) != null;
	}
	
	public virtual Seat getFreeSeat()
	{
		return seats.getFreeSeat();
	}
	
	public override VehicleRide getAttraction()
	{
		if (track != null)
		{
			return track.TrackedRide;
		}

		return null;
	}

	public override bool isMoving()
	{
		if (train == null)
		{
			return false;
		}
		
		return train.velocity != 0;
	}

	public class RenderingValue<T> : SerializedRawObject
	{
		public int changeCount = 0;
		public T previous = default(T);
		[Serialized]
		public T current = default(T);

		public RenderingValue()
		{
			previous = current = default(T);
		}

		public RenderingValue(T defaultValue)
		{
			previous = current = defaultValue;
			changeCount = 0;
		}

		public T Lerp(float factor)
		{
			if (typeof(T) == typeof(float))
			{
				return (T)(object)Mathf.Lerp((float) (object) previous, (float) (object) current, factor);
			}

			if (previous is Vector2)
			{
				return (T)(object)Vector2.Lerp((Vector2) (object) previous, (Vector2) (object) current, factor);
			}

			if (previous is Vector3)
			{
				return (T)(object)Vector3.Lerp((Vector3) (object) previous, (Vector3) (object) current, factor);
			}

			if (previous is Quaternion)
			{
				return (T)(object)Quaternion.Lerp((Quaternion) (object) previous, (Quaternion) (object) current, factor);
			}

			throw new NotSupportedException();
		}

		public float LerpAngle(float factor)
		{
			return Mathf.LerpAngle((float) (object) previous, (float) (object) current, factor);
		}

		public void Set(T value)
		{
			previous = changeCount++ == 0 ? value : current;
			current = value;
		}

		public void Reset(T value)
		{
			previous = value;
			current = value;
		}

		public override void deserialize(SerializationContext context, Dictionary<string, object> values)
		{
			base.deserialize(context, values);
			previous = current;
		}
	}
}
