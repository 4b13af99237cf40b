/*
 * Entrance specializes the shared entrance/exit block for the side where guests enter a ride. On
 * initialization it registers with its attraction, listens for condition changes and places a ride
 * operator at the booth. Connecting to a platform makes it the station controller's entrance and
 * turns a ramp toward the path. Neighbouring paths are connected in priority order that favours
 * queues, and spawnGate builds and orients the gate, booth and fence. Info pips show a breakdown
 * first, then the base no-path state, then a thunderstorm.
 */
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class Entrance : EntranceExit, PathToAttraction {
    public RideEntranceBooth boothGO;
    public GameObject fenceGO;
    /// <summary>
    /// The entrance is the end point of its own path, so its distance to the entrance is zero.
    /// </summary>
    public int distanceToEntrance => 0;
    [System.NonSerialized]
    public List<Block> pathToAttractionTiles = new List<Block>();
    /// <summary>
    /// Add and remove lock on the list itself, but getGuestsHeadingForEntranceCount reads Count
    /// without the lock.
    /// </summary>
    protected List<Guest> guestsHeadingForEntrance = new List<Guest>();

    private RideEntranceBooth boothInstance;
    private GameObject fenceInstance;
    private GameObject rampInstance;
    private InfoPip brokenInfoPip;
    /// <summary>
    /// Kept out of blueprints, so a placed blueprint has no operator and spawnRideOperator creates
    /// a new one.
    /// </summary>
    [SerializedReference, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RideOperator rideOperator;

    protected override void Awake()
    {
        base.Awake();
        resetPathToAttractionTilesList();
    }

    protected override void connectWithNeighbours()
    {
        // Paths are gathered keyed by priority so the comparer sets the order in which connectWith
        // is tried. hasOpenSlotForConnectingWith below lets a queue take the slot even when a
        // plain path already holds it, so the order decides which path ends up connected.
        var result = new SortedList<int, Path>(new QueueConnectionOrderComparer<int>());
        foreach (var neighbour in getAdjacent())
        {
            // Neighbours whose side bit lies in the upper four bits are skipped; only the lower
            // four take part.
            if ((neighbour.sideBit & 0xf0) != 0)
            {
                continue;
            }
            if (neighbour.block is AttractionPlatform)
            {
                connectToAttractionPlatform(neighbour.block as AttractionPlatform);
            }
            else if (neighbour.block is Path)
            {
                // Plain path scores 0, a queue with both connections 1, a queue missing a
                // connection 2. Example: a queue whose connection2 is empty gets 1 + 1 = 2.
                var priority = 0;
                // The as-cast yields null for non-queue paths, so the Unity bool check below is
                // false for them.
                var queue = (Queue) (neighbour.block as Queue);
                if (queue)
                {
                    //priority point for queues
                    priority += 1;
                    if (!queue.connection1 || !queue.connection2)
                    {
                        priority += 1;
                    }
                }
                result.Add(priority, (Path) neighbour.block);
            }
        }
        foreach (var path in result)
        {
            connectWith(path.Value);
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        // Previews get no attraction registration, pip events or operator.
        if (!isPreview)
        {
            if (attraction != null)
            {
                attraction.onAddEntrance(this);
                attraction.OnConditionChanged.mainThreadEvent += onAttractionConditionChanged;
                // Called once directly so the pips match the attraction's current condition before
                // any event fires.
                onAttractionConditionChanged();
            }

            // Initialize runs after Awake, so the booth from spawnGate already exists for the
            // operator marker.
            spawnRideOperator();
        }
    }

    private void onAttractionConditionChanged()
    {
        updatePipState();
    }

    protected override void updatePipState()
    {
        if (attraction == null)
        {
            return;
        }
        // A broken attraction outranks every other pip: while brokenInfoPip exists the base
        // no-path check is skipped.
        var isBroken = attraction.isBroken();
        // Only removes the broken pip when it is the active one; brokenInfoPip is cleared
        // afterwards, so the base pip is evaluated again.
        if (!isBroken && brokenInfoPip != null && activeInfoPip == brokenInfoPip)
        {
            activeInfoPip.Kill();
            activeInfoPip = null;
            brokenInfoPip = null;
        } else if (isBroken && brokenInfoPip == null)
        {
            activeInfoPip?.Kill();
            activeInfoPip = null;
            brokenInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipBroken);
            brokenInfoPip.worldOffset = Vector3.up * 0.75f;
            brokenInfoPip.target = transform;
            brokenInfoPip.OnClicked += this.onOpenInfoWindow;
            activeInfoPip = brokenInfoPip;
        }

        if (brokenInfoPip == null)
        {
            base.updatePipState();
        }

        // The thunderstorm pip is only considered when no other pip is showing or it is the one
        // showing.
        if (activeInfoPip == null || activeInfoPip == thunderstormPip)
        {
            var stormy = attraction.needsToStopDueToThunderstorm();
            if (!stormy && thunderstormPip != null && activeInfoPip == thunderstormPip)
            {
                thunderstormPip?.Kill();
                thunderstormPip = null;
            } 
            else if (stormy && thunderstormPip == null)
            {
                activeInfoPip?.Kill();
                activeInfoPip = null;
                thunderstormPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipThunderstorm);
                thunderstormPip.OnClicked += this.onOpenInfoWindow;
                thunderstormPip.target = transform;
                activeInfoPip = thunderstormPip;
            }
        }
    }

    protected override void onConnectedToAttractionPlatform()
    {
        assignToStationController();
        // The ramp is created once; later calls only re-aim it.
        if (rampInstance == null && connectedAttractionPlatform.platformRampGO != null)
        {
            rampInstance = Instantiate(connectedAttractionPlatform.platformRampGO);
            rampInstance.transform.parent = transform;
            rampInstance.transform.localPosition = Vector3.zero;
        }
        if (rampInstance != null)
        {
            // Ramp faces away from the platform on the horizontal plane. Example: platform at +x
            // gives dir (1,0,0), so the ramp's forward is (-1,0,0).
            var dir = connectedAttractionPlatform.centerPosition - centerPosition;
            dir.y = 0f;
            dir.Normalize();
            rampInstance.transform.forward = -dir;
        }
    }

    /// <summary>
    /// Makes this the station's only entrance: a different entrance already assigned is killed
    /// before this one is set.
    /// </summary>
    public void assignToStationController() {
        if (isPreview) {
            return;
        }
        if (connectedAttractionPlatform == null) {
            Debug.LogError("This entrance isn't connected to any AttractionPlatform!");
            return;
        }
        var stationController = connectedAttractionPlatform.getStationController();
        if (stationController != null) {
            var entrance = stationController.getEntrance();
            if (entrance!=null && entrance != this) {
                entrance.Kill();
            }
            stationController.setEntrance(this);
        }
    }

    /// <summary>
    /// Runs from Awake and again from spawnDecorators; each part is instantiated once and
    /// re-oriented on every call.
    /// </summary>
    protected override void spawnGate()
    {
        base.spawnGate();
        if (attractionGate == null)
        {
            attractionGate = Instantiate(gateGO);
            attractionGate.transform.parent = transform;
            attractionGate.transform.localPosition = Vector3.zero;
            attractionGate.OnOpenOrClose += onGateOpenOrClose;
        }
        if (boothInstance == null)
        {
            boothInstance = Instantiate(boothGO);
            boothInstance.transform.parent = transform;
            boothInstance.transform.localPosition = Vector3.zero;
        }
        if (fenceInstance == null)
        {
            fenceInstance = Instantiate(fenceGO);
            fenceInstance.transform.parent = transform;
            fenceInstance.transform.localPosition = Vector3.zero;
        }
        // Without a path the gate assumes the path lies ahead; without a platform the platform is
        // assumed behind.
        var connectionForward = transform.forward;
        if (connection != null)
        {
            connectionForward = connection.centerPosition - centerPosition;
            connectionForward.y = 0f;
            connectionForward.Normalize();
        }
        var platformForward = -transform.forward;
        if (connectedAttractionPlatform != null)
        {
            platformForward = connectedAttractionPlatform.centerPosition - centerPosition;
            platformForward.y = 0f;
            platformForward.Normalize();
        }
        attractionGate.transform.forward = -connectionForward;
        // When path and platform directions are roughly perpendicular (|dot| ≤ 0.1) the booth
        // faces the platform and the fence the path. Otherwise, e.g. a straight line with platform
        // at (0,0,1), Cross gives (-1,0,0): booth faces -x, fence +x.
        if (Mathf.Abs(Vector3.Dot(platformForward, connectionForward)) <= .1f) {
            boothInstance.transform.forward = platformForward;
            fenceInstance.transform.forward = connectionForward;
        } else {
            boothInstance.transform.forward = Vector3.Cross(platformForward, Vector3.up);
            fenceInstance.transform.forward = -Vector3.Cross(platformForward, Vector3.up);
        }
        // Skipped during Awake; Initialize spawns the operator then, and later rebuilds move it
        // back onto the booth marker.
        if (hasBeenInitialized) {
            spawnRideOperator();
        }
    }

    private void spawnRideOperator() {
        if (isPreview) {
            return;
        }
        if (rideOperator == null)
        {
            // Spawned only once; afterwards the same operator is repositioned.
            rideOperator = (RideOperator)gameController.park.spawnPerson(Prefabs.RideOperator, null);
        }
        rideOperator.setPosition(boothInstance.rideOperatorMarker.position);
        rideOperator.setRotation(boothInstance.rideOperatorMarker.rotation);
        // The logical position and rotation are set and reported first, then copied to the
        // transform so both agree.
        rideOperator.onMoved();
        rideOperator.transform.SetPositionAndRotation(rideOperator.currentPosition, rideOperator.currentRotation);
        rideOperator.instantlyChangeBehaviour<OperateAttractionBehaviour>();
    }

    /// <summary>
    /// The list always starts with the entrance itself.
    /// </summary>
    public void resetPathToAttractionTilesList() {
        pathToAttractionTiles.Clear();
        pathToAttractionTiles.Add(this);
    }

    protected override void onKill()
    {
        base.onKill();
        // Undoes the registrations from Initialize; the base class removes weather and state
        // listeners.
        if (attraction != null)
        {
            attraction.onRemoveEntrance(this);
            attraction.OnConditionChanged.mainThreadEvent -= onAttractionConditionChanged;
        }

        if (rideOperator != null)
        {
            rideOperator.Kill();
        }

        if (brokenInfoPip != null)
        {
            brokenInfoPip.Kill();
            brokenInfoPip = null;
        }

        if (thunderstormPip != null)
        {
            thunderstormPip.Kill();
            thunderstormPip = null;
        }
    }

    /// <summary>
    /// Any gate movement plays the purchase animation on the operator.
    /// </summary>
    void onGateOpenOrClose(bool open)
    {
        if (rideOperator != null)
        {
            rideOperator.animator.Play(Person.animationPurchaseItem);
        }
    }

    /// <summary>
    /// Lets mirrorBlock copy the style of a connected queue onto the entrance tile.
    /// </summary>
    protected override bool canMirrorQueueTiles()
    {
        return true;
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        return false;
    }

    //entrances and exits can only be walked on from one single direction,
    // check if the position walked to is on the wrong side and clamp it to the correct entrance path
    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo) {
        var dir = getPathDirection();
        var diff = walkTo - walkFrom;
        diff.Normalize();
        // Example: path direction (1,0,0), center x 10.5, walking toward -x; walkTo.x is clamped
        // to 10.975, on the path side.
        if (Vector3.Dot(diff, dir) < 0) {
            if (Mathf.Abs(dir.x) > 0.5f) {
                walkTo.x = centerPosition.x + 0.475f * dir.x;
            } else {
                walkTo.z = centerPosition.z + 0.475f * dir.z;
            }
        }
        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }

    public override float getMinWalkRange() {
        return 0.4f;
    }

    public override float getMaxWalkRange() {
        return 0.6f;
    }

    /// <summary>
    /// Duplicates are ignored, so each guest counts once.
    /// </summary>
    public void addGuestHeadingForEntrance(Guest guest) {
        lock (guestsHeadingForEntrance) {
            if (!guestsHeadingForEntrance.Contains(guest)) {
                guestsHeadingForEntrance.Add(guest);
            }
        }
    }

    public void removeGuestHeadingForEntrance(Guest guest) {
        lock (guestsHeadingForEntrance) {
            guestsHeadingForEntrance.Remove(guest);
        }
    }

    public int getGuestsHeadingForEntranceCount() {
        return guestsHeadingForEntrance.Count;
    }

    /// <summary>
    /// Base allows the current connection or any block when unconnected; in addition a queue may
    /// replace a non-queue connection.
    /// </summary>
    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        var base0 = base.hasOpenSlotForConnectingWith(otherBlock, forward);
        if (base0) {
            return base0;
        }
        if (otherBlock is Queue && !(connection is Queue)) {
            return true;
        }
        return false;
    }

    public override string getDebugInfo()
    {
        var debugInfo = base.getDebugInfo();
        // Lists every tile of the path leading to the attraction, starting with the entrance.
        debugInfo += "\n\nPath to entrance: ";
        foreach (var pathToAttractionTile in pathToAttractionTiles)
        {
            debugInfo += $"\n{pathToAttractionTile}";
        }

        return debugInfo;
    }
}
