/*
 * Flies a decorative plane across the campaign map, and only for a completed scenario. While idle
 * it waits a random 5–20 s, then appears just beyond one horizontal camera bound, starts its loop
 * sound and steers through waypoints that each lie 20–30 units further along x. It goes idle again
 * once past the far bound. A click starts a barrel roll that suspends steering, and makes the
 * plane chase the mouse until 15 s of turn-back frames have built up.
 */
using System.Collections;
using UnityEngine;

public class CampaignMapPlane : MonoBehaviour {

	public CaldavoEvent runloop;

    [ScenarioGUIDProperty]
    public string scenarioGUID;

    public float rudderSteeringAmount = 0.5f;
	
	private const float maxSpeed = 11.111112f;

	private const float accelerationSpeed = 1.388889f;

	private const float flyZRange = 5f;
	
	public Transform propeller;

	public Transform rudder;
	
	public Transform leftTailFlap;

	public Transform rightTailFlap;

	private Vector3 velocity;

	private Vector3 lerpedAcceleration;

	private Vector3 nextTargetPosition;

	private bool followCursor;

	private float followTime;

	private bool barrelRoll;

	private float barrelRollTime;

	private float flyDirection;

	private bool running;

	private float runningTimer;

	private void Awake() {
		if (!CampaignProgress.Instance.isScenarioCompleted(scenarioGUID)) {
			gameObject.SetActive(false);
		}
	}

	private void Start() {
		setToOffScreenPosition();
		resetRunningTimer();
	}
	
	private void Update () {
		if (!running) {

			runningTimer -= Time.deltaTime;
			if (runningTimer < 0) {
				flyDirection = Random.Range(0, 2) == 0 ? 1 : -1;
				// Flying right (+1) starts at minPos − 10 and flying left at maxPos + 10, at the
				// current height and at a random depth within view.
				transform.position = new Vector3(flyDirection > 0 ? CampaignMapController.Instance.campaignMap.cameraController.minPos - 10 : CampaignMapController.Instance.campaignMap.cameraController.maxPos + 10, transform.position.y, getRandomZTarget());
				runloop.playFlat(transform, true);
				setNextTargetPosition();
				running = true;
			}
			
		} else {

			// Rotate Propeller
			if (propeller != null) propeller.Rotate(0, 0, -3600f * Time.deltaTime, Space.World);

			if (!barrelRoll) {
				// steer towards target position
				steer();
			}

		}
	}

	private void resetRunningTimer() {
		runningTimer = Random.Range(5f, 20f);
	}

	/// <summary>
	/// Put the plane off scren to prepare for next flight
	/// </summary>
	private void setToOffScreenPosition() {
		// At Start flyDirection is still 0, so the plane is placed at maxPos + 40.
		transform.position = new Vector3(flyDirection > 0 ? CampaignMapController.Instance.campaignMap.cameraController.minPos - 20 : CampaignMapController.Instance.campaignMap.cameraController.maxPos + 40, transform.position.y, getRandomZTarget());
	}

	private void setNextTargetPosition() {
		// The next waypoint lies 20–30 units further along x in the flight direction, at a new
		// random depth.
		nextTargetPosition = transform.position + new Vector3(flyDirection * Random.Range(20f, 30f), 0f, 0f);
		nextTargetPosition.z = getRandomZTarget();
	}

	/// <summary>
	/// Determine new random target point on screen to fly new
	/// </summary>
	/// <returns></returns>
	private float getRandomZTarget() {
		// Compute the position we want to fly to (somewhere inside the current camera view)
		Plane planeInFrontOfCamera = new Plane(-Camera.main.transform.forward, transform.position);
		Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
		float distance;
		planeInFrontOfCamera.Raycast(ray, out distance);
		// Visible height at that distance is 2·d·tan(fov/2), using Unity's vertical field of view;
		// for example, d = 10 at 60° gives about 11.5 units.
		float screenSizeInUnits = 2 * distance * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
		// Adds a uniform offset of up to 40% of that size either way to the centre ray's z, which
		// is ±4.6 for 11.5 units.
		return ray.GetPoint(distance).z + Random.Range(-screenSizeInUnits, screenSizeInUnits) / 2 * 0.8f;
	}

