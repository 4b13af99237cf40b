/*
 * Turns a person's head toward nearby people through animator parameters and a head layer. Every 5
 * to 15 seconds LateUpdate may drop the current target and calls findNewLookAtTarget, which locks
 * onto someone within 5 units and 75 degrees of the body's facing, chosen at random by interest.
 * Each frame the head rotation eases toward the target, or straight ahead when there is none, and
 * the head layer's weight fades in or out as tracking starts or stops. Kill fades the layer out
 * and then destroys the component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadLook : MonoBehaviour
{
	private Person person;

	private Vector3 currentLookAt;

	private Quaternion currentRotation;

	private int headLayerIndex;

	private bool isTracking;

	private bool isKilled = false;

	private const float fovAngleLimit = 75f;

	private const float lookRadius = 5f;

	/// <summary>
	/// Passed to getNearbyPersons on each search and read back afterward.
	/// </summary>
	private List<SortedList<uint, Person>> nearbyPersonLists = new List<SortedList<uint, Person>>(2);

	private Person lookAtLockedOn = null;

	private float remainingLockTimeCountdown;

	private void Awake()
	{
		person = GetComponentInParent<Person>();

		headLayerIndex = person.animator.GetLayerIndex("Head Layer");
		currentLookAt = person.head.transform.position + person.transform.forward;
		Vector3 forward = currentLookAt - person.head.transform.position;
		currentRotation = Quaternion.LookRotation(forward, Vector3.Cross(person.transform.forward, Vector3.down));
		person.animator.SetFloat(Person.animationParamHeadVertical, 0f);
		person.animator.SetFloat(Person.animationParamHeadHorizontal, 0f);
		// A person that is already hidden at start disables the component, just as becoming
		// invisible later would.
		if (!person.isVisible)
		{
			OnBecameInvisible();
		}
	}

	public void Kill()
	{
		StartCoroutine(stopAndKill());
	}


	private void findNewLookAtTarget()
	{
		if (person.IsConsuming)
		{
			return;
		}


		GameController.Instance.park.getNearbyPersons(person.transform.position, lookRadius, nearbyPersonLists);

		if (nearbyPersonLists.Count <= 0)
		{
			return;
		}

		for (int i = 0; i < nearbyPersonLists.Count; i++)
		{
			SortedList<uint, Person> nearbyPersons = nearbyPersonLists[i];
			for (int j = 0; j < nearbyPersons.Count; j++)
			{
				Person personToConsider = nearbyPersons.Values[j];

				Vector3 direction = personToConsider.transform.position - person.head.transform.position;
				// first check: consider angle change
				var angle = Vector3.Angle(person.transform.forward, direction);
				if (angle > fovAngleLimit)
				{
					continue;
				}

				// second check: don't switch away from a more interesting target
				if (lookAtLockedOn != null && lookAtLockedOn.getVisualInterestValue() > personToConsider.getVisualInterestValue())
				{
					continue;
				}

				// Acceptance is random, with a chance equal to the candidate's visual interest, so
				// an interest of 0.3 is taken about three times in ten; the first accepted
				// candidate ends the search.
				if (UnityEngine.Random.value <= personToConsider.getVisualInterestValue())
				{
					lookAtLockedOn = personToConsider;
					return;
				}
			}
		}
	}


	private void LateUpdate()
	{
		remainingLockTimeCountdown -= Time.deltaTime;

		// check if we need to pick a new lookAtLockedOn target
		if (remainingLockTimeCountdown < 0f)
		{
			// When this 20% roll keeps the old target, the search can only replace it with someone
			// at least as interesting.
			if (UnityEngine.Random.value < 0.2f)
			{
				// got bored, so stop looking at the target
				lookAtLockedOn = null;
			}
			findNewLookAtTarget();
			// ensure the next one is found a little later
			remainingLockTimeCountdown = UnityEngine.Random.Range(5f, 15f);
			// this might still be the old value, if we didn't find a better one
		}

		Vector3 lookAt = person.head.transform.position + person.transform.forward;
		if (lookAtLockedOn != null)
		{
			Vector3 direction = lookAtLockedOn.transform.position - person.head.transform.position;

			// check the angle change
			var angle = Vector3.Angle(person.transform.forward, direction);
			// Leaving the 75-degree cone or the 5-unit radius (squared, 25) drops the target and
			// returns, so this frame's head rotation is not updated.
			if (angle > fovAngleLimit || direction.sqrMagnitude > lookRadius * lookRadius)
			{
				lookAtLockedOn = null;
				return;
			}

			// we got another person to look at.
			lookAt = lookAtLockedOn.transform.position;
			Person createdPerson = lookAtLockedOn.GetComponent<Person>();
			if (createdPerson != null)
			{
				lookAt = createdPerson.head.transform.position;
			}

			// was tracking off?
			if (!isTracking)
			{
				StartCoroutine(startTracking());
			}
		}
		else
		{
			// no target, so stop tracking.
			if (isTracking)
			{
				StartCoroutine(stopTracking());
			}
		}


		Quaternion toRotation = Quaternion.LookRotation(lookAt - person.head.transform.position, person.transform.up);
		// Multiplying by the inverse body rotation makes the look rotation relative to the body's
		// facing.
		toRotation = Quaternion.Inverse(person.transform.rotation) * toRotation;

		// Tiredness slows the turn: Tiredness 0 gives a speed of 3.5 and Tiredness 1 gives 2.5.
		float turnSpeed = 2.5f + (1f - person.Tiredness) * 1f;
		currentRotation = Quaternion.Lerp(currentRotation, toRotation, Time.deltaTime * turnSpeed);

		// DeltaAngle yields a signed angle; for example, a euler y of 350 gives 10, and a euler y
		// of 10 gives -10.
		float yaw = Mathf.DeltaAngle(currentRotation.eulerAngles.y, 0f);
		float pitch = Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0f);
		person.animator.SetFloat(Person.animationParamHeadVertical, yaw);
		person.animator.SetFloat(Person.animationParamHeadHorizontal, pitch);
	}

	private void OnBecameVisible()
	{
		// isKilled keeps a component that is being killed from re-enabling itself when the person
		// becomes visible.
		if (!isKilled)
		{
			enabled = true;
		}
	}

	private void OnBecameInvisible()
	{
		enabled = false;
	}

	private IEnumerator startTracking()
	{
		isTracking = true;
		float t = 0f;
		while (t < 1f)
		{
			// t climbs at twice the frame time, so the fade takes about half a second.
			t = Mathf.Clamp01(t + Time.deltaTime * 2f);
			person.animator.SetLayerWeight(headLayerIndex, Mathfx.Hermite(0f, 1f, t));
			yield return null;
		}
	}

	private IEnumerator stopTracking()
	{
		isTracking = false;
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 2f);
			person.animator.SetLayerWeight(headLayerIndex, Mathfx.Hermite(1f, 0f, t));
			yield return null;
		}
	}

	private IEnumerator stopAndKill()
	{
		// Disabling stops LateUpdate, but coroutines on a disabled component keep running, so the
		// fade-out finishes before Destroy.
		isKilled = true;
		enabled = false;
		yield return StartCoroutine(stopTracking());
		Destroy(this);
	}
}
