using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Moves the campaign map camera along x only. Drag, keys and edge scrolling each keep their own
/// speed. The three speeds are summed every frame, and each one decays on its own once its input
/// stops.
/// </summary>
public class CameraControllerCampaignMap : MonoBehaviour {
	private Vector3 previousMousePos = Vector3.zero;
	public Scrollbar scrollbar;
	public float minPos;						//left most position of the camera
	public float maxPos;						//right most position of the camera
	private const int edgeScrollDistance = 1;	//edge scrolling will activate when the mouse cursor is this number of pixels on the edge of the screen
	public Camera controlledCamera { get; private set; }
	public float defaultCameraHeight { get; private set; }

	private float panButtonAcceleration = 0;
	private float edgeScrollAcceleration = 0;
	private int previousPanDirection = 0;

	private float cameraSpeedPanDrag = 0;
	private float cameraSpeedKeys = 0;
	private float cameraSpeedEdgePan = 0;
	private float lastMouseCameraSpeed = 0;
	private float mouseCameraSpeedZeroTimer = 0;

	private Coroutine animatePanToCoroutine = null;

	private float cameraViewHalfWidth;

	private string[] keysMoveLeftRight = { "CameraMoveLeft", "CameraMoveRight"};

	//NOTE: minPos and maxPos are window points, not world points!
	//(also half width comes into play here, because of implementation,
	//so min and max are reduced by the amount the window point would be
	//if it were converted to world)
	private float minPosAdjusted { get { return minPos + cameraViewHalfWidth; } }
	private float maxPosAdjusted { get { return Mathf.Max(minPosAdjusted, maxPos - cameraViewHalfWidth); } }

	[System.NonSerialized]
	public bool locked = false;

	void Awake () {
		controlledCamera = GetComponent<Camera>();
		defaultCameraHeight = transform.position.y;
	}

	void Start () {
		// This is the world x at the right viewport edge, minus the camera x, measured at the
		// camera's distance from the x axis in the YZ plane. That gives half the visible width. It
		// is computed once, so later screen size changes don't update it.
		cameraViewHalfWidth = (controlledCamera.ViewportToWorldPoint(new Vector3(1, 0.5f, new Vector3(0, controlledCamera.transform.position.y, controlledCamera.transform.position.z).magnitude)).x - controlledCamera.transform.position.x);
	}

