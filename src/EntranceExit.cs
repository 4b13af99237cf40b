/*
 * Shared block logic for ride entrances and exits: one path connection and one attraction
 * platform, picked by subclasses through connectWithNeighbours and
 * onConnectedToAttractionPlatform. Awake spawns the gate; Initialize kills and throws when a
 * non-preview block has no attraction, then connects to neighbours and registers with connectivity
 * remapping, the solid-cover registry, weather and attraction-state events and the visibility
 * grid, which onKill undoes. Neighbour changes re-run the connection search, and connecting queues
 * decorator spawning, which rebuilds the path tile, mirrors the connected path's style onto it and
 * re-spawns the gate. A pip flags an opened attraction left without a path.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public abstract class EntranceExit : Block, ITileSolidCoverChange, IVisibilityGridEntry {
    public AttractionGate gateGO;

    /// <summary>
    /// The single connected path; null means unconnected, which isConnectedToPath reports and the
    /// no-path pip reacts to.
    /// </summary>
    [SerializedReference]
    protected Path connection;
    /// <summary>
    /// Cached result of the park's cover query, refreshed on eventFixedStart and on cover-change
    /// notifications.
    /// </summary>
    private bool hasSolidCover;
    /// <summary>
    /// The one pip currently shown; subclasses compare against it to rank their own pips.
    /// </summary>
    protected InfoPip activeInfoPip;
    protected InfoPip notConnectedPip;
    protected InfoPip thunderstormPip;
    [Serialized]
    public Attraction attraction { get; set; }
    public PathStyle mirroredStyle { get; private set; }
    public AttractionPlatform connectedAttractionPlatform { get; private set; }
    public AttractionGate attractionGate { get; protected set; }
    public GameObject tile { get; private set; }
    public VisibilityGridEntryData visibilityGridData { get; set; }
    /// <summary>
    /// When false, neither mirrorConnectedBlock nor mirrorBlock restyles the tile.
    /// </summary>
    public bool mirrorConnectedPathTile = true;

    protected abstract void connectWithNeighbours();

    protected abstract void onConnectedToAttractionPlatform();

    protected override void Awake() {
        base.Awake();
        spawnGate();
    }

    /// <summary>
    /// Bulldozing selects this block alone; every other selection type goes to the attraction, and
    /// without one nothing is selected.
    /// </summary>
    public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType) {
        if (attraction == null) {
            return null;
        }
        if (selectionType == ObjectSelectionTool.SelectionType.Bulldozing) {
            return this;
        }
        return attraction.getRootObject(selectionType);
    }

    public override bool canBeSelected() {
        if (attraction == null) {
            return base.canBeSelected();
        }
        return attraction.canBeSelected();
    }

    /// <summary>
    /// Only the current path and platform count as connected, so other neighbours never link here.
    /// </summary>
    protected override bool canConnectWith(Block otherBlock, Vector3 forward) {
        return (otherBlock == connection || otherBlock == connectedAttractionPlatform)
               && base.canConnectWith(otherBlock, forward);
    }

    public override void onNeighbouringBlockChanged(Block changedBlock, bool removed) {
        if (hasBeenKilled) {
            return;
        }
        // Rescans when the connected path is removed, a path appears while unconnected, or a queue
        // changes while the connection is not a queue.
        if ((removed && changedBlock == connection)
            || (changedBlock is Path && connection == null)
            || (changedBlock is Queue && !(connection is Queue))) {
            if (removed && changedBlock == connection) {
                connection = null;
            }
            connectWithNeighbours();
        }
        base.onNeighbouringBlockChanged(changedBlock, removed);

        if (removed && changedBlock is StationPlatform) {
            var platform = (AttractionPlatform) changedBlock;
            if (platform.getStationController().getAttraction() == attraction) {
                // dot > 0.8 means the removed platform lay behind the block relative to its
                // forward, the side connectToAttractionPlatform accepts.
                var dot = Vector3.Dot(transform.forward, (transform.position - platform.transform.position).normalized);
                if (dot > 0.8f) {
                    //Kill if we are not connected to the platform and are therefore not important for the layout any more
                    Kill();
                }
            }
        }

        // A newly placed platform is tried as the connected platform.
        if (!removed && changedBlock is AttractionPlatform) {
            connectToAttractionPlatform(changedBlock as AttractionPlatform);
        }
    }

    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        // The current connection always keeps its slot; otherwise a slot is open only while
        // unconnected.
        if (connection == otherBlock)
        {
            return true;
        }

        return connection == null && base.hasOpenSlotForConnectingWith(otherBlock, forward);
    }

    public void onTileSolidCoverChanged() {
        updateSolidCover();
    }

    private void updateSolidCover() {
        hasSolidCover = gameController.park.hasSolidCover(tilePosition, 5, 1f);
    }

    /// <summary>
    /// Covered either by the base rule or by the cached solid cover.
    /// </summary>
    public override bool isDirectlyCovered() {
        if (base.isDirectlyCovered()) {
            return true;
        }
        return hasSolidCover;
    }

    protected void connectWith(Path path) {
        // Employee paths and the already connected path are ignored.
        if (connection == path || path is EmployeePath) {
            return;
        }
        if (!openConnectionSlotsExistBetweenThisAnd(path)) {
            return;
        }
        if (!canMoveBetweenThisAnd(path)) {
            return;
        }
        // Connection is set before neighbours are informed, so their checks see this block as
        // connected.
        connection = path;
        informNeighboursAboutChange(false);
        onConnectivityChanged();
        // Decorators, including the tile and gate, are rebuilt through the loading queue rather
        // than immediately.
        ExecuteOnceWhileLoading.add(gameObject, spawnDecorators);
    }

    /// <summary>
    /// Horizontal unit vector toward the connected path, else the block's forward. Example: path at
    /// (3,0.5,5), block at (2,0,5) gives (1,0,0).
    /// </summary>
    public Vector3 getPathDirection() {
        var dir = cachedTransform.forward;
        if (connection != null) {
            dir = connection.centerPosition - centerPosition;
            dir.y = 0f;
            dir.Normalize();
        }
        return dir;
    }

    protected virtual void spawnGate() { }

    public override void Initialize() {
        base.Initialize();

        // The block is killed before the exception, so it is not left placed without an
        // attraction.
        if (attraction == null && !isPreview) {
            Kill();
            throw new
                NonFatalException($"Entrance/Exit ({getDebugData()}) doesn't belong to any attraction! Killed.");
        }

        connectWithNeighbours();
        if (!isPreview) {
            ConnectivityMapper.Instance.triggerRemapping();
            gameController.park.tileSolidCoverChangeRegistry.addObject(this, tilePosition.x, tilePosition.z);
            EventManager.Instance.OnWeatherChanged += updatePipState;
            registerAttractionStateChangedListener();
        }

        // Only serializable non-preview blocks join the visibility grid; onKill removes under the
        // same condition plus hasBeenInitialized.
        if (!isPreview && canBeSerialized()) {
            gameController.park.visibilityGrid.add(this);
        }
    }

    public override void eventFixedStart() {
        base.eventFixedStart();
        if (!isPreview) {
            updateSolidCover();
        }
    }

    private void registerAttractionStateChangedListener() {
        if (attraction != null) {
            // Removing first keeps a repeated registration from subscribing twice.
            attraction.OnStateChanged.mainThreadEvent -= this.onAttractionStateChanged;
            attraction.OnStateChanged.mainThreadEvent += this.onAttractionStateChanged;
        }
    }

    private void onAttractionStateChanged(Attraction.State previousState) {
        updatePipState();
    }

    protected virtual void updatePipState()
    {
        // The no-path pip appears only while the attraction is opened and no path is connected.
        var connectionMissing = !isConnectedToPath() && attraction.isOpened();
        if (!connectionMissing && notConnectedPip != null && activeInfoPip == notConnectedPip)
        {
            activeInfoPip.Kill();
            activeInfoPip = null;
            notConnectedPip = null;
            // Returns after clearing, so the same call never creates a new pip.
            return;
        }
        if (connectionMissing && notConnectedPip == null)
        {
            activeInfoPip?.Kill();
            activeInfoPip = null;
            notConnectedPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoPath);
            notConnectedPip.OnClicked += this.onOpenInfoWindow;
            notConnectedPip.target = transform;
            activeInfoPip = notConnectedPip;
        }
    }

    public bool isConnectedToPath() {
        return connection!=null;
    }

    protected override void onConnectivityChanged() {
        base.onConnectivityChanged();
        updatePipState();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (notConnectedPip != null) {
            Destroy(notConnectedPip.gameObject);
        }
    }

    protected override void onKill() {
        base.onKill();
        if (!isPreview) {
            ConnectivityMapper.Instance.triggerRemapping();
            // The registry entry exists only after Initialize, hence the hasBeenInitialized check.
            if (hasBeenInitialized) {
                gameController.park.tileSolidCoverChangeRegistry.removeObject(this, tilePosition.x, tilePosition.z);
            }
        }
        if (!isPreview && hasBeenInitialized && canBeSerialized()) {
            gameController.park.visibilityGrid.remove(this);
        }

        if (attraction != null)
        {
            attraction.OnStateChanged.mainThreadEvent -= this.onAttractionStateChanged;
        }
        EventManager.Instance.OnWeatherChanged -= updatePipState;
    }

    public override bool TryKill() {
        // Removal is refused with an error message unless the attraction is CLOSED.
        if (attraction != null && attraction.state != Attraction.State.CLOSED) {
            ErrorMessageController.showErrorMessage(I18N.GetString("You need to close \"{0}\" first before you can remove this.", attraction.getCustomizedName()));
            return false;
        }
        return base.TryKill();
    }

    public override bool onOpenInfoWindow() {
        if (attraction == null) {
            return false;
        }
        return attraction.onOpenInfoWindow();
    }

    protected void connectToAttractionPlatform(AttractionPlatform attractionPlatform) {
        if (!canMoveBetweenThisAnd(attractionPlatform)) {
            return;
        }
        // Platforms of another attraction are ignored.
        if (attractionPlatform.attraction != attraction) {
            return;
        }
        var directionToThePlatform = (centerPosition - attractionPlatform.centerPosition);
        // Unnormalized dot with forward: a platform one unit straight behind gives 1 and connects;
        // one beside gives 0 and is rejected.
        if (Vector3.Dot(directionToThePlatform, transform.forward) < 0.5f) {
            return;
        }
        connectedAttractionPlatform = attractionPlatform;
        onConnectedToAttractionPlatform();
        informNeighboursAboutChange(false);
        onConnectivityChanged();
        ExecuteOnceWhileLoading.add(gameObject, spawnDecorators);
    }


    public StationController getStationController() {
        if (connectedAttractionPlatform==null) {
            return null;
        }
        return connectedAttractionPlatform.getStationController();
    }

    protected override void spawnDecorators()
    {
        base.spawnDecorators();
        // The tile is rebuilt before the gate.
        spawnCorrectTile();
        spawnGate();
    }

    public override void onNeighbouringBlockStyleChanged() {
        base.onNeighbouringBlockStyleChanged();
        mirrorConnectedBlock();
    }

    public void mirrorConnectedBlock() {
        if (!mirrorConnectedPathTile) return;
        mirrorBlock(connection);
    }

    protected virtual void mirrorBlock(Block changedBlock) {
        if (!mirrorConnectedPathTile || tile==null) {
            return;
        }
        // Starts from the default style, so an unconnected or non-mirrored block falls back to it.
        mirroredStyle = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(null);
        var mirrorCustomColors = mirroredStyle.customColors;
        if (changedBlock is Path && isConnectedTo(changedBlock)) {
            // Copies the style only from a plain Path, or from a Queue when the subclass allows
            // it; other Path subclasses keep the default.
            if (!changedBlock.GetType().IsSubclassOf(typeof(Path)) || canMirrorQueueTiles() && changedBlock is Queue) {
                var path = (Path) changedBlock;
                mirroredStyle = path.getPathStyleContainer().getPathStyle(path.pathStyleID);
                if (path.customColors != null) {
                    mirrorCustomColors = path.customColors.getColors();
                }
            }
        }
        tile.GetComponent<Renderer>().sharedMaterial = mirroredStyle.material;
        // With no custom colors the existing CustomColors component is left unchanged.
        if (mirrorCustomColors != null && mirrorCustomColors.Length > 0) {
            var customColors = tile.GetComponent<CustomColors>();
            if (customColors == null) {
                customColors = tile.AddComponent<CustomColors>();
            }
            customColors.setColors(mirrorCustomColors);
        }
    }

    protected virtual bool canMirrorQueueTiles() {
        return false;
    }

    private void spawnCorrectTile() {
        if (tile != null) {
            // The previous tile is destroyed so only one tile exists per block.
            DestroyPart(tile);
        }
        // The tile prefab comes from the block's connection bitmask, then is raised 0.004 above
        // the block origin.
        var bitmask = getTileMappingBitmask();
        tile = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.instantiateTileFor(bitmask);
        tile.transform.parent = transform;
        tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);
        mirrorConnectedBlock();
        // Colliders are registered so the tile can be clicked as part of this block.
        MouseCollisions.Instance.addColliders(this, tile.gameObject, true);
    }

    public override bool enforceGuestYPosition() {
        return false;
    }

    GameObject ITileSolidCoverChange.gameObject => gameObject;

    public VoxelizeInstruction getVoxelizeInstruction() {
        // Four cells at the quarter points of the tile, a quarter unit below its position, mark it
        // as solid opaque.
        return new VoxelizeInstruction {
            flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
            localToWorldMatrix = this.logicTransform.localToWorldMatrix,
            precalculated = new[] {
                new VisibilityGridCell(((Vector3)this.tilePosition) + new Vector3(1f / 4, -1f / 4, 1f / 4)),
                new VisibilityGridCell(((Vector3)this.tilePosition) + new Vector3(1f / 4, -1f / 4, 3f / 4)),
                new VisibilityGridCell(((Vector3)this.tilePosition) + new Vector3(3f / 4, -1f / 4, 1f / 4)),
                new VisibilityGridCell(((Vector3)this.tilePosition) + new Vector3(3f / 4, -1f / 4, 3f / 4))
            }
        };
    }

    public VisualScoreInfo getVisualScore() {
        return new VisualScoreInfo(0, "entranceExit", 1);
    }

    public uint getVisibilityGridOctreeID() {
        return objectID;
    }

    public BuildableObject getBuildableObject() {
        return this;
    }

    public override string getDebugInfo()
    {
        return base.getDebugInfo() + $"\nConnection: {connection}"
               + $"\nConnected Platform: {connectedAttractionPlatform}";
    }
}
