/*
 * Keeps a standing person watching a position for a random 15–45 seconds, then waits for the cheer
 * animation and succeeds. initialize queues two coroutines on the person: one fades in the head
 * layer, the other keeps glancing vertically. Each tick, run eases a head rotation toward the
 * target and feeds it to the animator. stopLookAround ends the glancing loop at the finish.
 * remainingDuration and waitingForCheerEnd are serialized, so a restored node continues its
 * countdown.
 */
using System.Collections;
using BehaviourTree;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

public class WatchAttractionAction : Node
{
	private string inWatchedPosition;
	private Person person;
	private Quaternion currentHeadRotation;
	private Quaternion rotateHeadTo;
	/// <summary>
	/// Kept so stopLookAround can stop the endless lookAround loop; the tracking coroutine ends by
	/// itself.
	/// </summary>
	private Coroutine lookAroundCoroutine;

	[Serialized]
	private float remainingDuration;

	[Serialized]
	private bool waitingForCheerEnd;

	public WatchAttractionAction(string inWatchedPosition)
	{
		this.inWatchedPosition = inWatchedPosition;
	}

	public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;
		person.velocity = Vector3.zero;
		person.setAnimationSpeedFromWalkingSpeed(0);

		ExecuteOnMainThread.add(startTracking);
		ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamHeadVertical, 0);

		Vector3 dir = dataContext.getVector3(inWatchedPosition) - person.currentPosition;
		rotateHeadTo = Quaternion.LookRotation(dir, person.interpolatedUp);
		// Converts the world look rotation into one relative to the body's interpolated rotation.
		rotateHeadTo = Quaternion.Inverse(person.interpolatedRotation) * rotateHeadTo;

		ExecuteOnMainThread.add(startLookAround);

		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			// Set only on fresh starts; a multiplayer restore keeps the serialized countdown and
			// cheer state.
			remainingDuration = RandomGenerator.Instance().Range(15f, 45f);
			waitingForCheerEnd = false;
		}
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		remainingDuration -= deltaTime;
		// Tiredness 0 gives a speed of 3.5 per second; tiredness 1 gives 2.5.
		float lerpSpeed = 2.5f + (1 - person.Tiredness) * 1;

		// The head eases toward the watched direction at lerpSpeed per second.
		currentHeadRotation = Quaternion.Lerp(currentHeadRotation, rotateHeadTo, deltaTime * lerpSpeed);

		// DeltaAngle returns the signed shortest angle, so an Euler x of 350 is sent as 10.
		ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamHeadHorizontal,
			Mathf.DeltaAngle(currentHeadRotation.eulerAngles.x, 0));

		if (remainingDuration > 0)
		{
			return Result.RUNNING;
		}

		// The flag starts the cheer wait once instead of restarting it each tick.
		if (!waitingForCheerEnd)
		{
			waitForAnimation(Person.animationCheer);
			waitingForCheerEnd = true;
		}

		tickWaitingForAnimation(deltaTime);
		if (isWaitingForAnimation()) return Result.RUNNING;

		ExecuteOnMainThread.add(stopLookAround);

		return Result.SUCCESS;
	}

	private void startTracking()
	{
		person.StartCoroutine(startTrackingAnim());
	}

	private void startLookAround()
	{
		lookAroundCoroutine = person.StartCoroutine(lookAround());
	}

	public void stopLookAround()
	{
		if (!SerializedMonoBehaviour.exists(person) || lookAroundCoroutine == null) return;
		
		person.StopCoroutine(lookAroundCoroutine);
	}

	private IEnumerator startTrackingAnim()
	{
		float t = 0;
		while (t < 1)
		{
			// The doubled step fades the head layer in over about half a second.
			t = Mathf.Clamp01(t + Time.deltaTime * 2);
			person.animator.SetLayerWeight(Person.animationHeadLayerIndex, Mathfx.Hermite(0, 1, t));
			yield return null;
		}

		yield break;
	}

	/// <summary>
	/// Lets the guest look away after a certain time to simulate that they are getting bored.
	/// Is ran on the game loop thread, so only sets animation triggers and starts coroutines.
	/// Guest will finish tracking when reaching 0 head rotation, we don't worry about that here.
	/// </summary>
	/// <returns></returns>
	private IEnumerator lookAround()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(2f, 6f));

			float t = 0;
			float fromRotation = person.animator.GetFloat(Person.animationParamHeadVertical);
			float toRotation = Random.Range(-20f, 20f);
			while (t < 1)
			{
				// Each glance blends to a random angle within ±20 over about one second.
				t = Mathf.Clamp01(t + Time.deltaTime);
				person.animator.SetFloat(Person.animationParamHeadVertical, Mathfx.Hermite(fromRotation, toRotation, t));
				yield return null;
			}

			yield return null;
		}
	}
}