	void Update () {
		
		// While locked or behind the splash menu, speeds are neither decayed nor applied. They
		// resume unchanged afterwards.
		if(locked || CampaignMapController.Instance.splashMenu.visible) {
			return;
		}
		
		//deltaTime with an upper limit to simulate a framerate higher than the minimum framerate
		//	-> prevent moving the map way too far when the game is hanged up
		float dt = Mathf.Min(Time.unscaledDeltaTime, 0.2f);

		// The first drag frame measures from the press position rather than from a stale one.
		if (InputManager.getKeyDown ("CameraPanDrag")) {
			previousMousePos = Input.mousePosition;
			lastMouseCameraSpeed = 0;
		}
		
		//update camera speed
		//PAN BUTTON
		bool didMouseMove = false, didPanButtonMove = false, didEdgeScroll = false;
		
		if (InputManager.getKey("CameraPanDrag")) {
			
			
			
			// Negated so the map follows the cursor: dragging right moves the camera left.
			cameraSpeedPanDrag = -(Input.mousePosition.x - previousMousePos.x);
			previousMousePos = Input.mousePosition;
			
			
			//raytrace into plane for up vector
			Plane plane = new Plane(Vector3.up, Vector3.zero);
			
			// Rays through pixels (0,0) and (1,0) hit the ground plane y=0. The distance between
			// the hits is the world width of one pixel at the bottom edge. Example: 10 px at 0.05
			// units per pixel with dt 0.02 gives a speed of -25 units per second.
			var ray = controlledCamera.ScreenPointToRay(new Vector3(0, 0));
			float distance = 0;
			plane.Raycast(ray, out distance);
			Vector3 bot = ray.GetPoint(distance);
			
			ray = controlledCamera.ScreenPointToRay(new Vector3(1, 0));
			distance = 0;
			plane.Raycast(ray, out distance);
			Vector3 top = ray.GetPoint(distance);
			//convert into horizontal speed and dragging speed
			
			cameraSpeedPanDrag *= (bot-top).magnitude;
			cameraSpeedPanDrag /= dt;
			
			// The last nonzero speed and how long the cursor stayed still are kept so a release
			// can fling the map.
			if(cameraSpeedPanDrag != 0) {
				lastMouseCameraSpeed = cameraSpeedPanDrag;
				mouseCameraSpeedZeroTimer = 0;
			}
			else {
				mouseCameraSpeedZeroTimer += dt;
			}
			
			didMouseMove = true;
			
		}
		//PAN KEYS/BUTTONS
		else if (!UIUtility.isInputFieldFocused() && InputManager.getKey(keysMoveLeftRight)) {
			
			// Mathf.Sign(0) is 1. A reversal, or a first press to the left, restarts the
			// acceleration from zero instead of braking first.
			if (Mathf.Sign(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) != Mathf.Sign(panButtonAcceleration)) {
				panButtonAcceleration = 0;
				cameraSpeedKeys = 0;
			}
			
			//panButtonAcceleration lerps from 0 to 1 based on how long the player has held the button
			panButtonAcceleration += InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight") * dt * 3;
			// At 3 per second, full acceleration is reached after about 0.33 s of holding.
			panButtonAcceleration = Mathf.Clamp(panButtonAcceleration, -1, 1);
			
			//camera itself adds up speed multiplied by panButtonAcceleration
			//speed is clamped to +-12 meters per second (equal to the original game).
			cameraSpeedKeys += Mathf.Abs(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) * panButtonAcceleration * 70 * dt;
			// At full acceleration, speed grows by 70 per second², so the 12 cap is hit about 0.17
			// s later.
			cameraSpeedKeys = Mathf.Clamp(cameraSpeedKeys, -12, 12);
			
			didPanButtonMove = true;
			
		}
		//PAN MOUSE TO EDGE
		else if (Settings.Instance.controlsEdgeScrolling) {
			int dir = 0;

			//backwards compatibility to the original game
			//The original game kind of sets the mouse lock to exactly 0-1 of the screen width.
			//However a screen's size is usually a floating point number which means it can be e.g. 1920.5 pixel wide.
			//Hence why there was trouble with the cursor scrolling the map when being ON the right most or left most pixel.
			//
			//Latest approach is to simply up the mouse lock area for right to exactly 1 pixel.
			int edgeScrollOffsetRight = -1;
			int edgeScrollOffsetLeft = 0;
			
			edgeScrollOffsetRight = -1;
			{

				// The right edge triggers at ceil(x) >= width - 2 and the left at floor(x) <= 1.
				// On a 1920 wide screen that is 1918 and up, or 1 and below.
				if (Mathf.CeilToInt(Input.mousePosition.x) >= Screen.width - edgeScrollDistance + edgeScrollOffsetRight) {
					dir = 1;
				}
				else if (Mathf.FloorToInt(Input.mousePosition.x) <= edgeScrollDistance + edgeScrollOffsetLeft) {
					dir = -1;
				}
				else {
					// previousPanDirection is kept, so only a change of side resets the speed.
					edgeScrollAcceleration = 0;
				}
			}
			
			if (dir != 0) {
				
				
				if (Mathf.Sign(dir) != Mathf.Sign(previousPanDirection)) {
					edgeScrollAcceleration = 0;
					cameraSpeedEdgePan = 0;
				}
				previousPanDirection = dir;
				
				// Edge acceleration reaches ±1 after 0.5 s.
				edgeScrollAcceleration += dir*dt*2;
				edgeScrollAcceleration = Mathf.Clamp(edgeScrollAcceleration, -1, 1);
				
				//camera itself adds up speed multiplied by edgeScrollAcceleration
				//speed is clamped to +-12 meters per second (equal to the original game).
				cameraSpeedEdgePan += Mathf.Abs(dir) * edgeScrollAcceleration * 70 * dt;
				cameraSpeedEdgePan = Mathf.Clamp(cameraSpeedEdgePan, -12, 12);
				
				
				
				didEdgeScroll = true;
			}
				
		
		
		}
		
		//decrease and clamp on movement stopping
		if(!didMouseMove) {
			
			// Each idle speed loses a 4*dt fraction per frame; edge pan loses 8*dt. Values below
			// 0.005 snap to zero so the motion ends. Clamp01 keeps the sign from flipping: with dt
			// capped at 0.2, edge pan stops within one frame.
			if(Mathf.Abs(cameraSpeedPanDrag) < 0.005f) {
				cameraSpeedPanDrag = 0;
			}
			cameraSpeedPanDrag -= cameraSpeedPanDrag * Mathf.Clamp01(4 * dt);
			
		}
		if(!didPanButtonMove) {
			
			if(Mathf.Abs(cameraSpeedKeys) < 0.005f) {
				cameraSpeedKeys = 0;
			}
			cameraSpeedKeys -= cameraSpeedKeys * Mathf.Clamp01(4 * dt);
			
		}
		if(!didEdgeScroll) {
			
			if(Mathf.Abs(cameraSpeedEdgePan) < 0.005f) {
				cameraSpeedEdgePan = 0;
			}
			cameraSpeedEdgePan -= cameraSpeedEdgePan * Mathf.Clamp01(8 * dt);
			
		}
		
		// On the release frame the drag speed has already decayed. If the cursor rested for under
		// 0.075 s before release, the last nonzero speed is restored as a fling.
		if(InputManager.getKeyUp("CameraPanDrag") && cameraSpeedPanDrag == 0 && mouseCameraSpeedZeroTimer < 0.075f) {
			cameraSpeedPanDrag = lastMouseCameraSpeed;
		}
		
		float speed = cameraSpeedPanDrag + cameraSpeedKeys + cameraSpeedEdgePan;
		
		//camera movement, but only if it wasn't frame limited
		float newPosition = transform.position.x + speed * dt;
		setPosition(newPosition);
		// setPosition clamps the value. A changed result means a bound was hit, and zeroing the
		// speeds keeps momentum from building against it.
		if(transform.position.x != newPosition) {
			//limit reached; no more speed.
			cameraSpeedPanDrag = 0;
			cameraSpeedKeys = 0;
			cameraSpeedEdgePan = 0;
		}
		
				
		if (scrollbar != null) {
			// InverseLerp yields 0 when both bounds are equal.
			scrollbar.value = Mathf.InverseLerp(minPosAdjusted, maxPosAdjusted, transform.position.x);
		}
	}
	
