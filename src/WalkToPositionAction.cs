using BehaviourTree;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Action node that makes the person, who's behaviour tree is being run, walk towards a position.
/// </summary>
public class WalkToPositionAction : Node
{
    public const string speedLimitKey = "WalkToPositionAction_speedLimit";
	private const float avoidanceRadius = 0.25f;
	private const float avoidanceRadiusSqr = avoidanceRadius * avoidanceRadius;

	/// <summary>
	/// The true position, we slowly walk towards.
	/// </summary>
	private Vector3 position;
	private Person person;
	private float goalRangeSquared;
	private bool walkingOnTerrain;

	private string inPosition;

	private bool avoidPeople = true;

	/// <summary>
	/// Only saved for multiplayer, so the first-tick check matches on every client after a load.
	/// </summary>
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool justStarted = true;
	[SerializedReference, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Person nearbyPerson;

	private class PersonBinFilter : Park.IPersonBinFilter
	{
		private Person person;
		private Vector3 aheadPosition;
		private float deltaTime;

		public void setCurrentData(Person person, Vector3 aheadPosition, float deltaTime)
		{
			this.person = person;
			this.aheadPosition = aheadPosition;
			this.deltaTime = deltaTime;
		}

		/// <summary>
		/// Keeps a person whose predicted spot (three frames ahead) lies within 0.25 of our
		/// look-ahead point. A tired walker (over 0.7) ignores anyone who is less tired.
		/// </summary>
		public bool filter(Person nearbyPerson)
		{
			if (nearbyPerson == person ||
			    !SerializedMonoBehaviour.exists(nearbyPerson) ||
			    person.Tiredness > 0.7f && person.Tiredness > nearbyPerson.Tiredness)
			{
				return false;
			}
			
			Vector3 nearbyPersonNextFramePosition = nearbyPerson.currentPosition + nearbyPerson.velocity * deltaTime * 3;
			float sqrDist = (aheadPosition - nearbyPersonNextFramePosition).sqrMagnitude;
			if (sqrDist < avoidanceRadiusSqr)
			{
				return true;
			}

			return false;
		}
	}

	private PersonBinFilter personBinFilter = new PersonBinFilter();

	/// <summary>
	/// Default goal range is 0.3, which is 0.09 squared.
	/// </summary>
	public WalkToPositionAction(string inPosition, bool walkingOnTerrain = false) : this(inPosition, 0.3f, walkingOnTerrain)
	{
	}

	public WalkToPositionAction(string inPosition, float goalRange, bool walkingOnTerrain = false)
	{
		this.inPosition = inPosition;

		this.walkingOnTerrain = walkingOnTerrain;
		goalRangeSquared = goalRange * goalRange;
	}

	public WalkToPositionAction setAvoidPeople(bool avoidPeople)
	{
		this.avoidPeople = avoidPeople;
		return this;
	}

	public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		person = dataContext.person;
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			person.onMoved();
		}

