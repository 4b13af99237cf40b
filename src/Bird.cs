/*
 * Moves one bird of a Flock each frame through ObjectEventManager's eventUpdate. While flying, the
 * bird adds the flocking rules into a capped, damped velocity. When it reaches a LANDING target it
 * runs the perchingBehaviour coroutine, which descends to the terrain and then idles with random
 * hops and head dips. Birds share their Flock's target, state and birds array, and the rules read
 * the other birds' perched flags and velocities. Unperching at random, on a shockwave or under the
 * cursor switches the flock back to FLYING, and chirps play on a random countdown unless it is
 * raining.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bird : MonoBehaviour, IUpdateEvent
{
	[System.NonSerialized]
	public static readonly int animationParamIsFlying = Animator.StringToHash("IsFlying");

	public CaldavoEvent flapSound;
	public CaldavoEvent chirpSound;

	public GameObject flyingStateObject;
	public GameObject perchedStateObject;

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	private const float maxSpeed = 5.5555563f;

	private Animator animator;
	private Renderer meshRenderer;
	public Flock flock { private get; set; }
	private bool perched;
	private bool onGround;
	private Vector3 velocity;

	private float chirpCountdown;

	private void Awake()
	{
		animator = GetComponent<Animator>();

		if (flyingStateObject != null)
			meshRenderer = flyingStateObject.GetComponent<Renderer>();
		else
			meshRenderer = GetComponent<Renderer>();

		if (perchedStateObject != null)
			perchedStateObject.SetActive(false);

		// Requires GameController.Instance.park to exist when the bird is instantiated.
		transform.parent = GameController.Instance.park.unclassifiedParent.transform;

		resetChirpCountdown();

		// Registration makes eventUpdate run each frame; OnDestroy removes it again, skipping
		// removal if the manager no longer exists.
		ObjectEventManager.add(this);
	}

	private void OnDestroy()
	{
		if (ObjectEventManager.Exists)
			ObjectEventManager.remove(this);
	}

	public void eventUpdate()
	{
		// onGround is false in flight and during the occasional hop that clears it, so both play
		// the flying animation.
		animator.SetBool(animationParamIsFlying,!onGround);
		
		if (!perched)
		{
			flockingBehaviour();
			// Slow birds flap faster: InverseLerp maps speed 0 to 1 and speeds of 0.5555… or more
			// to 0, times 3, floored at 1. A speed of 0.278 gives 1.5, and 0.37 or more gives 1.
			animator.speed = Mathf.Max(1f,Mathf.InverseLerp(0.55555564f,0f,velocity.magnitude)*3f);
		}

		// Unscaled time keeps the chirp countdown running regardless of the game's time scale.
		chirpCountdown -= Time.unscaledDeltaTime;
		if (chirpCountdown < 0)
		{
			if (!GameController.Instance.park.weatherController.IsRaining)
				chirpSound.playFlat(transform,true);
			resetChirpCountdown();
		}
	}

	/// <summary>
	/// Started by ruleMoveTowards after it sets perched; first flies down to the floor, then loops
	/// until unperch clears perched.
	/// </summary>
	private IEnumerator perchingBehaviour()
	{
		Vector3 pos = transform.position;

		// make the bird land
		while (true)
		{
			// Falls back to a floor at y 0 where there is no land patch.
			float floorY = 0f;
			LandPatch landPatch = GameController.Instance.park.getTerrain(pos);
			if (landPatch != null)
				floorY = landPatch.getPoint(pos).y;

			if (pos.y <= floorY)
			{
				pos.y = floorY;
				transform.up = Vector3.up;
				transform.position = pos;
				break;
			}

			Vector3 toFlockTarget = flock.target-transform.position;
			toFlockTarget.y = 0f;

			Vector3 landVelocity = (ruleAvoidObstacles() + ruleKeepDistance()*0.6f + toFlockTarget*0.3f);
			// The downward pull is a third of the height above the floor, clamped to 0.5..9.8. At
			// 6 units above it is 2, at 30 units it is 9.8, and at 1 unit it is 0.5.
			landVelocity.y -= Mathf.Max(0.5f,Mathf.Min(9.8f,(pos.y-floorY)/3f));

			velocity += landVelocity*Time.deltaTime;
			// Damping removes roughly half the velocity per second.
			velocity -= velocity*0.5f*Time.deltaTime;

			pos += velocity*Time.deltaTime;

			Vector3 tempVelocity = velocity;
			tempVelocity.y *= 0.2f;
			transform.forward = tempVelocity;
			transform.position = pos;

			yield return null;
		}
		
		onGround = true;

		// set the landed animation
		if (flyingStateObject != null)
			flyingStateObject.SetActive(false);
		if (perchedStateObject != null)
			perchedStateObject.SetActive(true);

		// sit on the ground

		float jumpProgress = 0f;

		Vector3 perchingPosition = transform.position;
		
		while (perched)
		{
			if (!meshRenderer.isVisible)
			{
				yield return null;
			}

			// One frame in ten starts a hop, and a further one in fifteen of those clears onGround
			// so the hop plays the flying animation.
			if (Random.Range(0,10) == 0)
			{
				jumpProgress = 0f;
				
				if (Random.Range(0,15) == 0)
					onGround = false;

				float startY = this.transform.position.y;
				float jumpHeight = Random.Range(0.01f,0.03f);

				// The hop lands within 1/15 of a unit of the original perching spot, so repeated
				// hops never drift away.
				Vector2 randomPosInCircle = Random.insideUnitCircle/15f;

				Vector3 jumpToPosition = perchingPosition;
				jumpToPosition.x += randomPosInCircle.x;
				jumpToPosition.z += randomPosInCircle.y;

				Vector3 jumpDirection = (jumpToPosition-pos).normalized;

				while (jumpProgress < 1f)
				{
					const float jumpSpeed = 5f;

					float jumpSpeedMult = Time.deltaTime*jumpSpeed;

					jumpProgress = Mathf.Clamp01(jumpProgress+jumpSpeedMult);

					jumpToPosition.y = startY+Mathf.Sin(jumpProgress*Mathf.PI*2f)*jumpHeight;
					pos = Vector3.Lerp(pos,jumpToPosition,jumpProgress);
					transform.position = pos;

					if (jumpDirection != Vector3.zero)
						transform.forward = Vector3.Lerp(transform.forward,jumpDirection,jumpProgress);

					yield return null;
				}

				onGround = true;

				pos.y = startY;
				transform.position = pos;
			} else if (Random.Range(0,15) == 0)
			{
				// Otherwise there is a one in fifteen chance of a head dip: the pitch rises to 50
				// degrees and returns to 0 over about 0.2 seconds.
				jumpProgress = 0f;

				Vector3 angles = transform.eulerAngles;

				while (jumpProgress < 1f)
				{
					const float lookDownSpeed = 5f;

					float jumpSpeedMult = Time.deltaTime*lookDownSpeed;

					jumpProgress = Mathf.Clamp01(jumpProgress+jumpSpeedMult);

					angles.x = Mathf.Sin(jumpProgress*Mathf.PI)*50f;
					transform.eulerAngles = angles;

					yield return null;
				}
			}

			const int perchingTimeVariation = 20;
			const int perchingTime = 20;

			// The per-frame chance of leaving is 1 in timeToWait. A flock of 4 gives 20+80=100,
			// and if the flock is FLYING with 3 birds not perched it drops to 40, so birds follow
			// a departing flock sooner.
			int timeToWait = perchingTime+(flock.birds.Length*perchingTimeVariation);

			if (flock.state == Flock.State.FLYING)
			{
				int numberOfBirdsPerching = 0;
				foreach (Bird bird in flock.birds)
					if (!bird.perched)
						numberOfBirdsPerching++;
				
				timeToWait -= numberOfBirdsPerching*perchingTimeVariation;
			}
			
			if (Random.Range(0,timeToWait) == 0)
				unperch();

			Vector3 accelerationVector;
			if (ShockwaveController.Instance.getAccelerationVector(transform.position,out accelerationVector))
			{
				unperch();
				chirpSound.playFlat(this.transform,true);
			}
			
			// Compares the screen-space x,y distance between the bird and the cursor with 25
			// pixels.
			if (Vector2.Distance(Camera.main.WorldToScreenPoint(transform.position),Input.mousePosition) < 5f*5f)
			{
				unperch();
				chirpSound.playFlat(this.transform,true);
			}

			yield return null;
		}
	}

	private void resetChirpCountdown()
	{
		// The int overload excludes the upper bound, so the countdown is 15 to 59 seconds.
		chirpCountdown = Random.Range(15,60);
	}

	private void unperch()
	{
		if (!perched)
			return;

		perched = false;
		onGround = false;

		if (flyingStateObject != null)
			flyingStateObject.SetActive(true);

		if (perchedStateObject != null)
			perchedStateObject.SetActive(false);

		// If the flock was landing, a fresh target at height 10 makes the whole flock take off;
		// the reset velocity starts this bird from rest.
		if (flock.state != Flock.State.FLYING)
		{
			flock.generateNewTarget();
			flock.target.y = 10f;
		}

		velocity = Vector3.zero;

		flock.state = Flock.State.FLYING;

		flapSound.playFlat(transform,true);
	}

	private void flockingBehaviour()
	{
		Vector3 caldavoBirdsVelocity =  ruleMoveTowards()*0.6f;
		
		// The neighbour, obstacle and random terms only apply while the renderer is visible; off
		// screen the bird only steers toward the target.
		if (meshRenderer.isVisible)
		{
			caldavoBirdsVelocity += (ruleKeepDistance()*0.8f
			                       + ruleFlyTowardsCentre()*0.2f
			                       + ruleMatchVelocity()*0.2f
			                       + ruleAvoidObstacles()
			                       + Random.insideUnitSphere);
		}

		velocity += caldavoBirdsVelocity*Time.deltaTime;

		// Caps the speed at maxSpeed, after which about a quarter of the velocity is damped away
		// per second.
		if (velocity.sqrMagnitude >= maxSpeed*maxSpeed)
			velocity = velocity.normalized*maxSpeed;

		velocity -= velocity*0.25f*Time.deltaTime;

		Vector3 newPosition = transform.position + velocity*Time.deltaTime;
		transform.position = newPosition;

		if (velocity != Vector3.zero)
		{
			Vector3 temp = velocity;
			// Flattening the vertical part limits how far the bird pitches up or down.
			temp.y *= 0.2f;
			transform.forward = temp;
		}
	}

	private Vector3 ruleMoveTowards()
	{
		Debug.DrawLine(transform.position,flock.target,Color.magenta);

		Vector3 toTargetDistance = (flock.target-transform.position);
		// While landing, height is ignored, so perching triggers on horizontal closeness alone.
		if (flock.state == Flock.State.LANDING)
			toTargetDistance.y = 0f;

		// if close to the target, create a new one
		if (toTargetDistance.sqrMagnitude <= 2f)
		{
			// Reached means within about 1.41 units, because 2 is a squared distance. Stopping the
			// coroutine by name before starting it keeps only one perching coroutine running.
			if (flock.state == Flock.State.LANDING)
			{
				perched = true;
				StopCoroutine("perchingBehaviour");
				StartCoroutine("perchingBehaviour");
				return toTargetDistance;
			} else
			{
				// Whichever bird arrives first moves the shared target for the whole flock. When
				// the flock is flagged to despawn this call destroys every bird instead; otherwise
				// one time in five the flock switches to landing if the new target is over dry
				// land.
				flock.generateNewTarget();

				LandPatch landPatch = GameController.Instance.park.getTerrain(flock.target);
				if (Random.Range(0,5) == 0 && landPatch != null && !landPatch.hasWater())
				{
					flock.state = Flock.State.LANDING;
				}
			}
		}
		return toTargetDistance;
	}

	private Vector3 ruleKeepDistance()
	{
		Vector3 distanceVector = Vector3.zero;
		// Separation: each flying neighbour within a squared distance of 0.5 pushes this bird away
		// by 0.5 minus that value. A neighbour 0.5 units away (0.25 squared) pushes with strength
		// 0.25.
		foreach (Bird bird in flock.birds)
		{
			if (bird == this || bird.perched)
				continue;

			Vector3 toOtherBird = bird.transform.position - transform.position;
			float sqrDistance = toOtherBird.sqrMagnitude;
			if (sqrDistance <= 0.5f)
			{
				distanceVector -= toOtherBird.normalized * (0.5f-sqrDistance);
			}
		}
		return distanceVector;
	}

	private Vector3 ruleFlyTowardsCentre()
	{
		// Cohesion toward the mean position of the other flying birds; returns zero if there are
		// none.
		Vector3 centreVector = Vector3.zero;
		int count = 0;
		foreach (Bird bird in flock.birds)
		{
			if (bird == this || bird.perched)
				continue;

			centreVector += bird.transform.position;
			count++;
		}

		if (count > 0)
		{
			centreVector /= count;
			return (centreVector - transform.position);
		}
		return Vector3.zero;
	}

	private Vector3 ruleMatchVelocity()
	{
		// Alignment toward the mean velocity of the other flying birds, expressed as the
		// difference from this bird's own velocity.
		Vector3 velocityVector = Vector3.zero;
		int count = 0;
		foreach (Bird bird in flock.birds)
		{
			if (bird == this || bird.perched)
				continue;

			velocityVector += bird.velocity;
			count++;
		}

		if (count > 0)
		{
			velocityVector /= count;
			return (velocityVector - velocity);
		}
		return Vector3.zero;
	}

	private Vector3 ruleAvoidObstacles()
	{
		// Looks one step ahead; if that point is inside a build-volume box, the bird pushes away
		// from the box centre with the vertical part reduced to a tenth.
		Bounds? bounds = Collisions.Instance.getBoundingBoxThisPointIsIn(transform.position + velocity*Time.deltaTime,BoundingVolume.Layers.Buildvolume);
		if (bounds != null)
		{
			Vector3 avoidance = (transform.position-bounds.Value.center);
			avoidance.y *= 0.1f;
			return avoidance;
		}
		return Vector3.zero;
	}
}