	/// <summary>
	/// 0 is the leftmost position and 1 the rightmost; values outside are clamped by Lerp.
	/// </summary>
	public void setPositionNormalized(float normalizedPosition) {
		setPosition(Mathf.Lerp(minPosAdjusted, maxPosAdjusted, normalizedPosition));
	}
	
	/// <summary>
	/// Only x changes; y and z are kept.
	/// </summary>
	public void setPosition(float position) {
		Vector3 newPosition = transform.position;
		newPosition.x = Mathf.Clamp(position, minPosAdjusted, maxPosAdjusted);
		transform.position = newPosition;
	}

	/// <summary>
	/// A negative result means the target is already inside the middle band, so the running pan is
	/// left alone.
	/// </summary>
	public void panToIfOutsideScreenBounds(Vector3 targetLocation) {
		float targetMovement = getScrollToPositionInsideScreenBounds(targetLocation);
		if (targetMovement > 0) {
			stopLocksAndPans();
			animatePanToCoroutine = StartCoroutine(animatePanTo(targetMovement));
		}
	}

	public void setToIfOutsideScreenBounds(Vector3 targetLocation, float percentage = 0.2f) {
		float targetMovement = getScrollToPositionInsideScreenBounds(targetLocation, percentage);
		if (targetMovement > 0) {
			setPosition(targetMovement);
		}
	}

	/// <summary>
	/// Returns the camera x that brings the target to the nearest edge of the viewport band
	/// [percentage, 1-percentage], or -1 if it is already inside. Example with 0.2: a target at
	/// viewport 0.9 is moved to 0.8.
	/// </summary>
	private float getScrollToPositionInsideScreenBounds(Vector3 targetLocation, float percentage = 0.2f) {
		Vector3 targetScreenSpaceLocation = controlledCamera.WorldToViewportPoint(targetLocation);
		if (targetScreenSpaceLocation.x < percentage || targetScreenSpaceLocation.x > 1 - percentage) {
			targetScreenSpaceLocation.x = Mathf.Clamp(targetScreenSpaceLocation.x, percentage, 1 - percentage);
			Vector3 targetWorldSpaceLocation = controlledCamera.ViewportToWorldPoint(targetScreenSpaceLocation);
			return controlledCamera.transform.position.x + (targetLocation.x-targetWorldSpaceLocation.x);
		}
		return -1;
	}

