/*
 * Drives the main game camera from mouse, keyboard, screen-edge and touch input. Each eventUpdate
 * call turns input into pan velocities, rotation, tilt and zoom, and nudges the view back toward
 * the park when its center drifts outside the park. LateUpdate then follows a locked-on object, if
 * there is one. Rotation and tilt pivot around a cached focus point that is recomputed lazily
 * whenever cameraFocusPointDirty is set. Coroutines animate snap rotation, map-view transitions,
 * pans and shakes, and any GameController camera-control locks they push are counted so that
 * stopLocksAndPans can pop them all. updateZoom places the camera from currentZoom and
 * zoomToPosition, then derives the clip planes, shadow distance, audio mix and tilt-shift from the
 * resulting zoom.
 */
using System;
using System.Collections;
using Parkitect.UI;
using PostFX;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Registered with ObjectEventManager, which calls eventStart once and eventUpdate every frame,
/// while Unity calls Awake, OnEnable, OnDisable and LateUpdate directly.
/// </summary>
public class CameraController : MonoBehaviour, IUpdateEvent, IEventedObject, IStartEvent
{
    public const float defaultSnapAngle = 26.57f; //MAGIX NUMBA (not that magix)
    
    /// <summary>
    /// Starting zoom distance before scaling; eventStart multiplies it by getZoomMultiplicator to
    /// get the initial currentZoom.
    /// </summary>
    [NonSerialized]
    public float baseZoom = 300;
    [NonSerialized]
    public float baseZoomMapView = 500;
    /// <summary>
    /// Unscaled zoom bounds. getActualMinZoom and getActualMaxZoom scale them by
    /// getZoomMultiplicator, and the minimum is never allowed below 25.
    /// </summary>
    [NonSerialized]
    public float minZoom = 75;
    [NonSerialized]
    public float maxZoom = 1000;
    /// <summary>
    /// Ceiling used instead of maxZoom while useHighMaxZoom is set. It is returned unscaled when
    /// Global.CONTROL_ZOOM_UNLOCKED is on.
    /// </summary>
    [NonSerialized]
    public float highMaxZoom = 2000;
    
    public ParticleSystem confettiParticles;
    
    private Camera controlledCamera;
    /// <summary>
    /// Set once in Awake as tan(1°) / tan(fov/2). For a 60° field of view this is 0.01746 / 0.5774
    /// ≈ 0.0302, so wider lenses get smaller zoom distances for the same on-screen scale.
    /// </summary>
    private float fovMultiplier;
    
    /// <summary>
    /// When true, the next getCameraFocusPoint call recomputes the pivot with a raycast. Every
    /// camera movement sets it; panTo and the screen-bounds helpers store the point directly and
    /// clear it.
    /// </summary>
    private bool cameraFocusPointDirty = true;
    
    /// <summary>
    /// Used in two ways: as the fraction of the out-of-bounds offset corrected per 60 fps frame,
    /// and as the zoom gap below which updateZoom is skipped.
    /// </summary>
    private const float cameraBoundsElasticity = 0.1f;
    private const int edgeScrollDistance = 1;//pixels
    private const float edgeScrollAccelerationPerSec = 10f;//per second
    private const float edgeScrollSpeedPerSec = 20f;//pixels

    /// <summary>
    /// Action names that are passed together to InputManager's array overloads of getKey and
    /// getKeyDown.
    /// </summary>
    private string[] keysMoveLeftRightUpDown = new[] {"CameraMoveLeft", "CameraMoveRight", "CameraMoveUp", "CameraMoveDown"};
    private string[] keysRotateLeftRight = new[] {"CameraRotateLeft", "CameraRotateRight"};
    private string[] keysMoveLeftRight = new[] {"CameraMoveLeft", "CameraMoveRight"};
    private string[] keysMoveUpDown = new[] {"CameraMoveUp", "CameraMoveDown"};
    
    // INPUT
    private Vector3 previousMousePos = Vector3.zero;
    
    /// <summary>
    /// currentZoom eases toward targetZoom in updateZoom and is the distance that updateZoom places
    /// the camera at. Input only ever changes targetZoom.
    /// </summary>
    private float currentZoom = 0;
    private float targetZoom = 0;
    /// <summary>
    /// Three independent pan velocities in world units per second. x runs along the camera's right
    /// vector and y along its flattened forward; they are summed every frame and each one decays on
    /// its own.
    /// </summary>
    private Vector2 cameraMouseDragSpeed = Vector2.zero;
    private Vector2 cameraEdgePanSpeed = Vector2.zero;
    private Vector2 cameraCursorKeysSpeed = Vector2.zero;
    
    /// <summary>
    /// Last non-negligible drag speed, together with how long the mouse has been still while
    /// dragging. Both feed the release "flick" in eventUpdate.
    /// </summary>
    private Vector2 lastMouseCameraSpeed = Vector2.zero;
    private float mouseCameraSpeedZeroTimer = 0f;

    /// <summary>
    /// Screen pixel that the zoom is anchored to: the cursor for wheel zoom, otherwise the screen
    /// center.
    /// </summary>
    private Vector3 zoomToPosition = Vector3.zero;
    private Vector3 cameraFocusPoint = Vector3.zero;
    private float cameraRotationSpeed = 0;
    private float cameraTiltSpeed = 0;
    /// <summary>
    /// Signed yaw still to be turned by a running rotate or rotateToAnim coroutine. rotate adds it
    /// to the current yaw so that repeated presses stack snap targets.
    /// </summary>
    private float remainingRotation;

    /// <summary>
    /// Yaw remembered for each mode so that toggling map view returns to the previous heading.
    /// </summary>
    private float mapViewRegularCameraYRotation = 0;
    private float mapViewMapCameraYRotation = 0;
    private bool mapViewTransitionIsRunning = false;

    public GameObject lockedOnto { get; private set; }
    /// <summary>
    /// Gap, in world units, between the camera and its exact follow position. -1 means "measure on
    /// the next followObject call", and the value shrinks to 0 as the camera catches up.
    /// </summary>
    private float lockedOntoObjectCameraDistance = 0;

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
    private bool mapView;
    private bool isLockedOntoSomething;
    private AudioListener audioListener;
    private TiltShift tiltShift;
    private Coroutine animatePanToCoroutine;

    //prevent enabling control locks multiple times
    private int activeCameraControlLockCount = 0;

    private Vector2 panButtonAcceleration = Vector2.zero;
    private Vector2 edgeScrollAcceleration = Vector2.zero;

    /// <summary>
    /// Terrain height range under the visible area, refreshed every 30 frames and used by the
    /// out-of-bounds correction.
    /// </summary>
    private float minOutOfBoundsTerrainHeight;
    private float maxOutOfBoundsTerrainHeight;
    private bool useHighMaxZoom;
    /// <summary>
    /// Far clip plane as authored. Awake shrinks the far plane, and eventStart restores this value.
    /// </summary>
    private float orgFarClip;

    private void Awake()
    {
        // Registers itself as the game's camera controller when a GameController already exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.cameraController = this;
        }

        audioListener = GetComponentInChildren<AudioListener>();
        controlledCamera = GetComponent<Camera>();
        // Tilt-shift is looked up on Camera.main, not on this object's own camera. updateTiltShift
        // does nothing when the component is missing.
        tiltShift = Camera.main.GetComponent<TiltShift>();

        ObjectEventManager.add(this);

        orgFarClip = controlledCamera.farClipPlane;
        // Until eventStart runs, the camera renders only a one-unit-deep slab beyond the near
        // plane.
        controlledCamera.farClipPlane = controlledCamera.nearClipPlane + 1;
        
