using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Listens to Unity's CullingGroup engine. An instance of this class is created for each
/// object that needs to be notified of cull state change. This remains very CPU efficient
/// even for thousands of objects (e.g. trees, bolts), as the actual occlusion testing is
/// performed in native code.
/// </summary>
public class CullingChangeListener
{
    public delegate void OnDistanceBandIndexChangedHandler(int distanceBandIndex);

    public delegate void OnVisibilityChangedHandler(bool visible);

    /// <summary>
    /// Index of this listener in the listenerGroup
    /// </summary>
    public int index;

    /// <summary>
    /// Invoked whenever the visibility of this listener has changed.
    /// </summary>
    OnVisibilityChangedHandler onVisibilityChangedHandler;

    /// <summary>
    /// Invoked whenever the distance band index of this listener has changed.
    /// </summary>
    OnDistanceBandIndexChangedHandler onDistanceBandIndexChangedHandler;

    /// <summary>
    /// Reference to the culling change listener group this listener belongs to.
    /// </summary>
    CullingChangeListenersGroup listenerGroup;

    /// <summary>
    /// Reads and writes the shared sphere array at this listener's current index. The index changes
    /// when another listener is removed, so the slot must not be cached elsewhere.
    /// </summary>
    public BoundingSphere boundingSphere
    {
        get { return listenerGroup.spheres[index]; }
        set { listenerGroup.spheres[index] = value; }
    }

    public bool visible { get; private set; }

    public int distanceBandIndex { get; private set; }

    public CullingChangeListener(CullingChangeListenersGroup listenerGroup,
        OnVisibilityChangedHandler onVisibilityChangedHandler,
        OnDistanceBandIndexChangedHandler onDistanceBandIndexChangedHandler)
    {
        this.listenerGroup = listenerGroup;
        this.onVisibilityChangedHandler = onVisibilityChangedHandler;
        this.onDistanceBandIndexChangedHandler = onDistanceBandIndexChangedHandler;
    }

    /// <summary>
    /// Handlers fire only on an actual change. Visibility is handled before the distance band.
    /// </summary>
    public void onStateChanged(CullingGroupEvent evt)
    {
        if (evt.isVisible != visible) {
            visible = evt.isVisible;
            triggerVisibilityChanged();
        }

        if (evt.currentDistance != distanceBandIndex) {
            distanceBandIndex = evt.currentDistance;
            triggerDistanceBandIndexChanged();
        }
    }

    public void triggerVisibilityChanged()
    {
        // Unlike the distance handler, this one is not null-checked, so a visibility handler is
        // required.
        onVisibilityChangedHandler(visible);
    }

    public void triggerDistanceBandIndexChanged()
    {
        if (onDistanceBandIndexChangedHandler != null)
            onDistanceBandIndexChangedHandler(distanceBandIndex);
    }
}

/// <summary>
/// Main class to control the <see cref="CullingChangeListenersGroup" />
/// </summary>
public class CullingGroupManager
{
    private static CullingGroupManager __instance;

    public static CullingGroupManager Instance
    {
        get
        {
            if (__instance == null) {
                __instance = new CullingGroupManager();
            }

            return __instance;
        }
    }

    public static void cleanup()
    {
        if (__instance != null) {
            __instance.doCleanup();
        }
    }

    CullingChangeListenersGroup[] cullingListenerGroups;


    //for camera detection
    Camera targetCamera;
    float targetCameraFOV;
    int screenWidth, screenHeight;
    float peopleAnimationQuality;

    /// <summary>
    /// Culling group for objects that need precise culling, like trees and bolts (low screen resolution).
    /// </summary>
    public CullingChangeListenersGroup treeCulling { get; private set; }

    /// <summary>
    /// Culling change listener group for all persons (peeps).
    /// </summary>
    public CullingChangeListenersGroup peopleCulling { get; private set; }

    /// <summary>
    /// Main constructor, it's recommended to use <see cref="CullingGroupManager.Instance" />, this is a singleton class
    /// </summary>
    public CullingGroupManager()
    {
        treeCulling = new CullingChangeListenersGroup();
        peopleCulling = new CullingChangeListenersGroup();
        cullingListenerGroups = new [] { treeCulling, peopleCulling };

        peopleAnimationQuality = Settings.Instance.graphicsPeopleAnimationQuality;
    }

    /// <summary>
    /// Sets the target camera for all listener groups.
    /// </summary>
    /// <param name="camera"></param>
    public void setTargetCamera(Camera camera)
    {
        targetCamera = camera;
        foreach (var group in cullingListenerGroups) {
            group.setTargetCamera(camera);
        }
        onCameraPropertiesChanged();
    }

    public void update()
    {
        if (Screen.width != screenWidth || Screen.height != screenHeight) {
            screenWidth = Screen.width;
            screenHeight = Screen.height;

            onCameraPropertiesChanged();
        }

        // The FOV is tracked only while a camera is set, so the bands are rebuilt when it zooms.
        if (targetCamera != null && targetCamera.fieldOfView != targetCameraFOV) {
            targetCameraFOV = targetCamera.fieldOfView;

            onCameraPropertiesChanged();
        }

        if (peopleAnimationQuality != Settings.Instance.graphicsPeopleAnimationQuality) {
            peopleAnimationQuality = Settings.Instance.graphicsPeopleAnimationQuality;
            onCameraPropertiesChanged();
        }
    }

    /// <summary>
    /// Derives the people distance bands from how large a person would appear on screen. 34.37747
    /// is 0.6 times 180/π, which turns the FOV from degrees into radians. Example: height 1080, FOV
    /// 60, quality 0 gives nearPixelSize 100 and a near distance of about 6.19. At quality 1, near
    /// is 45 and far is 25 pixels. At quality 0, far equals near.
    /// </summary>
    private void onCameraPropertiesChanged()
    {
        if (targetCamera == null)
            return;

        var nearPixelSize = Mathf.Lerp(100.0f, 45.0f, peopleAnimationQuality);
        var nearDistance = 34.37747f*Screen.height/(nearPixelSize*targetCamera.fieldOfView);

        var farPixelSize = Mathf.Lerp(nearPixelSize, 25.0f, peopleAnimationQuality);
        var farDistance = 34.37747f*Screen.height/(farPixelSize*targetCamera.fieldOfView);
        // This gives three bands: nearer than near, between near and far, and beyond far. The last
        // band has no limit, so every person falls into some band.
        peopleCulling.setBoundingDistances(new[] {
                                                     nearDistance, farDistance, float.PositiveInfinity
                                                 });
    }

    /// <summary>
    /// After this, Instance creates a fresh manager, which reads the settings again and creates new
    /// groups.
    /// </summary>
    private void doCleanup()
    {
        foreach (var group in cullingListenerGroups) {
            group.Dispose();
        }

        cullingListenerGroups = null;

        __instance = null;
    }
}
