/*
 * Seats an employee in a reserved training room slot, or puts it on a treadmill slot. It trains
 * the employee until it gains one experience level, reaches the maximum level, stops training or
 * loses the room, and then sends it to the room exit. The slot is reserved on entry and released
 * on leaving. Initialize queues start on the main thread, which may run a short sit-down
 * coroutine. Leaving stops that coroutine, places the person on the seat and triggers the stand-up
 * animation.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class TrainingBehaviour : PersonBehaviour
{
	[SerializedReference]
	public TrainingRoom trainingRoom;

	[Serialized]
	public int trainingSlotIndex;

	private Employee employee;

	private Coroutine coroutineSitDownTransition;

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		if (SerializedMonoBehaviour.exists(trainingRoom))
		{
			trainingRoom.reserveTrainingSlotIndex(trainingSlotIndex, person as Employee);
		}
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
	}

	/// <summary>
	/// Treadmill slots use the raw slot position; other slots add the person's sitting offset.
	/// </summary>
	private Vector3 getTrainingSlotSeatPosition(int trainingSlotIndex)
	{
		Vector3 positionForTrainingSlot = trainingRoom.getPositionForTrainingSlot(trainingSlotIndex);
		if (!trainingRoom.isTrainingSlotTreadmill(trainingSlotIndex))
		{
			positionForTrainingSlot += person.getSittingOffset();
		}
		return positionForTrainingSlot;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		if (SerializedMonoBehaviour.exists(trainingRoom))
		{
			trainingRoom.releaseTrainingSlotIndex(trainingSlotIndex, person as Employee);
		}
		if (coroutineSitDownTransition != null)
		{
			ExecuteOnMainThread.add(delegate
			{
				stopSitDownTransition();
			});
		}
		// Places the person on the seat before writeTransform is turned back on.
		person.previousPosition = person.currentPosition = getTrainingSlotSeatPosition(trainingSlotIndex);
		person.previousRotation = person.currentRotation = trainingRoom.getRotationForTrainingSlot(trainingSlotIndex);
		person.writeTransform = true;
		ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(person.animator, Person.animationTriggerSitDown);
		ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Person.animationTriggerStandUp);
		base.onChangeAwayFromThisBehaviour();
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		employee = person as Employee;
		ExecuteOnMainThread.add(delegate
		{
			start();
		});
	}

	private void start()
	{
		// Animates the move only when the person stands more than 0.01 units from the slot
		// position.
		if (!(Vector3.Distance(trainingRoom.getPositionForTrainingSlot(trainingSlotIndex), person.interpolatedPosition) <= 0.01f))
		{
			sitDownTransition();
		}
		// From here the coroutine moves the transform, while currentPosition is set to the seat
		// straight away.
		person.writeTransform = false;
		person.currentRotation = trainingRoom.getRotationForTrainingSlot(trainingSlotIndex);
		person.currentPosition = getTrainingSlotSeatPosition(trainingSlotIndex);
		if (trainingRoom.isTrainingSlotTreadmill(trainingSlotIndex))
		{
			person.setAnimationSpeedFromWalkingSpeed(1f);
			return;
		}
		person.animator.SetFloat(Person.animationParamSittingType, 2f);
		person.animator.ResetTrigger(Person.animationTriggerStandUp);
		person.animator.SetTrigger(Person.animationTriggerSitDown);
		person.setAnimationSpeedFromWalkingSpeed(0f);
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (employee.experienceLevel >= employee.getMaxExperienceLevel() || !employee.isTraining)
		{
			person.instantlyChangeBehaviour<WalkToTrainingRoomExitBehaviour>();
			return;
		}
		// Tiredness falls by deltaTime times about 0.00111, a twentieth of the rate used while
		// taking a break.
		employee.Tiredness += deltaTime * -0.011111111f * 0.1f;
		int experienceLevel = employee.experienceLevel;
		// Each call adds deltaTime/300 units, so one unit takes 300 units of deltaTime, matching
		// the 300 used in getDescription.
		employee.receiveTraining(deltaTime / 300f);
		// Leaves after any level gain, so one session trains at most one level.
		if (employee.experienceLevel > experienceLevel)
		{
			employee.setIsTraining(isTraining: false);
			person.instantlyChangeBehaviour<WalkToTrainingRoomExitBehaviour>();
		}
		else if (!SerializedMonoBehaviour.exists(trainingRoom))
		{
			person.instantlyChangeBehaviour<WalkToTrainingRoomExitBehaviour>();
		}
	}

	private void sitDownTransition()
	{
		coroutineSitDownTransition = person.StartCoroutine(animateSitDownTransition(person.currentPosition, person.currentRotation));
	}

	private void stopSitDownTransition()
	{
		if (coroutineSitDownTransition != null)
		{
			person.StopCoroutine(coroutineSitDownTransition);
			coroutineSitDownTransition = null;
		}
	}

	private IEnumerator animateSitDownTransition(Vector3 startPosition, Quaternion startRotation)
	{
		float t = 0f;
		Vector3 endPosition = trainingRoom.getPositionForTrainingSlot(trainingSlotIndex);
		if (!trainingRoom.isTrainingSlotTreadmill(trainingSlotIndex))
		{
			endPosition += person.getSittingOffset();
		}
		Quaternion targetRotation = trainingRoom.getRotationForTrainingSlot(trainingSlotIndex);
		while (t < 1f)
		{
			// t grows by the frame time divided by 0.56 and is clamped to 1, so the move takes
			// about 0.56 seconds; at 0.02 seconds per frame that is 28 frames.
			t = Mathf.Clamp01(t + Time.deltaTime / 0.56f);
			person.transform.SetPositionAndRotation(Vector3.Lerp(startPosition, endPosition, t), Quaternion.Lerp(startRotation, targetRotation, t));
			yield return null;
		}
		coroutineSitDownTransition = null;
	}

	public override int getTickInterval()
	{
		return 50;
	}

	public override string getDescription()
	{
		// The remaining time is the units needed for the next level times 300, rounded, so 1.5
		// units give 450.
		return I18N.GetString("Training") + " - " + TextUtility.formatTime(Mathf.RoundToInt((float)employee.calculateTrainingUnitsRequiredForNextLevel() * 300f));
	}
}