        fovMultiplier = Mathf.Tan(1 * Mathf.Deg2Rad) / Mathf.Tan(controlledCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    public void eventStart()
    {
        // Starts with the yaw set to the configured snap angle and the pitch and roll kept as
        // authored.
        Vector3 euler = transform.eulerAngles;
        euler.y = Settings.Instance.cameraRotationSnapAngle;
        transform.eulerAngles = euler;
        
        currentZoom = baseZoom * getZoomMultiplicator();
        targetZoom = currentZoom;
        zoomToPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        // updateZoom sets a computed far clip plane, but the next line overwrites it with the
        // authored value until the next updateZoom call.
        updateZoom();

        controlledCamera.farClipPlane = orgFarClip;
    }

    private void OnEnable()
    {
        //fire event
        InternalEventManager.Instance.RaiseOnDefaultCameraControllerEnabledChanged(true);

        // Subscribes here and unsubscribes in OnDisable, so a snap-angle change is only handled
        // while the controller is enabled.
        InternalEventManager.Instance.OnCameraSnapAngledChanged += onCameraRotationSnapAngleSettingChanged;

        CullingGroupManager.Instance.setTargetCamera(controlledCamera);
        ObjectEventManager.enable(this);
    }

    private void OnDisable()
    {
        // While the game is quitting, no disable event is raised and no unregistering happens.
        if (GameController.Instance != null && GameController.Instance.isQuittingGame)
        {
            return;
        }
        
        //fire event
        if (InternalEventManager.Exists)
        {
            InternalEventManager.Instance.RaiseOnDefaultCameraControllerEnabledChanged(false);
            InternalEventManager.Instance.OnCameraSnapAngledChanged -= onCameraRotationSnapAngleSettingChanged;
        }

        if (ObjectEventManager.Exists)
        {
            ObjectEventManager.disable(this);
        }
    }

    public void eventUpdate()
    {
        // While any camera-control lock is held, all input, pan inertia, the bounds correction and
        // zoom easing stop. Coroutines and LateUpdate following keep running.
        if (GameController.Instance != null && GameController.Instance.isCameraControlLocked())
        {
            return;
        }

        // Unscaled time keeps the camera responsive while the game is paused. The 0.2 s cap stops
        // a long frame hitch from turning accumulated speeds into a large jump.
        float deltaTime = Mathf.Min(Time.unscaledDeltaTime, 0.2f);

        // The camera pitches down between 45° and 90°, so its up vector has a horizontal component
        // pointing where the view faces. Flattening and normalizing it gives the ground-plane
        // "forward" used for panning.
        Vector3 forward = transform.up;
        forward.y = 0;
        forward.Normalize();
        
        bool mouseDragKeyDown = false;
        bool rotateDragKeyDown = false;
        bool mouseDragKey = false;
        bool rotateDragKey = false;

        // Holding Left Alt swaps the roles of the pan-drag and rotate-drag bindings.
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            rotateDragKeyDown = InputManager.getKeyDown("CameraPanDrag");
            rotateDragKey = InputManager.getKey("CameraPanDrag");
        }
        else
        {
            mouseDragKeyDown = InputManager.getKeyDown("CameraPanDrag");
            mouseDragKey = InputManager.getKey("CameraPanDrag");
        }

        // The rotate-drag binding is only read when the pan-drag binding is not already held.
        if (!mouseDragKey && !rotateDragKey)
        {
            if (Input.GetKey(KeyCode.LeftAlt))
            {
                mouseDragKeyDown |= InputManager.getKeyDown("CameraRotateDrag");
                mouseDragKey |= InputManager.getKey("CameraRotateDrag");
            }
            else
            {
                rotateDragKeyDown |= InputManager.getKeyDown("CameraRotateDrag");
                rotateDragKey |= InputManager.getKey("CameraRotateDrag");
            }
        }
        
        // Resetting the reference position on the press frame makes the first drag delta zero, so
        // the camera does not jump.
        if (mouseDragKeyDown || rotateDragKeyDown)
        {
            previousMousePos = Input.mousePosition;
        }
        
        
        // Rotating takes priority over panning for the whole frame, and the mouse reference is
        // advanced here because the pan branch below is skipped.
        if (rotateDragKey)
        {
            mouseDragKey = false;
            mouseDragKeyDown = false;
            
            updateSmoothRotationSpeed(deltaTime);
            updateSmoothTiltSpeed(deltaTime);
            
            previousMousePos = Input.mousePosition;
            mouseCameraSpeedZeroTimer = edgeScrollAccelerationPerSec;
        }

        // Rotation and tilt keep being applied after the drag ends, and the smooth* methods decay
        // the speeds until they drop below 0.01.
        if (Mathf.Abs(cameraRotationSpeed) > 0.01f)
        {
            smoothRotateCamera(deltaTime);
        }

        if (Mathf.Abs(cameraTiltSpeed) > 0.01f)
        {
            smoothTiltCamera(deltaTime);
        }

        if(!UIUtility.isInputFieldFocused() && InputManager.getKeyDown("CameraMapView"))
        {
            toggleMapView();
        }

        bool mouseMovingTheCamera = false;

        // Any drag cancels following, running pans and held control locks, and suppresses edge
        // scrolling for this frame.
        if (mouseDragKey)
        {
            stopLocksAndPans();

            cameraEdgePanSpeed = Vector2.zero;

            // Negated so that the terrain moves with the cursor: dragging right moves the camera
            // left.
            cameraMouseDragSpeed.x = -(Input.mousePosition.x - previousMousePos.x);
            cameraMouseDragSpeed.y = -(Input.mousePosition.y - previousMousePos.y);
            previousMousePos = Input.mousePosition;
            
            //convert to world points
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            Ray p1Ray = controlledCamera.ScreenPointToRay(new Vector3(0, 0, 0));
            plane.Raycast(p1Ray, out float p1Distance);
            Vector3 p1World = p1Ray.GetPoint(p1Distance);
            Ray p2Ray = controlledCamera.ScreenPointToRay(new Vector3(1, 0, 0));
            plane.Raycast(p2Ray, out float p2Distance);
            Vector3 p2World = p2Ray.GetPoint(p2Distance);
            Ray p3Ray = controlledCamera.ScreenPointToRay(new Vector3(0, 1, 0));
            plane.Raycast(p3Ray, out float p3Distance);
            Vector3 p3World = p3Ray.GetPoint(p3Distance);

            // converting screen space movement to world space movement
            cameraMouseDragSpeed.x *= (p1World - p2World).magnitude;
            cameraMouseDragSpeed.y *= (p1World - p3World).magnitude;

            cameraMouseDragSpeed /= deltaTime;
            
            // Below 0.15 units/s the mouse counts as still. The timer measures how long it has
            // been still and gates the release flick below.
            if (cameraMouseDragSpeed.magnitude < 0.15f)
            {
                cameraMouseDragSpeed = Vector2.zero;
                mouseCameraSpeedZeroTimer += deltaTime;
            }
            else
            {
                lastMouseCameraSpeed = cameraMouseDragSpeed;
                mouseCameraSpeedZeroTimer = 0;
            }
            mouseMovingTheCamera = true;

            cameraFocusPointDirty = true;
        }

        //the key pressed
        bool moveLeftRightKey = false;
        bool moveUpDownKey = false;

        if (!UIUtility.isInputFieldFocused())
        {
            // Rotation keys rotate continuously when Left Alt's state matches "mode is SNAP", and
            // snap a quarter turn per press when it matches "mode is FREE". So FREE mode without
            // Alt rotates continuously, and Alt in FREE mode snaps.
            int rotationDir = (int)InputManager.getAxisRaw("CameraRotateLeft", "CameraRotateRight");
            if (InputManager.getKey(keysRotateLeftRight) && Input.GetKey(KeyCode.LeftAlt) ==
                (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.SNAP))
            {
                // Adds 450 × cameraRotationSpeed degrees per second of rotation speed for each
                // second the key is held, and smoothRotateCamera decays it.
                cameraRotationSpeed += -rotationDir * 0.25f * Settings.Instance.cameraRotationSpeed * deltaTime * 60f * 30f;
            }
            else if (InputManager.getKeyDown(keysRotateLeftRight) && !mapViewTransitionIsRunning && Input.GetKey(KeyCode.LeftAlt) ==
                     (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.FREE))
            {
                // The string-based stop only affects a coroutine started by the same name, which
                // restarts the snap from the current yaw and remainingRotation.
                StopCoroutine("rotate");
                StartCoroutine("rotate", -rotationDir);
                ScriptableSingleton<SoundAssetManager>.Instance.mapTurn.play2D();
            }

            //keyboard keys pressed this frame:
            moveLeftRightKey = InputManager.getKey(keysMoveLeftRight);
            int cameraMoveHorizontal = (int)InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight");
            // Mathf.Sign(0) is 1, so the key acceleration is reset when the key is released or
            // when the pressed direction differs from the sign of the current acceleration.
            if (!moveLeftRightKey ||
                Mathf.Sign(cameraMoveHorizontal) != Mathf.Sign(panButtonAcceleration.x))
            {
                panButtonAcceleration.x = 0;
            }

            moveUpDownKey = InputManager.getKey(keysMoveUpDown);
            int cameraMoveVertical = (int)InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp");
            if (!moveUpDownKey ||
                Mathf.Sign(cameraMoveVertical) != Mathf.Sign(panButtonAcceleration.y))
            {
                panButtonAcceleration.y = 0;
            }
            
            // Cursor-key panning also cancels following, running pans and held control locks.
            if (InputManager.getKey(keysMoveLeftRightUpDown))
            {
                stopLocksAndPans();
                
                //reset speed if direction changed
                if (cameraMoveHorizontal != 0 && Mathf.Sign(cameraMoveHorizontal) != Mathf.Sign(cameraCursorKeysSpeed.x))
                {
                    cameraCursorKeysSpeed.x = 0;
                }
                if (cameraMoveVertical != 0 && Mathf.Sign(cameraMoveVertical) != Mathf.Sign(cameraCursorKeysSpeed.y))
                {
                    cameraCursorKeysSpeed.y = 0;
                }
                
                //accelerate to max speed (max speed = 1)
                panButtonAcceleration.x += InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight") * deltaTime * edgeScrollAccelerationPerSec;
                panButtonAcceleration.y += InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp") * deltaTime * edgeScrollAccelerationPerSec;
                if (!Settings.Instance.cameraAcceleration)
                {
                    if (panButtonAcceleration.x != 0)
                    {
                        panButtonAcceleration.x = Mathf.Sign(panButtonAcceleration.x);
                    }
                    if (panButtonAcceleration.y != 0)
                    {
                        panButtonAcceleration.y = Mathf.Sign(panButtonAcceleration.y);
                    }
                }

                // Top key-pan speed grows with zoom: with cameraPanSpeed at 1 it is 0.15 × 30 =
                // 4.5 units/s fully zoomed in and 30 units/s fully zoomed out.
                float maxEdgeScrollSpeed = getCameraZoomPanSpeedMultiplicator() * 30 * Settings.Instance.cameraPanSpeed;

                cameraCursorKeysSpeed.x +=  Mathf.Abs(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) * panButtonAcceleration.x * maxEdgeScrollSpeed * deltaTime * 4f;
                cameraCursorKeysSpeed.y +=  Mathf.Abs(InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp")) * panButtonAcceleration.y * maxEdgeScrollSpeed * deltaTime * 4f;

                panButtonAcceleration.x = Mathf.Clamp(panButtonAcceleration.x, -1, 1);
                panButtonAcceleration.y = Mathf.Clamp(panButtonAcceleration.y, -1, 1);
                cameraCursorKeysSpeed.x = Mathf.Clamp(cameraCursorKeysSpeed.x, -maxEdgeScrollSpeed, maxEdgeScrollSpeed);
                cameraCursorKeysSpeed.y = Mathf.Clamp(cameraCursorKeysSpeed.y, -maxEdgeScrollSpeed, maxEdgeScrollSpeed);

                cameraFocusPointDirty = true;
            }
        }

        //the screen border is hit this frame
        bool horizontalEdgeScroll = false;
        bool verticalEdgeScroll = false;

        // Edge scrolling is skipped while dragging or when the window is not focused, so a cursor
        // left at the edge of an inactive window does not scroll.
        if (Settings.Instance.controlsEdgeScrolling && !mouseMovingTheCamera && Application.isFocused)
        {
            int moveX = 0;
            int moveY = 0;

            int xMax = 0;
            int xMin = 0;
            int yMax = 0;
            int yMin = 0;
        
                
            // Shifts the right and top thresholds in by one more pixel. On a 1920 × 1080 screen,
            // scrolling triggers at x ≥ 1918 or x ≤ 1, and at y ≥ 1078 or y ≤ 1.
            xMax = -1;
            yMax = -1;

            //check if mouse is at right or left edge of screen
            if (Mathf.CeilToInt(Input.mousePosition.x) >= Screen.width - edgeScrollDistance + xMax) //right
            {
                moveX = 1;
                horizontalEdgeScroll = true;
            }
            else if (Mathf.FloorToInt(Input.mousePosition.x) <= edgeScrollDistance + xMin) //left
            {
                moveX = -1;
                horizontalEdgeScroll = true;
            }
            else
            {
                edgeScrollAcceleration.x = 0;
            }

            //check if mouse is at top or bottom edge of screen
            if (Mathf.CeilToInt(Input.mousePosition.y) >= Screen.height - edgeScrollDistance + yMax)
            {
                moveY = 1;

                verticalEdgeScroll = true;
            }
            else if (Mathf.FloorToInt(Input.mousePosition.y) <= edgeScrollDistance + yMin)
            {
                moveY = -1;
        
                verticalEdgeScroll = true;
            }
            else
            {
                edgeScrollAcceleration.y = 0;
            }
            
            if (moveX != 0 || moveY != 0)
            {
                // Edge scrolling only breaks a follow lock. Running pan coroutines and held
                // control locks are left alone.
                stopLocks();
                
                //reset speed if the direction was changed
                if (moveX != 0 && Mathf.Sign(moveX) != Mathf.Sign(cameraEdgePanSpeed.x))
                {
                    cameraEdgePanSpeed.x = 0;
                }

                if (moveY != 0 && Mathf.Sign(moveY) != Mathf.Sign(cameraEdgePanSpeed.y))
                {
                    cameraEdgePanSpeed.y = 0;
                }

                //accelerate to max speed (max speed = 1)
                edgeScrollAcceleration.x += moveX * deltaTime;
                edgeScrollAcceleration.y += moveY * deltaTime;

                
                if (!Settings.Instance.cameraAcceleration)
                {
                    if (edgeScrollAcceleration.x != 0)
                    {
                        edgeScrollAcceleration.x = Mathf.Sign(edgeScrollAcceleration.x);
                    }
                    if (edgeScrollAcceleration.y != 0)
                    {
                        edgeScrollAcceleration.y = Mathf.Sign(edgeScrollAcceleration.y);
                    }
                }

                edgeScrollAcceleration.x = Mathf.Clamp(edgeScrollAcceleration.x, -1, 1);
                edgeScrollAcceleration.y = Mathf.Clamp(edgeScrollAcceleration.y, -1, 1);

                float maxEdgeScrollSpeed = getCameraZoomPanSpeedMultiplicator() * edgeScrollSpeedPerSec * Settings.Instance.cameraPanSpeed;

                // Example: acceleration 0.5, maximum speed 20 (fully zoomed out, pan speed 1),
                // 0.016 s frame: speed grows by 0.5 × 10 × 20 × 0.016 = 1.6 units/s this frame, up
                // to the clamp of ±20.
                cameraEdgePanSpeed.x += Mathf.Abs(moveX) * edgeScrollAcceleration.x * edgeScrollAccelerationPerSec * maxEdgeScrollSpeed * deltaTime;
                cameraEdgePanSpeed.y += Mathf.Abs(moveY) * edgeScrollAcceleration.y * edgeScrollAccelerationPerSec * maxEdgeScrollSpeed * deltaTime;

                cameraEdgePanSpeed.x = Mathf.Clamp(cameraEdgePanSpeed.x, -maxEdgeScrollSpeed, maxEdgeScrollSpeed);
                cameraEdgePanSpeed.y = Mathf.Clamp(cameraEdgePanSpeed.y, -maxEdgeScrollSpeed, maxEdgeScrollSpeed);
                
                cameraFocusPointDirty = true;
            }
        }

        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // Touch adds the first finger's raw pixel delta per second to the drag speed,
                // without the world-unit conversion or the sign flip used for mouse drags.
                cameraMouseDragSpeed += Input.GetTouch(0).deltaPosition / deltaTime;
                
                mouseMovingTheCamera = true;

                cameraFocusPointDirty = true;
            }
        }