		position = dataContext.getVector3(inPosition);
		
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			justStarted = true;
		}
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		Vector3 dVec = position - person.currentPosition;
		Vector3 dVec2D = dVec;
		dVec2D.y = 0;
		float distanceSqr = dVec2D.sqrMagnitude;

		bool isInRange = distanceSqr < goalRangeSquared;
		bool isInBlock = false;

		if (isInRange)
		{
			isInBlock = walkingOnTerrain || person.currentBlock == dataContext.gameController.park.blockData.getBlock(position);
		}

		// justStarted makes the node move at least once, even when it starts inside range.
		if (!justStarted && isInRange && isInBlock)
		{
			return Result.SUCCESS;
		}

		person.interpolateMovement();

		// If it's close in 2d space, but for some reason it's not in the block or close in 3d space and it's still really close in 2d, just snap it into position.
		float heightDifferenceSqr = dVec.y * dVec.y;
		// Snap only when the gap is mostly vertical and the horizontal distance is under half the
		// goal range (a quarter of it squared).
		if (isInRange && !isInBlock && heightDifferenceSqr > goalRangeSquared && heightDifferenceSqr > distanceSqr && distanceSqr < goalRangeSquared / 4.0f)
		{
			person.currentPosition = position;
		}

		justStarted = false;

		Vector3 currentPosition = person.currentPosition;
		
		float walkingSpeed = person.calculateWalkingSpeed();

		if (dataContext.containsFloat(speedLimitKey))
		{
			float speedLimit = dataContext.getFloat(speedLimitKey);
			
			// float.MaxValue means no limit.
			if (speedLimit < float.MaxValue)
			{
				walkingSpeed = Mathf.Min(walkingSpeed, speedLimit);
			}
		}

		if (walkingSpeed == 0)
		{
			person.setAnimationSpeedFromWalkingSpeed(0);
			person.velocity = Vector3.zero;
			// Stays RUNNING while speed is zero, so the walk picks up again once speed returns.
			return Result.RUNNING;
		}

		Vector3 wantedVelocity = dVec.normalized * walkingSpeed;

		if (avoidPeople)
		{
			// If the person is visible, person avoidance becomes an important aspect.
			// If a person is nearby that we may bump into (including taking into account already avoiding), we actually avoid that person
			// and don't go for the person just straight.
			if (person.isVisible || CommandController.Instance.isInMultiplayerMode())
			{
				// We are going to look ahead into the fut and see if we actually can walk towards our target without navigating around other people first.
				Vector3 aheadPosition = currentPosition + person.velocity * deltaTime * 3;

				// Only calculate this once in a a while to save performance.
				if ((CommandController.Instance.logicTickCount() + person.logicFrameOffset) % 2 == 0)
				{
					personBinFilter.setCurrentData(person, aheadPosition, deltaTime);
					nearbyPerson = GameController.Instance.park.getPersonFromBins(currentPosition, position,
						personBinFilter);
				}

				if (SerializedMonoBehaviour.exists(nearbyPerson))
				{
					Vector3 nearbyPersonNextFramePosition =
						nearbyPerson.currentPosition + nearbyPerson.velocity * deltaTime * 3;
					float sqrDist = (aheadPosition - nearbyPersonNextFramePosition).sqrMagnitude;
					if (sqrDist < avoidanceRadiusSqr)
					{
						Vector3 push = (aheadPosition - nearbyPersonNextFramePosition).normalized *
						               (1 - (sqrDist / avoidanceRadiusSqr));
						push.y = 0;
						// This person is in our way, we apply some velocity away from that person to our desired velocity.
						wantedVelocity += push;
					}
				}
			}
		}

		Vector3 acceleration = wantedVelocity - person.velocity;
		const float accelFactor = 3.0f;
		// Closes about 3× the velocity gap per second.
		acceleration *= accelFactor;

		person.velocity += acceleration * deltaTime;

		person.velocity = Vector3.ClampMagnitude(person.velocity, walkingSpeed);

		Vector3 movement = person.velocity * deltaTime;
		if (SerializedMonoBehaviour.exists(person.currentBlock))
		{
			movement *= person.currentBlock.slopeDistanceMultiplier;
		}

		float distSqrToGoal = dVec.sqrMagnitude;
		float moveDistSqr = movement.sqrMagnitude;
		
		Vector3 newPosition;
		if (moveDistSqr > distSqrToGoal)
		{
			// Never steps past the goal.
			movement = movement.normalized * Mathf.Sqrt(distSqrToGoal);
			
			newPosition = position;
		}
		else
		{
			newPosition = currentPosition + movement;
			// Keeps the step inside the tile cells spanned by the current position and the goal,
			// 0.001 inside their edges, so it can't slip across a tile it wouldn't cross.
			newPosition.x = Mathf.Clamp(newPosition.x, Mathf.Min(Mathf.FloorToInt(currentPosition.x), Mathf.FloorToInt(position.x)) + 0.001f, Mathf.Max(Mathf.CeilToInt(currentPosition.x),Mathf.CeilToInt(position.x)) - 0.001f);
            newPosition.y = Mathf.Clamp(newPosition.y, Mathf.Min(MathUtility.floorToTileY(currentPosition.y), MathUtility.floorToTileY(position.y)) + 0.001f, Mathf.Max(MathUtility.ceilToTileY(currentPosition.y), MathUtility.ceilToTileY(position.y)) - 0.001f);
            newPosition.z = Mathf.Clamp(newPosition.z, Mathf.Min(Mathf.FloorToInt(currentPosition.z), Mathf.FloorToInt(position.z)) + 0.001f, Mathf.Max(Mathf.CeilToInt(currentPosition.z),Mathf.CeilToInt(position.z)) - 0.001f);
		}
		
		if (walkingOnTerrain)
		{
			newPosition.y = dataContext.gameController.park.getHeightAt(newPosition);
		}
		else if (SerializedMonoBehaviour.exists(person.currentBlock) && person.currentBlock.enforceGuestYPosition())
		{
			newPosition.y = person.currentBlock.getTopSideY(newPosition);
		}

		person.setAnimationSpeedFromWalkingSpeed(person.velocity.magnitude);
		person.currentPosition = newPosition;
		// Tiredness rises with the distance actually walked.
		person.Tiredness += movement.magnitude / person.getUnitsToWalkUntilTired();

		var velocityCleaned = person.velocity;
		velocityCleaned.y = 0;
		if (velocityCleaned != Vector3.zero)
		{
			person.currentRotation = Quaternion.LookRotation(velocityCleaned);
		}

		person.lerpRotation();

		return Result.RUNNING;
	}
}