	/// <summary>
	/// Fly the plane towards the target position
	/// </summary>
	private void steer() {
		Vector3 distanceToTarget = getTargetPosition() - transform.position;
		// Steering force is the gap between full speed toward the target and the current velocity,
		// scaled by accelerationSpeed.
		Vector3 acceleration = (distanceToTarget.normalized * maxSpeed - velocity) * accelerationSpeed;
		
		// A force pointing backward is turned sideways, keeping its magnitude, toward the target's
		// side, so the plane turns instead of braking. Only these frames count toward ending
		// cursor following.
		if (Vector3.Dot(acceleration, velocity) < 0) {
			acceleration = Vector3.Cross(velocity, Vector3.up).normalized * acceleration.magnitude;
			acceleration *= Mathf.Sign(Vector3.Dot(acceleration, distanceToTarget));
			
			if (followCursor) {
				followTime += Time.deltaTime;
				if (followTime > 15) {
					followCursor = false;
					setNextTargetPosition();
				}
			}
		}
		
		// Acceleration eases toward the new value at a rate of 5 per second, and velocity is
		// capped at maxSpeed.
		lerpedAcceleration = Vector3.Lerp(lerpedAcceleration, acceleration, Time.deltaTime * 5f);
		velocity = Vector3.ClampMagnitude(velocity + lerpedAcceleration * Time.deltaTime, maxSpeed);
		// The plane moves at a third of its velocity. Tilting the up vector by the smoothed
		// acceleration makes it bank into turns.
		transform.position += velocity * Time.deltaTime / 3f;
		transform.rotation = Quaternion.LookRotation(velocity, Vector3.up + lerpedAcceleration / 30f);
		
		if (rudder != null) {
			Vector3 rudderDirection = distanceToTarget;
			if (Vector3.Dot(rudderDirection, velocity) < 0) {
				rudderDirection = Vector3.Cross(velocity, Vector3.up).normalized * rudderDirection.magnitude;
				rudderDirection *= Mathf.Sign(Vector3.Dot(rudderDirection, distanceToTarget));
			}
			// Signed angle about up between the local target direction and forward. The rudder
			// takes rudderSteeringAmount of it, and each tail flap takes a third, in opposite
			// senses.
			float rudderRotation = Vector3.SignedAngle(transform.InverseTransformVector(rudderDirection), Vector3.forward, Vector3.up);
			rudder.transform.localRotation = Quaternion.Euler(new Vector3(0, rudderRotation * rudderSteeringAmount, 0));

            if (leftTailFlap != null) leftTailFlap.localRotation = Quaternion.Euler(new Vector3(-rudderRotation / 3f, 0, 0));
            if (rightTailFlap != null) rightTailFlap.localRotation = Quaternion.Euler(new Vector3(rudderRotation / 3f, 0, 0));
		}
	}

	/// <summary>
	/// Returns the target pos of the plane
	/// </summary>
	private Vector3 getTargetPosition() {
		
		if (followCursor) {
			// While following, the target is the point where the mouse ray meets the horizontal
			// plane at the plane's height.
			Plane horizontalPlane = new Plane(Vector3.up, transform.position);
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			float distance;
			horizontalPlane.Raycast(ray, out distance);
			return ray.GetPoint(distance);
		}

        // return a new target if plane reached current target
        nextTargetPosition.y = transform.position.y;
		if (Vector3.Distance(transform.position, nextTargetPosition) < 10f) {
			// Reaching a waypoint more than 20 units past the far bound ends the flight, stops the
			// loop sound and rearms the idle timer.
			if ((flyDirection > 0 && transform.position.x > CampaignMapController.Instance.campaignMap.cameraController.maxPos + 20f) || (flyDirection < 0 && transform.position.x < CampaignMapController.Instance.campaignMap.cameraController.minPos - 20)) {
				running = false;
				runloop.stop(5f);
				resetRunningTimer();
			}
			setNextTargetPosition();
		}
		return nextTargetPosition;
	}

	private IEnumerator animateBarrelRoll() {
		Quaternion startRotation = transform.rotation;
		
		int barrelRollDirection = 1;
		Vector3 position = getTargetPosition();
		// The roll turns opposite to the side of the right axis on which the target lies.
		barrelRollDirection = -(int)Mathf.Sign(Vector3.Dot(transform.right, position - transform.position));
		
		while (barrelRollTime < 1f) {
			barrelRollTime = Mathf.Clamp01(barrelRollTime + Time.deltaTime * 0.7f);
			transform.position += velocity * Time.deltaTime / 3f;
			transform.rotation = startRotation * Quaternion.Euler(new Vector3(0, 0, Mathfx.InOutBack(0, 360 * barrelRollDirection, barrelRollTime)));
			yield return null;
		}
		
		barrelRoll = false;
	}

	/// <summary>
	/// Start a barrel roll and follow the cursor
	/// </summary>
	private void OnMouseDown() {
		if (!barrelRoll) {
			barrelRoll = true;
			barrelRollTime = 0;
			StartCoroutine(animateBarrelRoll());
		}
		followCursor = true;
		followTime = 0;
	}

}