	private void stopLocksAndPans() {
		if (animatePanToCoroutine != null) {
			StopCoroutine(animatePanToCoroutine);
		}
	}

	/// <summary>
	/// Each frame lerps from the already moved position, so the pan eases out. It lands exactly on
	/// the target once time reaches 1, after about 1 s. It writes the transform directly rather
	/// than through setPosition.
	/// </summary>
	private IEnumerator animatePanTo(float targetLocation) {
		float time = 0;
		while (time < 1) {
			time += Time.unscaledDeltaTime * 1;
			Vector3 newPosition = controlledCamera.transform.position;
			newPosition.x = Mathf.Lerp(newPosition.x, targetLocation, time);
			controlledCamera.transform.position = newPosition;
			yield return null;
		}
		animatePanToCoroutine = null;
	}

	public void shake(float duration, float magnitude) {
		StartCoroutine(animateShake(duration, magnitude));
	}

	private IEnumerator animateShake(float duration, float magnitude) {
		float elapsed = 0;
		//used so the camera shakes around a stable center instead of getting offset the further it gets from the starting point
		Vector3 lastMovementVector = Vector3.zero;

		while (elapsed < duration) {
			elapsed += Time.unscaledDeltaTime;

			//move towards 0
			float timeValue = elapsed / duration;
			// Full strength for the first 75% of the duration, then a linear fall to 0. Example:
			// for a 1 s shake, it fades from 0.75 s.
			float factor = 1-Mathf.Clamp((4 * timeValue) - 3, 0, 1);

			//set to -1 to 1, then multiply by the current shakyness factor
			float x = Random.value * 2.0f - 1.0f;
			float y = Random.value * 2.0f - 1.0f;
			x *= magnitude * factor;
			y *= magnitude * factor;

			Vector3 movementVector = new Vector3(x, y, 0);
			// Only the change from the previous offset is applied. Other camera moves made during
			// the shake are therefore kept.
			controlledCamera.transform.position += (movementVector - lastMovementVector);
			lastMovementVector = movementVector;
			yield return null;
		}
		// Removes the last offset so the camera ends at its unshaken position.
		controlledCamera.transform.position -= lastMovementVector;
	}

	public void zoomIn() {
		StartCoroutine(animateZoomIn());
	}

	public void stopSpeed() {
		cameraSpeedPanDrag = 0;
		cameraSpeedKeys = 0;
		cameraSpeedEdgePan = 0;
	}

	/// <summary>
	/// Sets locked and leaves it set. Over about 0.2 s it halves the FOV and tilts around the
	/// ground point at the screen centre, at 100 degrees per second.
	/// </summary>
	public IEnumerator animateZoomIn() {
		locked = true;
		Plane plane = new Plane(Vector3.up, Vector3.zero);
		Ray ray = controlledCamera.ViewportPointToRay(Vector3.one / 2F);
		float distance;
		plane.Raycast(ray, out distance);
		Vector3 cameraFocusPoint = ray.GetPoint(distance);
		float startFov = controlledCamera.fieldOfView;

		float time = 0;
		while (time < 1) {
			time = Mathf.Clamp01(time + Time.unscaledDeltaTime * 5);
			controlledCamera.fieldOfView = Mathf.Lerp(startFov, startFov / 2, time);
			controlledCamera.transform.RotateAround(cameraFocusPoint, Vector3.right, -Time.unscaledDeltaTime * 5 * 20);
			yield return null;
		}
	}

	//editor functions
	void OnDrawGizmos () {
		// Draws the raw minPos and maxPos, not the half-width adjusted bounds.
		Vector3 minPosWorld = transform.position;
		minPosWorld.x = minPos;
		Vector3 maxPosWorld = transform.position;
		maxPosWorld.x = maxPos;
		
		Debug.DrawLine(minPosWorld, maxPosWorld, Color.grey);
		Debug.DrawLine(minPosWorld-Vector3.forward, minPosWorld+Vector3.forward, Color.grey);
		Debug.DrawLine(maxPosWorld-Vector3.forward, maxPosWorld+Vector3.forward, Color.grey);
	}
	
}
