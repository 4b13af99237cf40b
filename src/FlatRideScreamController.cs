/*
 * Makes riders on a flat ride part scream. Each ride cycle start sets the crowd size to the number
 * of seats and draws a random sensitivity. Update checks speed and tilt every 0.25 seconds and may
 * trigger a scream. The component starts disabled and only runs while its renderer is visible.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatRideScreamController : MonoBehaviour
{
	private ScreamController screamController = new ScreamController();

	private List<Seat> seats = new List<Seat>();

	private float evaluationCooldown;

	private Vector3 lastPosition;

	private float randomThreshold;

	private void Awake ()
	{
		GetComponentInParent<FlatRide>().OnStartRideCycle += new Attraction.OnStartRideCycleHandler(onStartRideCycle);
		screamController.transform = transform;
	}

	private void Start () {
		OnBecameInvisible();
	}

	public void addSeat (Seat seat)
	{
		seats.Add(seat);
	}

	private void onStartRideCycle ()
	{
		int people = 0;
		foreach (Seat item in seats)
		{
			people++;
		}
		screamController.people = people;
		screamController.setVolume(0.5f);
		randomThreshold = Random.Range(0.75f, 1.5f);
	}

	private void Update ()
	{
		screamController.update(Time.deltaTime);
		evaluationCooldown -= Time.deltaTime;

		if (evaluationCooldown < 0f)
		{
			// Speed is the displacement per frame over deltaTime, times 3. With randomThreshold at
			// 1, screaming needs a speed above about 6.94 or an up·up tilt below 0.35, and then a
			// 25% roll.
			float speed = (transform.position - lastPosition).magnitude / Time.deltaTime * 3f;
			screamController.shouldBeScreaming = ((speed > 25f * randomThreshold * 0.2777778f || Vector3.Dot(transform.up, Vector3.up) < 0.35f * randomThreshold) && Random.value < 0.25f);
			evaluationCooldown = 0.25f;

			if (screamController.shouldBeScreaming)
			{
				// After a scream is triggered, the next check waits 2–6 seconds; between checks
				// shouldBeScreaming is set to false.
				evaluationCooldown = Random.Range(2f, 6f);
			}
		}
		else
		{
			screamController.shouldBeScreaming = false;
		}

		lastPosition = transform.position;
	}

	private void OnBecameVisible () {
		enabled = true;
	}

	private void OnBecameInvisible () {
		enabled = false;
	}
}