        //outofbounds
        if (GameController.Instance != null && !isLockedOntoSomething)
        {
            Park park = GameController.Instance.park;
            // Every 30 frames, projects the four viewport edge midpoints onto y = 0, takes their
            // bounding box in park cells (clamped to the park), and records the highest and lowest
            // terrain across those patches.
            if (Time.frameCount % 30 == 0)
            {
                Plane zeroPlane = new Plane(Vector3.up, Vector3.zero);
                float minX = Mathf.Infinity;
                float minZ = Mathf.Infinity;

                float maxX = -Mathf.Infinity;
                float maxZ = -Mathf.Infinity;

                Ray ray = controlledCamera.ViewportPointToRay(new Vector3(0, .5f));
                zeroPlane.Raycast(ray, out float distance);
                var point = ray.GetPoint(distance);
                
                minX = Mathf.Min(minX, point.x);
                minZ = Mathf.Min(minZ, point.z);
                maxX = Mathf.Max(maxX, point.x);
                maxZ = Mathf.Max(maxZ, point.z);
                
                ray = controlledCamera.ViewportPointToRay(new Vector3(1, .5f));
                zeroPlane.Raycast(ray, out distance);
                point = ray.GetPoint(distance);
                
                minX = Mathf.Min(minX, point.x);
                minZ = Mathf.Min(minZ, point.z);
                maxX = Mathf.Max(maxX, point.x);
                maxZ = Mathf.Max(maxZ, point.z);
                
                ray = controlledCamera.ViewportPointToRay(new Vector3(.5f, 0));
                zeroPlane.Raycast(ray, out distance);
                point = ray.GetPoint(distance);

                minX = Mathf.Min(minX, point.x);
                minZ = Mathf.Min(minZ, point.z);
                maxX = Mathf.Max(maxX, point.x);
                maxZ = Mathf.Max(maxZ, point.z);
                
                ray = controlledCamera.ViewportPointToRay(new Vector3(.5f, 1));
                zeroPlane.Raycast(ray, out distance);
                point = ray.GetPoint(distance);
                
                minX = Mathf.Min(minX, point.x);
                minZ = Mathf.Min(minZ, point.z);
                maxX = Mathf.Max(maxX, point.x);
                maxZ = Mathf.Max(maxZ, point.z);

                int minPosX = Mathf.FloorToInt(minX);
                int maxPosX = Mathf.CeilToInt(maxX);
                int minPosZ = Mathf.FloorToInt(minZ);
                int maxPosZ = Mathf.CeilToInt(maxZ);
                
                minPosX = Mathf.Clamp(minPosX, 0, park.xSize - 1);
                maxPosX = Mathf.Clamp(maxPosX, 0, park.xSize - 1);
                minPosZ = Mathf.Clamp(minPosZ, 0, park.zSize - 1);
                maxPosZ = Mathf.Clamp(maxPosZ, 0, park.zSize - 1);

                // The maximum starts at 0, so it is never below ground level. The minimum stays at
                // float.MaxValue when no patch was found.
                maxOutOfBoundsTerrainHeight = 0;
                minOutOfBoundsTerrainHeight = float.MaxValue;

                for (int i = minPosX; i <= maxPosX; i++)
                {
                    for (int j = minPosZ; j <= maxPosZ; j++)
                    {
                        LandPatch patch = park.getTerrain(i, j);
                        if (patch == null)
                        {
                            continue;
                        }

                        maxOutOfBoundsTerrainHeight = Mathf.Max(maxOutOfBoundsTerrainHeight, patch.getHighestHeight());
                        minOutOfBoundsTerrainHeight = Mathf.Min(minOutOfBoundsTerrainHeight, patch.getLowestHeight());
                    }
                }
            }
            
            
            // Casts the screen-center ray to the plane at the highest terrain and measures how far
            // the hit lies outside 0..xSize and 0..zSize. For example, a hit at x = 110 in a
            // 100-wide park gives -10, the vector pointing back inside.
            Plane plane = new Plane(Vector3.up, new Vector3(0, maxOutOfBoundsTerrainHeight, 0));
            Ray rayMax = controlledCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f));
            plane.Raycast(rayMax, out float distanceMax);
            Vector3 pointMax = rayMax.GetPoint(distanceMax);

            bool hitOutOfBoundsMax = false;
            Vector3 distanceCenterMax = Vector3.zero;
            if (pointMax.x > park.xSize)
            {
                distanceCenterMax.x += park.xSize - pointMax.x;
                hitOutOfBoundsMax = true;
            }
            else if (pointMax.x < 0)
            {
                distanceCenterMax.x += -pointMax.x;
                hitOutOfBoundsMax = true;
            }

            if (pointMax.z > park.zSize)
            {
                distanceCenterMax.z += park.zSize - pointMax.z;
                hitOutOfBoundsMax = true;
            }
            else if (pointMax.z < 0)
            {
                distanceCenterMax.z += -pointMax.z;
                hitOutOfBoundsMax = true;
            }

            // Repeats the test at the lowest terrain height on the same ray.
            plane = new Plane(Vector3.up, new Vector3(0, minOutOfBoundsTerrainHeight, 0));
            plane.Raycast(rayMax, out distanceMax);
            pointMax = rayMax.GetPoint(distanceMax);

            bool hitOutOfBoundsMin = false;
            Vector3 distanceCenterMin = Vector3.zero;
            if (pointMax.x > park.xSize)
            {
                distanceCenterMin.x += park.xSize - pointMax.x;
                hitOutOfBoundsMin = true;
            }
            else if (pointMax.x < 0)
            {
                distanceCenterMin.x += -pointMax.x;
                hitOutOfBoundsMin = true;
            }

            if (pointMax.z > park.zSize)
            {
                distanceCenterMin.z += park.zSize - pointMax.z;
                hitOutOfBoundsMin = true;
            }
            else if (pointMax.z < 0)
            {
                distanceCenterMin.z += -pointMax.z;
                hitOutOfBoundsMin = true;
            }

            // The camera is pushed back only when the view center is outside the park at both
            // heights, and only by the smaller of the two offsets. At 60 fps or below it moves 10%
            // of that offset per frame, so 10 units out moves 1 unit.
            if (hitOutOfBoundsMin && hitOutOfBoundsMax)
            {
                Vector3 notTooFar = distanceCenterMin;
                if (distanceCenterMax.sqrMagnitude < distanceCenterMin.sqrMagnitude)
                {
                    notTooFar = distanceCenterMax;
                }

                controlledCamera.transform.position += notTooFar * (cameraBoundsElasticity * Mathf.Clamp01(deltaTime * 60));
            }
        }
        
        // Drag inertia decays at 6 per second, about 10% of its speed per 60 fps frame, and snaps
        // to zero below 0.005.
        if (!mouseMovingTheCamera)
        {
            //decelerate mouse camera
            if (Mathf.Abs(cameraMouseDragSpeed.magnitude) < 0.005f)
            {
                cameraMouseDragSpeed = Vector2.zero;
            }

            cameraMouseDragSpeed.x -= cameraMouseDragSpeed.x * Mathf.Clamp01(6f * deltaTime);
            cameraMouseDragSpeed.y -= cameraMouseDragSpeed.y * Mathf.Clamp01(6f * deltaTime);
        }

        if (!moveLeftRightKey)
        {
            // With cameraAcceleration off, key and edge speeds stop immediately when their input
            // ends. Otherwise they decay at 16 per second, about 26% per 60 fps frame.
            if (Mathf.Abs(cameraCursorKeysSpeed.x) < 0.005f || !Settings.Instance.cameraAcceleration)
            {
                cameraCursorKeysSpeed.x = 0;
            }

            cameraCursorKeysSpeed.x -= cameraCursorKeysSpeed.x * Mathf.Clamp01(16f * deltaTime);
        }
        if (!moveUpDownKey)
        {
            if (Mathf.Abs(cameraCursorKeysSpeed.y) < 0.005f || !Settings.Instance.cameraAcceleration)
            {
                cameraCursorKeysSpeed.y = 0;
            }

            cameraCursorKeysSpeed.y -= cameraCursorKeysSpeed.y * Mathf.Clamp01(16f * deltaTime);
        }

        if (!horizontalEdgeScroll)
        {
            if (Mathf.Abs(cameraEdgePanSpeed.x) < 0.005f || !Settings.Instance.cameraAcceleration)
            {
                cameraEdgePanSpeed.x = 0;
            }

            cameraEdgePanSpeed.x -= cameraEdgePanSpeed.x * Mathf.Clamp01(16f * deltaTime);
        }
        if (!verticalEdgeScroll)
        {
            if (Mathf.Abs(cameraEdgePanSpeed.y) < 0.005f || !Settings.Instance.cameraAcceleration)
            {
                cameraEdgePanSpeed.y = 0;
            }

            cameraEdgePanSpeed.y -= cameraEdgePanSpeed.y * Mathf.Clamp01(16f * deltaTime);
        }
        
        //Dragging the mouse and releasing exactly in one frame.
        if (InputManager.getKeyUp("CameraPanDrag") && cameraMouseDragSpeed == Vector2.zero && mouseCameraSpeedZeroTimer < 0.075f)
        {
            cameraMouseDragSpeed = lastMouseCameraSpeed;
        }

        // The Vector2 speeds become a Vector3 with z = 0: y is applied along the flattened forward
        // and x along the camera's right.
        Vector3 pan = cameraMouseDragSpeed + cameraCursorKeysSpeed + cameraEdgePanSpeed;

        if (pan.magnitude > .01f)
        {
            cameraFocusPointDirty = true;
        }
        
        forward *= pan.y;
        forward += controlledCamera.transform.right * pan.x;
        controlledCamera.transform.position += forward * deltaTime;

        float zoomAmount = 0;
        // Zoom input is ignored during a map-view transition, which is itself easing targetZoom.
        if (!mapViewTransitionIsRunning)
        {
            float mouseScroll = Input.GetAxis("Mouse ScrollWheel") * Settings.Instance.cameraZoomSpeed;
            if (mouseScroll != 0)
            {
                // Wheel zoom is blocked over UI unless the hovered object carries a
                // NonBlockingUIElement component.
                if (!UIUtility.isMouseOverUIElement(out GameObject hoveredObject) || hoveredObject != null && hoveredObject.TryGetComponent(out NonBlockingUIElement _))
                {
                    zoomAmount += mouseScroll;

                    // Zooms toward the cursor normally, but toward the screen center while
                    // following, so the followed object stays centered.
                    if (!isLockedOntoSomething)
                    {
                        zoomToPosition = Input.mousePosition;
                        cameraFocusPointDirty = true;
                    }
                    else
                    {
                        zoomToPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                    }
                }
            }

            // Keyboard zoom runs at 240 × cameraZoomSpeed per second and always anchors to the
            // screen center.
            float zoomAxis = InputManager.getAxisRaw("CameraZoomIn", "CameraZoomOut") * 4 * 60 *
                             Settings.Instance.cameraZoomSpeed * deltaTime;
            
            zoomAmount += zoomAxis;
            
            if (zoomAxis != 0)
            {
                zoomToPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            }
        }
        
        // When new input opposes the remaining gap, targetZoom restarts from currentZoom so the
        // reversal takes effect at once. Because Sign(0) is 1, zooming in from rest also resets
        // it, which has no effect.
        if (zoomAmount != 0 && Mathf.Sign(zoomAmount) != Mathf.Sign(targetZoom - currentZoom))
        {
            targetZoom = currentZoom;
        }

        // Scaling by getZoomMultiplicator makes the same scroll cover a proportional distance at
        // any resolution or field of view.
        targetZoom += zoomAmount * getZoomMultiplicator();
        targetZoom = Mathf.Clamp(targetZoom, getActualMinZoom(), getActualMaxZoom());

        // Once within 0.1 of the target, the camera is no longer repositioned, but the audio mix
        // still follows the zoom level.
        if (Mathf.Abs(currentZoom - targetZoom) > cameraBoundsElasticity)
        {
            updateZoom();
        }
        else
        {
            updateAudioMix();
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the followed object has already moved this frame when
    /// the camera catches up.
    /// </summary>
    public void LateUpdate()
    {
        if(!isLockedOntoSomething)
        {
            return;
        }
        followObject();
    }

    private void updateZoom()
    {
        //still the center position of the camera assumed to be focused on some terrain
        Plane terrainPlane = new Plane(Vector3.up, Vector3.zero);
        
        float distance;
        // Distance from the camera to where the screen-center ray meets y = 0. It is the reference
        // against which currentZoom is measured.
        Ray screenCenterRay = controlledCamera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        terrainPlane.Raycast(screenCenterRay, out distance);
        float currentTerrainDistance = (screenCenterRay.GetPoint(distance) - controlledCamera.transform.position).magnitude;
        
        Vector3 worldPosAtMousePosition = Vector3.zero;
        Ray zoomRay = controlledCamera.ScreenPointToRay(zoomToPosition);
        if (terrainPlane.Raycast(zoomRay, out distance))
        {
            worldPosAtMousePosition = zoomRay.GetPoint(distance);
        }
        
        // The ratio of the anchor ray's ground distance to the center ray's ground distance. It
        // lets the camera move along the anchor ray while the center distance comes to about
        // currentZoom. For example, a center distance of 100 and a cursor distance of 120 give
        // 1.2, so currentZoom 80 places the camera 96 from the cursor point.
        float targetZoomScalar = (zoomRay.GetPoint(distance) - controlledCamera.transform.position).magnitude / currentTerrainDistance;
        
        // Fallback to prevent division by zero or infinity
        if (currentTerrainDistance <= 0)
        {
            targetZoomScalar = 1;
        }
        
        // Exponential easing: at 60 fps about 13% of the remaining zoom gap is covered per frame.
        currentZoom = Mathf.Lerp(currentZoom, targetZoom, Time.unscaledDeltaTime * 8f);
        float effectiveZoom = currentZoom * targetZoomScalar;
        
        //zoom
        controlledCamera.transform.position = worldPosAtMousePosition - zoomRay.direction * effectiveZoom;

        //updating farclip distance to the actual terrain
        if (terrainPlane.Raycast(zoomRay, out distance))
        {
            // Re-casts from a point slightly beyond currentZoom back along the ray to size the
            // clip planes. A ground distance of 200 gives a far plane of 230 and a near plane of
            // ceil(230 × 0.04) = 10.
            zoomRay.origin = zoomRay.GetPoint(distance) - zoomRay.direction * (currentZoom + edgeScrollAccelerationPerSec);
            
            if (terrainPlane.Raycast(zoomRay, out distance))
            {
                controlledCamera.farClipPlane = Mathf.CeilToInt(distance * 1.15f);
                controlledCamera.nearClipPlane = Mathf.Max(1, Mathf.CeilToInt(controlledCamera.farClipPlane * .04f));
                
                // A fadeout setting of 1 or more leaves the shadow distance unlimited. Otherwise
                // the distance goes from 1.05 × the far plane toward that value × the setting as
                // zoom% cubed rises. Example: far plane 230 with setting 0.5 and zoom 0.5 gives
                // 241.5 − 0.125 × 120.75 ≈ 226.4.
                if (Settings.Instance.graphicsShadowFadeoutDistance >= 1)
                {
                    QualitySettings.shadowDistance = float.MaxValue;
                }
                else
                {
                    float shadowDistance = controlledCamera.farClipPlane * 1.05f;
                    
                    QualitySettings.shadowDistance = Mathf.Lerp(shadowDistance,
                        shadowDistance * Settings.Instance.graphicsShadowFadeoutDistance,
                        getZoomPercentage() * getZoomPercentage() * getZoomPercentage());
                }

            }
        }
        
        updateAudioMix();
        updateTiltShift();

        InternalEventManager.Instance.RaiseOnZoomLevelChanged(getZoomPercentage());
    }

    private void updateSmoothRotationSpeed(float deltaTime)
    {
        // Horizontal drag maps one screen width to 160°. For example, 96 px on a 1920 px screen
        // turns 8° this frame; dragging right gives a positive speed.
        int dir = Input.mousePosition.x > previousMousePos.x ? -1 : 1;
        float offset = -Mathf.Abs(Input.mousePosition.x - previousMousePos.x) / Screen.width;
        cameraRotationSpeed = offset * 160 * dir / deltaTime;
    }

    private void smoothRotateCamera(float deltaTime)
    {
        // Turns around the world up axis through the focus point, so the pivot stays fixed on
        // screen.
        Vector3 pivot = getCameraFocusPoint();
        
        controlledCamera.transform.RotateAround(pivot, Vector3.up,
            cameraRotationSpeed * deltaTime);

        // Decays at 6 per second, so rotation coasts to a stop after the input ends.
        cameraRotationSpeed -= cameraRotationSpeed * Mathf.Clamp01(6 * deltaTime);
    }
    
    private void updateSmoothTiltSpeed(float deltaTime)
    {
        // Tilt is frozen in map view, which keeps a fixed 90° pitch.
        if (mapView)
        {
            return;
        }

        // One screen height of drag maps to 150°. cameraVerticalAxisDirection flips the sense when
        // it is negative.
        int dir = Input.mousePosition.y > previousMousePos.y ? -1 : 1;
        dir *= Settings.Instance.cameraVerticalAxisDirection;
        float offset = -Mathf.Abs(Input.mousePosition.y - previousMousePos.y) / Screen.height;
        cameraTiltSpeed = offset * 150 * dir / deltaTime;
    }

    private void smoothTiltCamera(float deltaTime)
    {
        Vector3 pivot = getCameraFocusPoint();
        
        //test if rotation will be possible to not change the forward direction of the camera
        Vector3 euler = controlledCamera.transform.eulerAngles;
        // Rewrites the speed so this step lands exactly on the 45°–90° pitch range. Example: pitch
        // 85, speed 600, dt 0.016 would give 94.6, so it is clamped to 90 and the speed becomes 5
        // / 0.016 = 312.5.
        cameraTiltSpeed = (Mathf.Clamp(euler.x + cameraTiltSpeed * deltaTime, 45, 90) - euler.x) / deltaTime;

        //store values to be able to rewrite the change if rotation would change the direction
        Vector3 prevPos = controlledCamera.transform.position;
        Quaternion prevRot = controlledCamera.transform.rotation;
        controlledCamera.transform.RotateAround(pivot, controlledCamera.transform.right,
            cameraTiltSpeed * deltaTime);
        
        //check for direction swap
        if (Mathf.Sign(cameraTiltSpeed) > 0 && controlledCamera.transform.eulerAngles.x < prevRot.eulerAngles.x)
        {
            //rewrite position
            controlledCamera.transform.position = prevPos;
            controlledCamera.transform.rotation = prevRot;
        }
        
        cameraTiltSpeed -= cameraTiltSpeed * Mathf.Clamp01(9 * deltaTime);
    }
    
    /// <summary>
    /// Snap rotation coroutine. It works in quarter turns offset by the snap angle, or by 0 in map
    /// view, and rotates to the next grid line in direction dir over about 0.25 s.
    /// </summary>
    private IEnumerator rotate(int dir)
    {
        cameraRotationSpeed = 0;
        
        if (Mathf.Sign(remainingRotation) != Mathf.Sign(dir))
        {
            remainingRotation = 0;
        }
        
        float standardAngle = Settings.Instance.cameraRotationSnapAngle;
        if (mapView)
        {
            standardAngle = 0;
        }
        
        // Including remainingRotation makes a press during a running snap aim one step past its
        // target. For example, a yaw of 60 heading for 90 (remaining 30) with snap 0 gives
        // rotation 1, so the new target is 180.
        float rotation = (controlledCamera.transform.eulerAngles.y + remainingRotation - standardAngle) / 90f;
        float addRotation = 0;
        // Off the grid by more than 1°, only half a step is added, so rounding lands on the next
        // grid line rather than skipping one. For example, a yaw of 30, snap 0 and dir +1 give
        // round(0.333 + 0.5) = 1, so the target is 90.
        if (Mathf.RoundToInt(Mathf.Abs(rotation * 90)) % 90 > 1)
        {
            addRotation = .5f * dir;
        }
        else
        {
            addRotation = dir;
        }

        float target = Mathf.RoundToInt(rotation + addRotation) * 90 + standardAngle;

        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);
            
            // Each frame turns a fraction t of the angle still left, and t reaches 1 on the last
            // frame, so the rotation ends exactly on target.
            float angle = Mathf.DeltaAngle(controlledCamera.transform.eulerAngles.y, target);
            remainingRotation = angle;
            
            controlledCamera.transform.RotateAround(getCameraFocusPoint(), Vector3.up,
                Mathf.Lerp(0, angle, t));

            yield return null;
        }

        remainingRotation = 0;
    }
    
    /// <summary>
    /// Rotates to an absolute yaw. With lockCamera, player camera input is blocked until the
    /// remaining angle is under 1°.
    /// </summary>
    public void rotateTo(float angle, bool lockCamera = false)
    {
        StartCoroutine(rotateToAnim(angle, lockCamera));
    }
    
    private IEnumerator rotateToAnim(float angle, bool lockCamera = false)
    {
        if (lockCamera)
        {
            GameController.Instance.pushCameraControlLock();
            // Counted so that stopLocksAndPans can pop this lock if the animation is interrupted.
            activeCameraControlLockCount++;
        }
        cameraRotationSpeed = 0;
        float t = 0;
        while (t < 1)
        {
            // t rises at a fixed rate each second, and each frame turns that fraction of the
            // remaining angle.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / edgeScrollAccelerationPerSec);
            
            float cameraRotation = Mathf.DeltaAngle(controlledCamera.transform.eulerAngles.y, angle);
            remainingRotation = cameraRotation;
            // The lock is released once the size of the remaining angle drops below 1°.
            if (lockCamera && Mathf.Abs(remainingRotation) < 1f)
            {
                GameController.Instance.popCameraControlLock();
                activeCameraControlLockCount--;
                lockCamera = false;
            }

            controlledCamera.transform.RotateAround(getCameraFocusPoint(), Vector3.up,
                Mathf.Lerp(0, cameraRotation, t));

            yield return null;
        }

        remainingRotation = 0;
    }
    
    private void onCameraRotationSnapAngleSettingChanged()
    {
        if (!mapView)
        {
            cameraFocusPointDirty = true;
            // The pivot is taken before the yaw changes so that the same ground point can be
            // re-centered afterwards.
            Vector3 pivot = getCameraFocusPoint();

            float standardAngle = Settings.Instance.cameraRotationSnapAngle;
            // Rounds the yaw to the nearest grid line of the new snap angle. For example, a yaw of
            // 100 with a new angle of 30 gives round(0.78) = 1, so the yaw becomes 120.
            float rotation = (controlledCamera.transform.eulerAngles.y - standardAngle) / 90f;

            Vector3 euler = controlledCamera.transform.eulerAngles;
            euler.y = Mathf.RoundToInt(rotation) * 90 + standardAngle;
            controlledCamera.transform.eulerAngles = euler;

            //align to screen center
            focusOn(pivot);
        }
    }

    public void setUseHighMaxZoom(bool enable)
    {
        // Changes the zoom ceiling. targetZoom is clamped to it on the next eventUpdate.
        useHighMaxZoom = enable;
    }

    public bool getUseHighMaxZoom()
    {
        return useHighMaxZoom;
    }

    /// <summary>
    /// Shakes the camera for duration seconds of unscaled time. The offset is undone when the shake
    /// finishes.
    /// </summary>
    public void shake(float duration, float magnitude)
    {
        StartCoroutine(animateShake(duration, magnitude));
    }

    private IEnumerator animateShake(float duration, float magnitude)
    {
        float elapsed = 0f;
        Vector3 lastMovementVector = Vector3.zero;
        
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;       

            float percentComplete = elapsed / duration;         
            // Full strength for the first 75% of the duration, then a linear fade to zero. At
            // 87.5% the damper is 1 − 0.5 = 0.5.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            float x = UnityEngine.Random.value * 2.0f - 1.0f;
            float y = UnityEngine.Random.value * 2.0f - 1.0f;
            x *= magnitude * damper;
            y *= magnitude * damper;
               
            Vector3 movementVector = new Vector3(x, y, 0);
            // Only the change in offset is applied, so panning during the shake still works and
            // the net displacement always equals the latest offset.
            controlledCamera.transform.position += movementVector - lastMovementVector;
            lastMovementVector = movementVector;
            
            yield return null;
        }
        // Removes the last offset so the camera ends where it would have been without the shake.
        controlledCamera.transform.position -= lastMovementVector;
    }

    private float getActualMinZoom()
    {
        // In unlocked mode the zoom bounds become 0 and the unscaled highMaxZoom.
        if (Global.CONTROL_ZOOM_UNLOCKED)
        {
            return 0;
        }
        return Mathf.Max(25, minZoom * getZoomMultiplicator());
    }

    private float getActualMaxZoom()
    {
        if (Global.CONTROL_ZOOM_UNLOCKED)
        {
            return highMaxZoom;
        }
        return (useHighMaxZoom ? highMaxZoom : maxZoom) * getZoomMultiplicator();
    }

    private float getZoomMultiplicator()
    {
        // Scales zoom distances by screen height relative to 768 px and by fovMultiplier. At 1080
        // px with a 60° field of view this is 1.406 × 0.0302 ≈ 0.0425.
        return Screen.height / 768f * fovMultiplier;
    }

    private void toggleMapView()
    {
        mapView = !mapView;
        
        // Stops any snap rotation and restarts the transition by name, so toggling mid-transition
        // reverses from the current orientation.
        StopCoroutine("rotate");
        StopCoroutine("animateMapViewTransition");
        StartCoroutine("animateMapViewTransition");
    }
    
    private IEnumerator animateMapViewTransition()
    {
        cameraFocusPointDirty = true;
        float startYRotation = mapViewMapCameraYRotation;
        float neededXRotation = 90;
        if (mapView)
        {
            // The yaw of the mode being left is stored only when no transition is already running,
            // so reversing halfway keeps the heading recorded before the first toggle.
            if (!mapViewTransitionIsRunning)
            {
                mapViewRegularCameraYRotation = controlledCamera.transform.rotation.eulerAngles.y;
            }
            neededXRotation = 90;
            startYRotation = mapViewMapCameraYRotation;
        }
        else
        {
            if (!mapViewTransitionIsRunning)
            {
                mapViewMapCameraYRotation = controlledCamera.transform.rotation.eulerAngles.y;
            }
            neededXRotation = 45;
            startYRotation = mapViewRegularCameraYRotation;
        }

        Vector3 centerPoint = getCameraFocusPoint();

        ScriptableSingleton<SoundAssetManager>.Instance.mapTurn.play2D();

        Quaternion startRotation = controlledCamera.transform.rotation;

        // Map view targets a 90° pitch and normal view 45°, each with the yaw remembered for that
        // mode.
        Quaternion endRotation = Quaternion.Euler(neededXRotation, startYRotation, 0);

        mapViewTransitionIsRunning = true;

        float t = 0;
        while (t < 1)
        {
            // Takes about a third of a second. mapViewTransitionIsRunning blocks zoom input and
            // snap rotation meanwhile.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3);
            Vector3 distance = controlledCamera.transform.position - centerPoint;

            //use sinerp to fix slight jerking that was noticeable while rotating
            controlledCamera.transform.rotation = Quaternion.Slerp(startRotation, endRotation, Mathfx.Sinerp(0, 1, t));
            // Keeps the camera at its current distance from the center point while the rotation
            // changes, so the same spot stays in view.
            controlledCamera.transform.position = centerPoint - controlledCamera.transform.forward.normalized * distance.magnitude;
            // Pulls targetZoom to currentZoom so any zoom in progress stops during the transition.
            targetZoom = Mathf.Lerp(targetZoom, currentZoom, t);
            yield return null;
        }

        mapViewTransitionIsRunning = false;
        targetZoom = currentZoom;
    }

    /// <summary>
    /// Returns the camera position at the current altitude whose forward ray passes through
    /// targetLocation. It is found by casting backward along the view direction to the camera's
    /// height plane.
    /// </summary>
    private Vector3 focusOnCameraPosition(Vector3 targetLocation)
    {
        //focus towards a point on the same altitude as the camera
        Plane neededCameraAltitude = new Plane(Vector3.up, controlledCamera.transform.position);
        Ray worldPosition = new Ray(targetLocation, -controlledCamera.transform.forward);
        neededCameraAltitude.Raycast(worldPosition, out float neededAltitudeDistance);
        return worldPosition.GetPoint(neededAltitudeDistance);
    }

    public void focusOn(Vector3 targetLocation)
    {
        controlledCamera.transform.position = focusOnCameraPosition(targetLocation);
        cameraFocusPointDirty = true;
        zoomToPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        // Besides re-centering, updateZoom refreshes the zoom placement and the clip planes for
        // the new spot.
        updateZoom();//updates bounds
    }

    public void panTo(Vector3 targetLocation, bool lockCamera = false)
    {
        // Stores the focus point directly so the next pivot lookup needs no raycast.
        cameraFocusPoint = targetLocation;
        cameraFocusPointDirty = false;
        
        // Cancels any earlier pan and pops its locks first, so the new coroutine handle can be
        // stored safely.
        stopLocksAndPans();
        animatePanToCoroutine = StartCoroutine(animatePanTo(targetLocation, lockCamera));
    }
    
    public void panToIfOutsideScreenBounds(Vector3 targetLocation)
    {
        //check if in valid bounds
        var viewportPoint = controlledCamera.WorldToViewportPoint(targetLocation);
        
        // Nothing moves while the target sits inside the central 20%–80% viewport box.
        if (viewportPoint.x < .2f || viewportPoint.x > .8f || viewportPoint.y < .2f || viewportPoint.y > .8f)
        {

            viewportPoint.x = Mathf.Clamp(viewportPoint.x, 0.2f, 0.8f);
            viewportPoint.y = Mathf.Clamp(viewportPoint.y, 0.2f, 0.8f);
            
            // ViewportToWorldPoint keeps the target's depth from WorldToViewportPoint, so the
            // clamped point lies at the same distance from the camera.
            Vector3 nextPos = controlledCamera.ViewportToWorldPoint(viewportPoint);
            
            //the distance between the terget and the opposite screen side in the viewport space should be equal
            //this is done by calculating the point that has the same distance to the border of the screen
            Vector3 screenCenter = focusOnCameraPosition(targetLocation);
            Vector3 screenBorder = focusOnCameraPosition(nextPos);
            
            // Subtracting the framing position of the clamped point from that of the target gives
            // the camera shift that moves the target onto the box edge rather than to the center.
            Vector3 cameraPosition = controlledCamera.transform.position + (screenCenter - screenBorder);

            // Intersects the shifted camera's forward ray with the target's height plane, giving
            // the point panTo should center.
            Plane plane = new Plane(Vector3.up, targetLocation);
            Ray ray = new Ray(cameraPosition, controlledCamera.transform.forward);
            plane.Raycast(ray, out float dis);
            
            Vector3 panToTargetPoint = ray.GetPoint(dis);
            
            panTo(panToTargetPoint);
        }

        // Stored after panTo, which also sets it, so the pivot is the target itself rather than
        // the pan's aim point.
        cameraFocusPoint = targetLocation;
        cameraFocusPointDirty = false;
    }

    public void centerOnIfOutsideScreenBounds(Vector3 targetLocation)
    {
        cameraFocusPoint = targetLocation;
        cameraFocusPointDirty = false;
        
        var viewportPoint = controlledCamera.WorldToViewportPoint(targetLocation);

        // Unlike panToIfOutsideScreenBounds, this centers the target fully when it leaves the
        // central box.
        if (viewportPoint.x < .2f || viewportPoint.x > .8f || viewportPoint.y < .2f || viewportPoint.y > .8f)
        {
            panTo(targetLocation);
        }
    }

    private void stopLocksAndPans()
    {
        // With nothing to cancel it returns early, leaving the pan speeds untouched.
        if (!isLockedOntoSomething && animatePanToCoroutine == null && activeCameraControlLockCount <= 0)
        {
            return;
        }
        
        cameraMouseDragSpeed = Vector2.zero;
        cameraCursorKeysSpeed = Vector2.zero;
        cameraEdgePanSpeed = Vector2.zero;
        
        stopLocks();
        
        if (animatePanToCoroutine != null)
        {
            StopCoroutine(animatePanToCoroutine);
            animatePanToCoroutine = null;
        }

        // Pops every lock this controller pushed, so GameController's lock stack is left as other
        // code set it.
        for (int i = activeCameraControlLockCount; i > 0; i--)
        {
            GameController.Instance.popCameraControlLock();
            activeCameraControlLockCount--;
        }
    }

    private void stopLocks()
    {
        if (isLockedOntoSomething)
        {
            lockedOnto = null;
            lockedOntoObjectCameraDistance = -1;
            // Following may have switched on underground mode for the object's position, so losing
            // the lock switches it off.
            GameController.Instance.park.forceDisableUndergroundMode();
            isLockedOntoSomething = false;
        }
    }

    /// <summary>
    /// Pans toward targetLocation over about a second. The lock, if requested, is held until the
    /// end unless stopLocksAndPans interrupts the pan.
    /// </summary>
    private IEnumerator animatePanTo(Vector3 targetLocation, bool lockCamera = false)
    {
        if (lockCamera)
        {
            GameController.Instance.pushCameraControlLock();
            activeCameraControlLockCount++;
        }
        float t = 0;
        while (t < 1)
        {
            // Lerping from the current position with a t that grows each frame gives an ease-in
            // toward the target, reached exactly once t passes 1.
            t += Time.unscaledDeltaTime;
            var newCameraPosition = focusOnCameraPosition(targetLocation);

            Vector3 targetWorldPosition = Vector3.zero;
            // Follows the view direction from the target down to y = 0 and frames that ground
            // point, which places the target itself on the screen-center ray.
            Ray ray = new Ray(targetLocation, controlledCamera.transform.forward);
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            if (plane.Raycast(ray, out float distance))
            {
                targetWorldPosition = ray.GetPoint(distance);
                newCameraPosition = focusOnCameraPosition(targetWorldPosition);
            }

            controlledCamera.transform.position = Vector3.Lerp(controlledCamera.transform.position,
                newCameraPosition, t);

            yield return null;
        }
        if (lockCamera)
        {
            GameController.Instance.popCameraControlLock();
            activeCameraControlLockCount--;
        }

        animatePanToCoroutine = null;
    }

    public void lockOnto(GameObject lockedOnto)
    {
        // Locking onto the person currently carried by the pick-up tool is ignored.
        if (GameController.Instance.getActiveMouseTool() is PersonPickUpTool && (GameController.Instance.getActiveMouseTool() as PersonPickUpTool).pickedUpPerson.gameObject == lockedOnto)
        {
            return;
        }

        // A null target clears the old lock, but the lock flag is still set below. The next
        // followObject sees the null and clears it again.
        if (lockedOnto == null)
        {
            stopLocks();
        }
        
        this.lockedOnto = lockedOnto;
        // -1 tells followObject to measure the initial gap, so the camera glides to the new target
        // instead of jumping.
        lockedOntoObjectCameraDistance = -1;
        isLockedOntoSomething = true;
    }

    private Vector3 getLockedOntoObjectPosition()
    {
        Person p = lockedOnto.GetComponent<Person>();
        if (p != null)
        {
            // People report a visualization position, which is used instead of the GameObject's
            // transform.
            return p.getCurrentWorldPositionForVisualization();
        }
        return lockedOnto.transform.position;
    }

    private void followObject()
    {
        if (lockedOnto == null)
        {
            stopLocks();
            return;
        }
        
        var objectPosition = getLockedOntoObjectPosition();
        
        var newCameraPosition = focusOnCameraPosition(objectPosition);
        
        //calculate position based on relative distance
        if (lockedOntoObjectCameraDistance < 0)
        {
            // On the first follow frame the current gap becomes the starting offset.
            lockedOntoObjectCameraDistance = Vector3.Distance(controlledCamera.transform.position, newCameraPosition);
        }
        if (lockedOntoObjectCameraDistance > 0)
        {
            Vector3 currentCameraDirection = newCameraPosition - controlledCamera.transform.position;
            // The offset shrinks by 5 per second and never exceeds the real gap. For example, 50
            // becomes 46 after a 0.016 s frame, and the camera stays that far short of the framing
            // position along its approach direction.
            lockedOntoObjectCameraDistance -= lockedOntoObjectCameraDistance *
                                              Time.unscaledDeltaTime * 5;
            // Clamp the distance to prevent exceeding the current distance
            lockedOntoObjectCameraDistance = Mathf.Min(currentCameraDirection.magnitude, lockedOntoObjectCameraDistance);
            
            if (lockedOntoObjectCameraDistance < 0.001)
            {
                lockedOntoObjectCameraDistance = 0;
            }

            newCameraPosition -= currentCameraDirection.normalized * lockedOntoObjectCameraDistance;
        }

        controlledCamera.transform.position = newCameraPosition;
        cameraFocusPointDirty = true;

        // Lets the park switch to underground view when the followed object is underground.
        GameController.Instance.park.checkForceEnableUndergroundMode(objectPosition);
    }

    private float getCameraZoomPanSpeedMultiplicator()
    {
        // Pan speeds scale from 15% when fully zoomed in to 100% when fully zoomed out.
        return Mathf.Lerp(.15f, 1, getZoomPercentage());
    }

    public float getZoomPercentage()
    {
        // InverseLerp clamps, so the result stays within 0..1 even when currentZoom is outside the
        // current bounds.
        return Mathf.InverseLerp(getActualMinZoom(), getActualMaxZoom(), currentZoom);
    }

    public void setZoomPercentage(float zoomPercentage, bool snap = false)
    {
        targetZoom = Mathf.Lerp(getActualMinZoom(), getActualMaxZoom(), zoomPercentage);
        // Without snap, only the target changes, and eventUpdate eases currentZoom toward it over
        // the following frames.
        if (snap)
        {
            currentZoom = targetZoom;
        }
        zoomToPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        updateZoom();
    }

    public void updateAudioMix()
    {
        if (AudioController.Instance != null)
        {
            AudioController.Instance.setZoomLevel(getZoomPercentage());
        }
    }

    public void updateTiltShift()
    {
        if (tiltShift != null)
        {
            float invertedZoomPercentage = 1 - getZoomPercentage();
            float tiltShiftIntensity = Settings.Instance.graphicsTiltShiftIntensity;

            // Tilt-shift goes from 30% of the configured intensity when fully zoomed out to 100%
            // when fully zoomed in, following zoom-in cubed. Intensity 1 at 50% zoom gives 0.3 +
            // 0.7 × 0.125 = 0.3875.
            float tiltShiftValue = Mathf.Lerp(tiltShiftIntensity * .3f, tiltShiftIntensity,
                invertedZoomPercentage * invertedZoomPercentage * invertedZoomPercentage);

            // The effect is switched off entirely when the value is zero or below.
            tiltShift.enabled = tiltShiftValue > 0;
            
            tiltShift.Area = tiltShiftValue;
        }
    }

    private Vector3 getCameraFocusPoint()
    {
        //returns a cached value if possible because it is very expensive to raycast for big maps with lots of reloads.
        if (isLockedOntoSomething && lockedOnto != null)
        {
            return getLockedOntoObjectPosition();
        }

        if (cameraFocusPointDirty)
        {
            cameraFocusPointDirty = false;
            updateCameraFocusPoint();
        }
        
        return cameraFocusPoint;
    }

    private void updateCameraFocusPoint()
    {
        Ray cameraScreenCenterRay = controlledCamera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        RaycastHit hit;
        // Physics raycast limited to the single layer in the mask. If it misses, the center ray is
        // intersected with the horizontal plane at y = 3, and if that also fails the origin is
        // used.
        if (Physics.Raycast(cameraScreenCenterRay, out hit, float.MaxValue, 1 << 12))
        {
            cameraFocusPoint = hit.point;
        }
        else
        {
            Plane plane = new Plane(Vector3.up, new Vector3(0, 3, 0));
            if (plane.Raycast(cameraScreenCenterRay, out float distance))
            {
                cameraFocusPoint = cameraScreenCenterRay.GetPoint(distance);
            }
            else
            {
                cameraFocusPoint = Vector3.zero;
            }
        }
    }

    public CameraSaveInfo getSaveInfo()
    {
        CameraSaveInfo info = new CameraSaveInfo()
        {
            position = controlledCamera.transform.position,
            rotation = controlledCamera.transform.rotation,
            mapView = mapView,
            mapViewMapCameraYRotation = mapViewMapCameraYRotation,
            mapViewRegularCameraYRotation = mapViewRegularCameraYRotation,
            zoom = currentZoom
        };

        // A NaN camera position is saved as the origin, so a corrupted transform is not written to
        // the save.
        if (float.IsNaN(info.position.x) || float.IsNaN(info.position.y) || float.IsNaN(info.position.z))
        {
            info.position = Vector3.zero;
        }
        
        return info;
    }

    public void restoreFromSaveInfo(CameraSaveInfo saveInfo)
    {
        // A near plane of 1 is set before updateZoom recomputes the clip planes from the restored
        // position.
        controlledCamera.nearClipPlane = 1;
        controlledCamera.transform.position = saveInfo.position;
        controlledCamera.transform.rotation = saveInfo.rotation;
        mapView = saveInfo.mapView;
        mapViewMapCameraYRotation = saveInfo.mapViewMapCameraYRotation;
        mapViewRegularCameraYRotation = saveInfo.mapViewRegularCameraYRotation;
        currentZoom = saveInfo.zoom;
        targetZoom = saveInfo.zoom;

        Vector3 euler = controlledCamera.transform.eulerAngles;
        // Clamps the restored pitch into the 45°–90° range that smoothTiltCamera enforces.
        euler.x = Mathf.Clamp(euler.x, 45, 90);
        controlledCamera.transform.eulerAngles = euler;
        // Re-places the camera along the center ray at the restored zoom and refreshes the clip
        // planes, shadows, audio and tilt-shift.
        updateZoom();//updates bounds
    }

    public void onScenarioWon()
    {
        // Activates and plays the confetti, then opens the park info window on its goals tab.
        confettiParticles.gameObject.SetActive(true);
        confettiParticles.Play();

        UIWindowsController.Instance
            .spawnWindowFromPrefab<ParkInfoWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.parkInfoWindowGO)
            .windowFrame.openTabByTag(UITabSettings.TabTag.GOALS);
    }
}
