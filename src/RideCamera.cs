/*
 * A camera decoration bound to one track segment. On Initialize it registers with the segment's
 * ride and subscribes to the ride's editing events and to the segment's car and deletion events.
 * It then aims its two pivots at a point just off the segment's end. Passing cars fire its flash,
 * and while the ride is being edited a line is drawn from the flash to that point. onKill undoes
 * the registration.
 */
using UnityEngine;

public class RideCamera : Deco {
    /// <summary>
    /// Serialized with the camera. When it is null, most methods skip their work and getRootObject
    /// returns null.
    /// </summary>
    [Serialized] [SerializeField] [HideInInspector] private TrackSegment4 trackSegment4;
    public Transform yAxis;
    public Transform xAxis;
    public Transform flashPosition;

    private LineRenderer lookAtLineRenderer;
    private FlashLight flashLight;

    public override void onContextClick(bool isInBuildingTool) {
        // In the building tool, a camera with no segment, or one on a closed ride, gets the
        // default context handling. Otherwise a click asks the ride to start editing.
        if (isInBuildingTool && (trackSegment4 == null || trackSegment4.track.TrackedRide.isClosed())) {
            base.onContextClick(isInBuildingTool);
            return;
        }
        
        // start editing
        if (trackSegment4 != null) {
            trackSegment4.track.TrackedRide.tryStartEditingRide();
        }
    }

    protected override void Awake() {
        base.Awake();
        
        flashLight = GetComponent<FlashLight>();
    }

    public override void Initialize() {
        base.Initialize();
        
        // A placed camera with no ride is killed, and the exception stops the rest of Initialize.
        if (!isPreview) {
            if (trackSegment4?.track?.TrackedRide == null) {
                Kill();
                throw new NonFatalException("RideCamera (" + getDebugData() +  ") doesn't belong to any track! Killed.");
            }
        }

        lookAtLineRenderer = gameObject.GetComponent<LineRenderer>();

        // if not already in preview
        if (!isPreview && trackSegment4 != null) {
            trackSegment4.track.TrackedRide.addRideCamera(this);

            registerTrackEvents();             
            applyRideCamera();
        }
    }
    
    private void registerTrackEvents() {
        this.trackSegment4.track.TrackedRide.OnStartEditing += onStartEditing;
        this.trackSegment4.track.TrackedRide.OnStopEditing += onStopEditing;
        this.trackSegment4.OnCarLeaves += onCarLeavesSegment;
        this.trackSegment4.OnCarEnters += onCarEntersSegment;
        this.trackSegment4.OnDeleteSegment += onDeleteSegment;
    }

    protected override void onKill() {
        base.onKill();

        // Uses the same conditions as Initialize, so only registrations that were actually made
        // get removed.
        if (trackSegment4?.track?.TrackedRide != null && !isPreview) {
            trackSegment4.track.TrackedRide.removeRideCamera(this);
            this.unregisterTrackEvents();
        }
    }
    
    private void unregisterTrackEvents() {
        if (this.trackSegment4 != null) {
            this.trackSegment4.track.TrackedRide.OnStartEditing -= onStartEditing;
            this.trackSegment4.track.TrackedRide.OnStopEditing -= onStopEditing;       
            this.trackSegment4.OnCarLeaves -= onCarLeavesSegment;
            this.trackSegment4.OnCarEnters -= onCarEntersSegment;
            this.trackSegment4.OnDeleteSegment -= onDeleteSegment;
        }                   
    }

    private void onStartEditing() {
        renderLookAt();
    }

    private void onStopEditing() {
        hideLookAt();
    }

    /// <summary>
    /// Forward-moving trains flash on leaving the segment and backward-moving trains flash on
    /// entering it, so each car fires the flash once whichever way it travels.
    /// </summary>
    private void onCarLeavesSegment(Train train, int carNumber) {
        if (train.velocity >= 0) {
            flashLight.animateFlash();
        }
    }

    private void onCarEntersSegment(Train train, int carNumber) {
        if (train.velocity < 0) {
            flashLight.animateFlash();
        }
    }

    private void onDeleteSegment() {
        // Deleting the segment destroys the camera along with it.
        Destroy(this.gameObject);
    }

    public void setTrackSegment(TrackSegment4 trackSegment4) {
        this.trackSegment4 = trackSegment4;
    }

    public void onPlacedInEditMode() {
        // Shows the look-at line straight away when the camera is placed while the ride is being
        // edited.
        onStartEditing();
    }

    private void applyRideCamera() {
        lookAtTrackSegment();
    }

    public override bool isAvailable() {
        return false;
    }

	public override void onPositionedForPreview() {
		base.onPositionedForPreview();

		if (trackSegment4 != null) {
			lookAtTrackSegment();
		}
	}

    public override void onPositionedForAnimatedPreview() {
        base.onPositionedForAnimatedPreview();

        if (trackSegment4 != null) {
            renderLookAt();
        }
    }

    private Vector3 getLookAtPosition() {
        // Targets the segment's endpoint moved 0.6 opposite the normal at t = 1.
        return (trackSegment4.getEndpoint() - trackSegment4.getNormal(1) * 0.6f);
    }

    private void lookAtTrackSegment() {
        if (trackSegment4 == null) {
            return;
        }
        
        Vector3 vectorToTarget = getLookAtPosition() - transform.position;
        // yAxis gets only the heading around world up, from atan2(x, z); for example, a target
        // straight along +x gives 90 degrees. xAxis takes the full look rotation, pitch included.
        yAxis.rotation = Quaternion.Euler(0, Mathf.Atan2(vectorToTarget.x, vectorToTarget.z) * Mathf.Rad2Deg, 0);
        xAxis.rotation = Quaternion.LookRotation(vectorToTarget, Vector3.up);
    }

    private void renderLookAt() {
        if (trackSegment4 == null) {
            return;
        }

        Vector3 lookAtPosition = getLookAtPosition();

        // Draws two points: the flash position and the look-at target.
        lookAtLineRenderer.positionCount = 2;

        lookAtLineRenderer.SetPositions(new Vector3[] {flashPosition.position, lookAtPosition});
        lookAtLineRenderer.enabled = true;
    }

    private void hideLookAt() {
        // Relies on lookAtLineRenderer having been fetched in Initialize.
        lookAtLineRenderer.enabled = false;
    }

    public override Builder instantiateBuilder() {
        Builder tmpBuilder = Instantiate(ScriptableSingleton<AssetManager>.Instance.rideCameraBuilderGO);
        tmpBuilder.setBuiltObject(this);

        return tmpBuilder;
    }

    public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType) {
        if (trackSegment4 == null) {
            return null;
        }

        // Bulldozing picks only the camera. Every other selection type returns the ride's root
        // object.
        if (selectionType == ObjectSelectionTool.SelectionType.Bulldozing) {
            return this;
        }

        return trackSegment4.track.TrackedRide.getRootObject(selectionType);
    }
}
