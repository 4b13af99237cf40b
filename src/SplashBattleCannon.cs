/*
 * Drives a water cannon on a splash-battle ride car. When its timers allow, Update picks a ride
 * target, a guest on the ride or a nearby person, then aims a twenty-point LineRenderer beam at it
 * in an arc that grows with activeProgress. The drawn points chase their computed places, so the
 * stream trails and sways as the aim wobbles. setActive ties the looping sound to the active flag,
 * and setUsable turns firing on or off from outside.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SplashBattleCannon : MonoBehaviour
{
	public const float shootDistance = 3f;
	public CaldavoEvent runloopSound;
	public Vector3 sideForward;
	public Transform gun;
	/// <summary>
	/// Where each beam point should be this frame; positions holds the points actually drawn, which
	/// move toward these at a capped speed.
	/// </summary>
	private Vector3[] targetPositions = new Vector3[20];
	private Vector3[] positions = new Vector3[20];
	private LineRenderer lineRenderer;
	private Car car;
	private float targetLockTimer;
	private float cooldownTimer;
	/// <summary>
	/// 0 when retracted and 1 when fully firing; it scales beam width, arc height and gun turn
	/// speed.
	/// </summary>
	private float activeProgress;
	private bool active;
	private bool usable = true;
	private float wobbleTimer;
	private Transform target;
	private Vector3 aimAtPosition;
	private Vector3 targetAimAtPosition;
	private Vector3 wobbledTargetAimAtPosition;
	private const float targetDotLimit = 0.75f;

	private void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		car = GetComponentInParent<Car>();
	}

	private void Update()
	{
		// An idle cannon does nothing unless it is usable and its gun is on screen; one still
		// fading out keeps updating until activeProgress reaches 0.
		if ((activeProgress <= 0f && (!usable || !ExtensionMethods.IsSeenByCamera(gun.position))) || car == null || car.track == null)
		{
			return;
		}
		cooldownTimer -= Time.deltaTime;
		wobbleTimer -= Time.deltaTime;
		targetLockTimer -= Time.deltaTime;
		Vector3 worldSideForward = car.transform.TransformDirection(sideForward);
		if (usable && cooldownTimer < 0f && targetLockTimer < 0f)
		{
			bool foundTarget = false;
			// Three searches in four first try the ride's targets, starting at a random index so
			// no target is favoured; a target qualifies only if it is not the current one and
			// faces the gun.
			if (Random.Range(0, 4) != 0)
			{
				IList<SplashBattleTarget> targets = ((SplashBattle)car.track.TrackedRide).getTargets();
				int startIndex = Random.Range(0, targets.Count);
				for (int i = 0; i < targets.Count; i++)
				{
					SplashBattleTarget splashBattleTarget = targets[(i + startIndex) % targets.Count];
					if (splashBattleTarget.transform != target && Vector3.Dot(splashBattleTarget.transform.forward, gun.transform.position - splashBattleTarget.transform.position) > targetDotLimit && isValidAimPosition(splashBattleTarget.transform.position, worldSideForward))
					{
						target = splashBattleTarget.transform;
						foundTarget = true;
						break;
					}
				}
			}
			// Guests and then nearby people each get one chance in three, and only if nothing has
			// been found yet.
			if (!foundTarget && Random.Range(0, 3) == 0)
			{
				IList<Guest> guests = car.track.TrackedRide.getGuestsOnRide();
				int startIndex = Random.Range(0, guests.Count);
				for (int i = 0; i < guests.Count; i++)
				{
					Guest guest = guests[(i + startIndex) % guests.Count];
					if (guest.currentBehaviour is OnAttractionBehaviour && isValidAimPosition(guest.transform.position, worldSideForward))
					{
						target = guest.transform;
						foundTarget = true;
						break;
					}
				}
			}
			if (!foundTarget && Random.Range(0, 3) == 0)
			{
				List<SortedList<uint, Person>> peopleLists = (car.train as SplashBattleTrain).getNearbyPeopleLists();
				int startListIndex = Random.Range(0, peopleLists.Count);
				for (int listIndex = 0; listIndex < peopleLists.Count && !foundTarget; listIndex++)
				{
					SortedList<uint, Person> people = peopleLists[(listIndex + startListIndex) % peopleLists.Count];
					int startPersonIndex = Random.Range(0, people.Count);
					for (int personIndex = 0; personIndex < people.Count; personIndex++)
					{
						Person person = people.Values[(personIndex + startPersonIndex) % people.Count];
						if (isValidAimPosition(person.transform.position, worldSideForward))
						{
							if (!CommandController.Instance.isInMultiplayerMode())
							{
								// Outside multiplayer, a person taken as a target walks faster for
								// 5 seconds.
								person.setIncreasedWalkingSpeedTimer(5f);
							}
							target = person.transform;
							foundTarget = true;
							break;
						}
					}
				}
			}
			if (foundTarget)
			{
				setActive(true);
				targetLockTimer = Random.Range(3f, 8f);
				// A cannon that had fully faded restarts its beam just in front of the muzzle, so
				// it does not sweep in from old points.
				if (activeProgress <= 0f)
				{
					aimAtPosition = target.position;
					targetAimAtPosition = target.position;
					Vector3 startPosition = gun.transform.position + gun.transform.forward * 0.1f;
					for (int i = 0; i < targetPositions.Length; i++)
					{
						targetPositions[i] = startPosition;
						positions[i] = startPosition;
					}
				}
			}
			else
			{
				cooldownTimer = Random.Range(2f, 6f);
			}
		}
		if (targetLockTimer < 0f)
		{
			setActive(false);
		}
		Vector3 aimTarget = Vector3.zero;
		bool hasAimTarget = false;
		if (active)
		{
			// At 8 per second, activeProgress goes from 0 to 1 in 0.125 seconds.
			activeProgress = Mathf.Clamp01(activeProgress + Time.deltaTime * 8f);
			if (target != null)
			{
				aimTarget = target.position;
				hasAimTarget = true;
			}
		}
		else
		{
			activeProgress = Mathf.Clamp01(activeProgress - Time.deltaTime * 8f);
			aimTarget = transform.position + transform.forward;
			hasAimTarget = true;
		}
		// Every 0.1 to 0.3 seconds the aim point is refreshed and jittered by up to 0.35 units;
		// aimAtPosition then eases toward the true point at 4 per second and toward the jittered
		// one at 0.5 per second.
		if (wobbleTimer < 0f)
		{
			targetAimAtPosition = aimTarget;
			wobbledTargetAimAtPosition = aimTarget;
			wobbledTargetAimAtPosition += Random.insideUnitSphere * 0.35f;
			wobbleTimer = Random.Range(0.1f, 0.3f);
		}
		aimAtPosition = Vector3.Lerp(aimAtPosition, targetAimAtPosition, Time.deltaTime * 4f);
		aimAtPosition = Vector3.Lerp(aimAtPosition, wobbledTargetAimAtPosition, Time.deltaTime / 2f);
		Vector3 aimDirection = aimAtPosition - transform.position;
		for (int i = 0; i < targetPositions.Length; i++)
		{
			float progress = (float)i / (float)(targetPositions.Length - 1);
			Vector3 targetPosition = transform.position + aimDirection * progress;
			float aimDistance = aimDirection.magnitude;
			float arcPosition = Mathf.Lerp(-aimDistance, aimDistance, progress);
			// The added parabola is zero at both ends and peaks mid-beam: with an aim distance of
			// 2 at full progress, arcPosition is 0 halfway along, so the bump is (0 + 4) * 0.1 =
			// 0.4 units.
			targetPosition.y = Mathf.Lerp(transform.position.y, aimAtPosition.y, progress) + (-Mathf.Pow(arcPosition, 2f) + Mathf.Pow(aimDistance, 2f)) * 0.1f * activeProgress;
			targetPositions[i] = targetPosition;
			float remainingDistance = Vector3.Distance(positions[i], targetPositions[i]);
			// Speed is 16 times the remaining distance, with that distance capped at 0.2, so
			// points close in smoothly and never move faster than 3.2 units per second.
			positions[i] = Vector3.MoveTowards(positions[i], targetPositions[i], Time.deltaTime * 16f * Mathf.Min(0.2f, remainingDistance));
		}
		lineRenderer.SetPositions(positions);
		lineRenderer.positionCount = positions.Length;
		// Width falls with the square of progress, so half progress gives a quarter width.
		lineRenderer.widthMultiplier = 0.05f * activeProgress * activeProgress;
		if (active)
		{
			if (hasAimTarget)
			{
				gun.transform.rotation = Quaternion.Lerp(gun.transform.rotation, Quaternion.LookRotation(positions[1] - positions[0], Vector3.up), Time.deltaTime * 5f * activeProgress * activeProgress);
			}
			// Short-circuiting keeps a null target from being read; a target that has left the
			// firing zone ends firing with a 2 to 8 second cooldown.
			if (!hasAimTarget || !isValidAimPosition(target.transform.position, worldSideForward))
			{
				setActive(false);
				cooldownTimer = Random.Range(2f, 8f);
			}
		}
	}

	private bool isValidAimPosition(Vector3 position, Vector3 worldSideForward)
	{
		// The offset from the gun is projected on worldSideForward without normalising, so with a
		// unit sideForward a point must lie over 0.75 units out to that side and under 3 units
		// from the gun.
		return Vector3.Dot(worldSideForward, position - gun.transform.position) > targetDotLimit && Vector3.Distance(gun.transform.position, position) < shootDistance;
	}

	public void setUsable(bool usable)
	{
		this.usable = usable;
		if (!usable)
		{
			setActive(false);
			return;
		}
		// Re-enabling delays the first search by 1 to 5 seconds.
		cooldownTimer = Random.Range(1f, 5f);
	}

	private void setActive(bool active)
	{
		// Only real changes start or stop the looping sound, so repeated calls from Update are
		// harmless.
		if (this.active == active)
		{
			return;
		}
		this.active = active;
		if (active)
		{
			runloopSound.playFlat(transform, true);
			return;
		}
		runloopSound.stop(-1f);
	}
}
