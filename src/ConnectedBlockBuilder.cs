/*
 * Builds chains of grid-snapped connected blocks in two ways: a mouse drag that previews a
 * straight, axis-aligned run of ghost blocks, and a cursor that the build buttons extend one tile
 * at a time. While dragging, handleClickDrag and Update feed start and end positions into
 * BlockDrawer. Its draw walks the tiles between them, picks a slope per tile from the terrain, and
 * hands each tile to GhostBlockDrawer, which reuses or creates the preview blocks. Before build
 * commands are generated, the shared cursor (currentPosition and currentDirection) is moved to the
 * end of the drawn run, so that build, remove and rotate continue from there. The cursor setters
 * reposition the indicator objects as a side effect. hasPlacedCursor keeps the cursor operations
 * and the build buttons inactive until the cursor has been set once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Parkitect.UI;

/// <summary>
/// Subclasses supply triggerIndividualBlockBuildCommand, which issues the command for the single
/// block at currentPosition used by build. They can override instantiateGhostBlockDrawer,
/// sendStartDragCommand and isBlockCorrectTypeForThisBuilder to change the ghost drawer, the
/// drag-start command, and which existing blocks the cursor may snap onto.
/// </summary>
public abstract class ConnectedBlockBuilder : Builder, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Backing field for currentDirection. The setter keeps it a unit vector along x or z, so
    /// adding it to a tile position steps exactly one tile.
    /// </summary>
    private Vector3 __currentDirection = Vector3.forward;
    
    /// <summary>
    /// Direction of the preview arrow on the hovered tile. getHitInfo sets it from the side of the
    /// tile center the mouse hit, and onBeforeGenerateBuildCommands uses it as the cursor direction
    /// when a click builds without any drag.
    /// </summary>
    private Vector3 __currentPreviewDirection = Vector3.forward;
    public CanvasGroup buildButtonsGroup;
    public GameObject buildIndicatorPathGO;
    public GameObject buildPreviewIndicatorPathGO;
    
    /// <summary>
    /// Played by updateGhostDragPath after each redraw, as long as the run has at least one ghost;
    /// the ghost count before and after the redraw chooses which sound plays.
    /// </summary>
    public CaldavoEvent pathTickAddSound;
    public CaldavoEvent pathTickSubtractSound;

    /// <summary>
    /// Prefab used for drag ghosts and for the drag-start command; the ghost drawer receives the
    /// value current when Awake runs, and setPrefab changes it afterwards.
    /// </summary>
    protected Prefabs objectPrefab = Prefabs.Path;
    /// <summary>
    /// Stays false until currentPosition is first assigned. While false, OnPointerEnter,
    /// onHoverSlopeButton, changeRotation, remove and positionBuildIndicator return early, and the
    /// build buttons group is not interactable.
    /// </summary>
    private bool hasPlacedCursor;

    private Vector3 __currentPosition;
    private Vector3 __currentPreviewPosition;
    
    /// <summary>
    /// Recreated on every OnEnable, so start, end and last-draw positions from a previous
    /// activation are discarded.
    /// </summary>
    protected ConnectedBlockBuilder.BlockDrawer blockDrawer;
    
    /// <summary>
    /// Pool of grid cell projectors, one per ghost tile of the current run. updateGhostDragPath
    /// grows it on demand and deactivates the surplus rather than destroying it; the projectors are
    /// destroyed only in OnDisable.
    /// </summary>
    private List<GameObject> gridCellProjectors = new List<GameObject>();
    /// <summary>
    /// Tile-quantized drag distance at the last redraw. handleClickDrag compares against it, so
    /// mouse moves within one tile do not rebuild the ghosts.
    /// </summary>
    private Vector3 lastDragDistance;
    private GameObject buildIndicatorPath;
    private GameObject buildPreviewIndicatorPath;
    private BuilderHeightMarker builderHeightMarkerEnd;
    /// <summary>
    /// Slope delta of the slope button under the pointer. While dontReposition is set,
    /// onGhostPositionOrRotationChanged uses it to tilt the single ghost; zero previews a flat
    /// block.
    /// </summary>
    private float hoveredSlopeDeltaHeight;
    /// <summary>
    /// Set at the first tile change of a drag so the start-drag command goes out once per drag in
    /// multiplayer, and cleared on mouse release.
    /// </summary>
    private bool dragStarted;

    protected abstract void triggerIndividualBlockBuildCommand();

    /// <summary>
    /// Height delta passed to the last successful build call; addBlock moves the cursor by it after
    /// issuing the block command.
    /// </summary>
    protected float slopeDeltaHeight { get; private set; }
    /// <summary>
    /// True when the build was triggered by releasing the right mouse button; checkIsMouseDown and
    /// checkIsMouseUp accept that button as well, so a right drag also produces a run.
    /// </summary>
    protected bool removeObjects { get; private set; }
    /// <summary>
    /// Mirrors the BuildingChangeHeight key each frame. While it is held, BlockDrawer ignores the
    /// terrain and keeps the whole run at the start height.
    /// </summary>
    protected bool buildStraight { get; private set; }

    protected ConnectedBlockBuilder.GhostBlockDrawer ghostBlockDrawer { get; private set; }

    private Vector3 currentDirection
    {
        set
        {
            // snap to straight direction
            if (Mathf.Abs(value.x) > 0.8f)
            {
                __currentDirection = new Vector3(Mathf.Sign(value.x), 0, 0);
            }
            else
            {
                __currentDirection = new Vector3(0, 0, Mathf.Sign(value.z));
            }

            positionBuildIndicator();
        }
        get { return __currentDirection; }
    }

    protected Vector3 currentPosition
    {
        // Every assignment, including += and -= on the property, marks the cursor as placed, moves
        // the build indicator and enables the buttons. Assigning this property is the only place
        // that sets hasPlacedCursor to true.
        private set
        {
            __currentPosition = value;
            hasPlacedCursor = true;
            positionBuildIndicator();
            buildButtonsGroup.interactable = hasPlacedCursor;
        }
        get { return __currentPosition; }
    }

    private Vector3 currentPreviewDirection
    {
        get { return __currentPreviewDirection; }
        // Setting the preview direction immediately re-places the preview arrow; getHitInfo
        // assigns it on every hit, so the arrow follows the mouse.
        set
        {
            __currentPreviewDirection = value;
            positionBuildPreviewIndicator();
        }
    }

    private Vector3 currentPreviewPosition
    {
        set
        {
            __currentPreviewPosition = value;
            positionBuildPreviewIndicator();
        }
        get { return __currentPreviewPosition; }
    }
    
    /// <summary>
    /// The ghost drawer is created here rather than in OnEnable, so it and its ghost list persist
    /// across disable and enable cycles.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        canEscapeOut = false;

        ghostBlockDrawer = instantiateGhostBlockDrawer();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // A fresh drawer per enable resets the drag endpoints; the terrain bit is OR-ed into the
        // hit mask so the mouse also hits the ground.
        blockDrawer = new ConnectedBlockBuilder.BlockDrawer();

        // add terrain as hit layer mask
        hitLayerMask |= 1 << 4;

        multiObjectBuildType = MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS;
        clickDragThreshold = 0;
        onlyBuildOne = false;

        // custom drag
        acceleration = 0;
        drag = 1;

        // After re-enabling, the buttons stay inactive until the cursor has been placed at least
        // once.
        buildButtonsGroup.interactable = hasPlacedCursor;

        positionBuildIndicator();
    }

    /// <summary>
    /// The straight-build flag is read before base.Update, so the drawer uses this frame's key
    /// state.
    /// </summary>
    protected override void Update()
    {
        if (!gameController.isActiveMouseTool(this))
            return;

        buildStraight = InputManager.getKey("BuildingChangeHeight");
        blockDrawer.setBuildStraight(buildStraight);

        if (mouseDown)
        {
            // Pressing or releasing the key mid-drag forces a redraw; handleClickDrag would not
            // redraw on its own, because the tile distance has not changed.
            if (InputManager.getKeyDown("BuildingChangeHeight") || InputManager.getKeyUp("BuildingChangeHeight"))
            {
                updateGhostDragPath();
            }
        }

        base.Update();

        // While the pointer is off the build buttons, the single ghost is hidden whenever a real
        // block already occupies its tile.
        if (!dontReposition)
        {
            bool blockAlreadyAt = false;
            if (gameController.park.blockData.getBlock(ghostPos) != null)
                blockAlreadyAt = true;
            ghost.SetActive(!blockAlreadyAt);
        }
    }

    /// <summary>
    /// Hovering the build buttons while not dragging, and with a placed cursor, freezes
    /// mouse-driven repositioning. It also moves the ghost to the tile in front of the cursor, so
    /// the ghost shows what the buttons would build.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (mouseDown || !hasPlacedCursor)
            return;

        dontReposition = true;

        setGhostToCurrentPosition();

        if (!gameController.isActiveMouseTool(this))
            return;

        if (buildPreviewIndicatorPath != null)
        {
            buildPreviewIndicatorPath.gameObject.SetActive(false);
        }

        if (ghost != null)
        {
            // dont hide ghost because otherwise loosing and regaining focus while in same block will keep block hidden
            ghost.SetActive(true);
        }
    }

    /// <summary>
    /// Redraws the single ghost through onGhostPositionOrRotationChanged, whose dontReposition
    /// branch turns this delta into the previewed slope. Calling it with 0 restores the flat
    /// preview.
    /// </summary>
    public void onHoverSlopeButton(float slopeDeltaHeight)
    {
        if (!this.enabled || !hasPlacedCursor)
            return;

        hoveredSlopeDeltaHeight = slopeDeltaHeight;

        ghostChanged = true;
        onNewGhostTargetPosition(this.ghostPos);
        onGhostPositionOrRotationChanged();
    }

    /// <summary>
    /// Resumes mouse tracking. positionBuildPreviewIndicator shows the preview arrow again, because
    /// it activates the arrow whenever dontReposition is false.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        dontReposition = false;

        if (gameController.isActiveMouseTool(this))
        {
            positionBuildPreviewIndicator();
        }
    }

    protected virtual ConnectedBlockBuilder.GhostBlockDrawer instantiateGhostBlockDrawer()
    {
        return new ConnectedBlockBuilder.GhostBlockDrawer(this.objectPrefab);
    }

    /// <summary>
    /// The right mouse button drives drags here through checkIsMouseDown and checkIsMouseUp, and
    /// DragDelete is added to the disallowed features while this builder is active.
    /// </summary>
    public override GameController.GameFeature getDisallowedFeatures()
    {
        return base.getDisallowedFeatures() | GameController.GameFeature.DragDelete;
    }

    /// <summary>
    /// Cancelling closes the enclosing UI window; without a UIWindowFrame parent, nothing happens.
    /// </summary>
    public override void cancelBuilding()
    {
        UIWindowFrame window = GetComponentInParent<UIWindowFrame>();
        if (window != null)
            window.close();
    }

    /// <summary>
    /// Places the single ghost one tile ahead of the cursor, at the tile center and facing the
    /// cursor direction. Example: cursor (3, y, 5) facing +x gives (4, y, 5), floored and offset to
    /// (4.5, y, 5.5). The two hooks are called directly, so the drawer start and the slope preview
    /// follow at once.
    /// </summary>
    private void setGhostToCurrentPosition()
    {
        if (!hasPlacedCursor)
            return;

        ghostPos = makeValidPreviewPosition(currentPosition + currentDirection);
        forward = currentDirection;
        rotation = Quaternion.LookRotation(forward);

        ghostChanged = true;
        onNewGhostTargetPosition(ghostPos);
        onGhostPositionOrRotationChanged();
    }

    /// <summary>
    /// Ghosts of this builder live in the park's ghost block data and are not registered, which
    /// keeps them out of the real block data that Update and remove query.
    /// </summary>
    protected override void onNewGhostInstantiated(BuildableObject builableObjectInstance)
    {
        base.onNewGhostInstantiated(builableObjectInstance);
        (builableObjectInstance as ConnectedBlock).blockData = gameController.park.ghostBlockData;
        (builableObjectInstance as ConnectedBlock).dontRegisterBlock = true;
    }

    protected override void onBeforeBuild()
    {
        base.onBeforeBuild();
        // Evaluated on every build, so a left-button release resets it to false.
        this.removeObjects = Input.GetMouseButtonUp(1);
    }

    /// <summary>
    /// Moves the cursor to the end of the run just built, so the buttons continue from there. The
    /// direction follows the drag axis, or the preview arrow when the click had no drag. Example: a
    /// drag distance of (-3, 0, 0) normalizes to (-1, 0, 0), so the cursor faces -x at the last
    /// drawn tile.
    /// </summary>
    protected override void onBeforeGenerateBuildCommands()
    {
        base.onBeforeGenerateBuildCommands();
        
        Vector3 dragDistance = blockDrawer.getDragDistance();
        dragDistance.y = 0;
        if (dragDistance != Vector3.zero)
        {
            this.currentDirection = dragDistance.normalized;    
        }
        else
        {
            this.currentDirection = currentPreviewDirection;
        }
        
        this.currentPosition = blockDrawer.getLastDrawWorldPos();
        
        // when building up a path with mouseDown, slopeDeltaHeghy == 0 so the cursor is not 
        // adjusted if for example the last block hasnt reached the full slope height.
        if (blockDrawer.drawnBlocks.Count > 0)
        {
            var lastBuildObject = blockDrawer.drawnBlocks[blockDrawer.drawnBlocks.Count - 1];
            // This applies only to a click without a drag onto a sloped block: the cursor then
            // faces opposite the block's forward, and any drag direction takes precedence
            // otherwise.
            if (lastBuildObject != null && (lastBuildObject as ConnectedBlock).slopeHeight != 0 && dragDistance == Vector3.zero)
            {
                this.currentDirection = -lastBuildObject.transform.forward;
            }
        }

        // guessRotation is false here, so there is no neighbour search; only the cursor height is
        // corrected when it stands on a slope.
        repositionCursorToValidPosition(false);
    }

    protected override void instantiateBuildIndicator()
    {
        buildIndicator = new GameObject("PathBuildIndicator");

        // The projector is parented one unit above the indicator root.
        GameObject gridCellProjector = (GameObject) Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
        gridCellProjector.transform.parent = this.buildIndicator.transform;
        gridCellProjector.transform.localPosition = new Vector3(0, 1, 0);
    }

    protected override void instantiateNoBuildIndicator()
    {
        buildIndicator = new GameObject("PathNoBuildIndicator");
        buildIndicator.transform.parent = transform;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Clamps the position into the park and floors x and z to tile corners. The 0.0001 epsilon
    /// keeps float error from dropping a tile: 4.99999 becomes 5.00009 and floors to 5, not 4.
    /// </summary>
    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        position = gameController.park.clampToValidPosition(position, 0f);
        return new Vector3((float) Mathf.FloorToInt(position.x + 0.0001f),
            getRoundedHeight(position.y),
            (float) Mathf.FloorToInt(position.z + 0.0001f));
    }

    /// <summary>
    /// Same snapping as makeValidBuildPosition, but to tile centers: x 2.3 floors to 2 and becomes
    /// 2.5.
    /// </summary>
    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        position = gameController.park.clampToValidPosition(position, 0.0f);
        return new Vector3(
            (float)Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, 
            getRoundedHeight(position.y),
            (float)Mathf.FloorToInt(position.z + 0.0001f) + 0.5f);
    }

    protected override float getGhostOffsetY()
    {
        return 0.01f;
    }

    protected override float getGhostHoverRange()
    {
        return 0;
    }

    /// <summary>
    /// Each rotation step turns the cursor by 90 degrees about the up axis; the step is ignored
    /// until the cursor has been placed.
    /// </summary>
    protected override void changeRotation(int direction)
    {
        if (!hasPlacedCursor)
            return;

        rotate(direction * 90);

    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Returns before any cleanup while the game is quitting. Otherwise the indicator objects
        // are destroyed here and recreated lazily by the positioning methods.
        if (GameController.Instance.isQuittingGame)
            return;

        if (buildIndicatorPath != null)
        {
            Object.Destroy(buildIndicatorPath);
        }

        if (buildPreviewIndicatorPath != null)
        {
            Object.Destroy(buildPreviewIndicatorPath);
        }

        foreach (var gridCellProject in gridCellProjectors)
        {
            Object.Destroy(gridCellProject);
        }
        gridCellProjectors.Clear();

        killBlockGhost();
    }
    
    /// <summary>
    /// Steps the cursor one tile, issues the build there, and then, for a slope, shifts the cursor
    /// by the delta so the next block starts at the slope's other end. Example: cursor (2, 1, 2)
    /// facing +z with delta 1 builds at (2, 1, 3) and leaves the cursor at (2, 2, 3).
    /// </summary>
    void addBlock()
    {
        Vector3 nextPosition = this.currentPosition;
        nextPosition += currentDirection;
        
        this.currentPosition = nextPosition;
        triggerIndividualBlockBuildCommand();

        // build slope manually. is not handled when building path thru ghostBlockDrawer
        if (slopeDeltaHeight != 0)
        {
            Vector3 pos = this.currentPosition;
            pos.y += slopeDeltaHeight;
            this.currentPosition = pos;
        }

        setGhostToCurrentPosition();
    }

    protected override bool checkIsMouseDown()
    {
        return base.checkIsMouseDown() || Input.GetMouseButtonDown(1);
    }

    protected override bool checkIsMouseUp()
    {
        return base.checkIsMouseUp() || Input.GetMouseButtonUp(1);
    }

    /// <summary>
    /// On release, this discards the drag ghosts, recreates the single ghost and sends the builder
    /// start command. On press, it hides the single ghost and starts a zero-length run at the start
    /// tile, so a click without movement still draws one ghost.
    /// </summary>
    protected override void onMouseDownChanged()
    {
        base.onMouseDownChanged();

        if (!mouseDown)
        {
            dragStarted = false;
            killBlockGhost();
            instantiateGhost();
            sendStartBuilderCommand();
            return;
        }

        clearGhost();

        blockDrawer.setEndPosition(blockDrawer.getStartPosition());

        updateGhostDragPath();
    }

    protected override void onNewGhostTargetPosition(Vector3 worldPosition)
    {
        // fix Y to tile position so it doesnt jump inbetween when moving over diagonals
        worldPosition.y = MathUtility.roundToTileY(worldPosition.y);
        blockDrawer.setStartPosition(worldPosition);
    }

    /// <summary>
    /// The slope comes from one of two sources. While tracking the mouse, it comes from the terrain
    /// under the ghost; while the buttons are hovered, it comes from the hovered slope delta
    /// relative to the cursor.
    /// </summary>
    protected override void onGhostPositionOrRotationChanged()
    {
        base.onGhostPositionOrRotationChanged();
        
        positionBuildPreviewIndicator();

        ConnectedBlock connectedBlock = ghost.GetComponentInChildren<ConnectedBlock>();
        if (connectedBlock == null)
            return;

        float slopeHeight = 0;
        Vector3 slopeDirection = Vector3.forward;
        if (!dontReposition)
        {

            Vector3 pos = ghostPos;
            LandPatch landPatch = gameController.park.getTerrain(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z));
            // Off the terrain, the method returns before the ghost's slope and transform are
            // updated, so the ghost keeps its previous pose.
            if (landPatch == null)
            {
                return;
            }

            getSlopeAt(pos, landPatch, out slopeHeight, out slopeDirection);
        }
        else
        {
            // Same placement as setGhostToCurrentPosition: the tile center one step ahead of the
            // cursor.
            ghostPos = makeValidPreviewPosition(currentPosition + currentDirection);

            // if previewing slope on hover, always build away from the built block
            if (hoveredSlopeDeltaHeight != 0)
            {
                slopeHeight = hoveredSlopeDeltaHeight;

                if (hoveredSlopeDeltaHeight > 0)
                {
                    // A positive delta faces the block against the cursor direction and keeps its
                    // base at the ghost height.
                    slopeDirection = -currentDirection;
                }
                else
                {
                    // A negative delta faces the block along the cursor direction and shifts ghost
                    // y by the negative height, for example y 3 with delta -1 gives y 2, matching
                    // drawGhostBlocks.
                    slopeDirection = currentDirection;

                    // increse y pos to show highest block for slope
                    ghostPos.y += slopeHeight;
                }
            }
        }

        forward = slopeDirection;
        rotation = Quaternion.LookRotation(forward);
        
        // The slope and transform are applied before onPositionedForPreview and updateTile run, so
        // both see the final pose.
        connectedBlock.setSlopeHeight(slopeHeight);
        
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = rotation;
        
        connectedBlock.onPositionedForPreview();
        connectedBlock.updateTile();
    }

    /// <summary>
    /// Returns the patch's slope only when pos lies exactly at the patch's lowest height; otherwise
    /// the result is flat and faces +z. Example: a patch sloping along +x with lowest height 2
    /// gives its slope height and +x at y 2, but 0 and forward at y 3.
    /// </summary>
    static void getSlopeAt(Vector3 pos, LandPatch landPatch, out float slopeHeight, out Vector3 slopeDirection)
    {
        // calculate slope height and direction from position
       
        // height based on slope
        slopeHeight = 0;

        // default slope direction
        slopeDirection = landPatch.getSlopeDirection();

        // if in slope patch
        if (slopeDirection != Vector3.zero)
        {            
            // if on lowest tile
            if (pos.y == landPatch.getLowestHeight())
            {
                slopeHeight = landPatch.getSlopeHeight();

                return;
            }
        }

        slopeDirection = Vector3.forward;
    }

    /// <summary>
    /// The end point is where the mouse ray meets the horizontal plane through the start tile.
    /// Outside underground mode, a hit on layer 12 that lies above that plane replaces it.
    /// </summary>
    protected override void handleClickDrag(Vector3 worldPosition,Vector3 dragTo)
    {
        // position on horizontal plane raycast (for undergorund support) 
        Vector3 worldPos = Vector3.zero;
        RaycastHit hitInfo;

        Ray drag = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(Vector3.up, blockDrawer.getStartPosition());
        float distance;
        // If the ray misses the plane, worldPos stays at the origin unless the layer raycast below
        // replaces it.
        if (plane.Raycast(drag, out distance))
        {
            worldPos = drag.GetPoint(distance);
        }

        // position floored to y below terrain when hovering over high terrain
        if (!gameController.park.isInUndergroundMode())
        {
            // raycast against terrain to get lowest height of world pos
            drag = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(drag, out hitInfo, float.PositiveInfinity, 1 << 12))
            {
                if (hitInfo.point.y > worldPos.y)
                {
                    worldPos = hitInfo.point;
                }
            }
        }

        blockDrawer.setEndPosition(worldPos);

        Vector3 newDragDistance = blockDrawer.getDragDistance();

        // The single ghost's transform is re-applied on every drag call.
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = rotation;

        // Redraws happen only when the run length or axis changes in whole tiles.
        if ( (newDragDistance != lastDragDistance))
        {
            if (!dragStarted && CommandController.Instance.isInMultiplayerMode())
            {
                sendStartDragCommand();
            }
                
            dragStarted = true;

            updateGhostDragPath();

            if (CommandController.Instance.isInMultiplayerMode())
            {
                // The cursor is reported at the tile center of the run's end.
                CommandController.Instance.multiplayerController.sendCursorPosition(blockDrawer.getStartPosition() + newDragDistance + new Vector3(0.5f, 0f, 0.5f));
            }
        }
    }

	protected virtual void sendStartDragCommand()
	{
        CommandController.Instance.addCommand(new StartConnectedBlockDragCommand(objectPrefab, blockDrawer.getStartPosition()));
    }
	
    /// <summary>
    /// Redraws the run. The ghost drawer rebuilds the ghosts, and actualBuiltObjects is refilled
    /// with them so that they become the objects built. Projectors are moved over each ghost, and
    /// for runs of two or more tiles a height marker marks the end.
    /// </summary>
    void updateGhostDragPath()
    {
        actualBuiltObjects.Clear();   
        
        int oldCount = ghostBlockDrawer.ghostBlocks.Count;
        ghostBlockDrawer.draw(blockDrawer);
        if (ghostBlockDrawer.ghostBlocks.Count > 0)
        {
            if (oldCount > ghostBlockDrawer.ghostBlocks.Count)
            {
                pathTickAddSound.play2D();
            }
            else
            {
                pathTickSubtractSound.play2D();
            }
        }

        int i = 0;
        foreach (BuildableObject buildableObject in ghostBlockDrawer.ghostBlocks)
        {
            actualBuiltObjects.Add(buildableObject);

            // The pool grows only when the run is longer than any run before; it is never shrunk
            // here.
            if (i >= gridCellProjectors.Count)
            {
                GameObject gridCellProjector = (GameObject) Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                this.gridCellProjectors.Add(gridCellProjector);
            }

            GameObject projector = gridCellProjectors[i];
            projector.SetActive(true);
            projector.transform.position = buildableObject.transform.position;

            i++;
        }

        for (var k = i; k < gridCellProjectors.Count; k++)
        {
            gridCellProjectors[k].SetActive(false);
        }

        if (ghostBlockDrawer.ghostBlocks.Count > 1)
        {
            // The marker is created once and reused; its heightChangeDelta is set only when it is
            // created.
            if (builderHeightMarkerEnd == null)
            {
                builderHeightMarkerEnd = (BuilderHeightMarker) Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);

                builderHeightMarkerEnd.heightChangeDelta = getHeightChangeDelta();
                builderHeightMarkerEnd.transform.position = Vector3.zero;
            }

            // The marker sits at the tile center of the position after the last drawn tile, which
            // includes the slope climb.
            builderHeightMarkerEnd.transform.position = blockDrawer.getLastDrawWorldPos() + new Vector3(0.5f, 0, 0.5f);
        }
        else if (builderHeightMarkerEnd != null)
        {
            Destroy(builderHeightMarkerEnd.gameObject);
        }

        // Stored for the change check in handleClickDrag.
        lastDragDistance = blockDrawer.getDragDistance();

        ghostChanged = true;
    }

    /// <summary>
    /// While dragging, runs of more than one tile show a tile count next to the price, and a single
    /// tile clears that extra text.
    /// </summary>
    protected override void updatePriceTag()
    {
        base.updatePriceTag();

        if (mouseDown && priceTag != null)
        {
            if (blockDrawer.drawnBlocks.Count > 1)
            {
                priceTag.setAdditionalText(I18N.GetPluralString("1 tile", "{0} tiles", blockDrawer.drawnBlocks.Count));
            }
            else
            {
                priceTag.setAdditionalText(null);
            }
        }
    }
    
    /// <summary>
    /// Turns the cursor by angle degrees about up, and the direction setter snaps away float error.
    /// Example: facing +z, an angle of 90 gives (1, 0, 0). Unlike changeRotation, this has no
    /// hasPlacedCursor check. While the buttons are hovered, the cursor height and the ghost are
    /// refreshed as well.
    /// </summary>
    public void rotate(int angle)
    {

        this.currentDirection = (Quaternion.AngleAxis(angle, Vector3.up) * currentDirection).normalized;
        
        if (dontReposition)
        {
            repositionCursorToValidPosition(false);
            setGhostToCurrentPosition();
        }

        gameController.cameraController.panToIfOutsideScreenBounds(currentPosition);

    }

    public void build(float deltaHeight)
    {
        // Checks the current ghost objects with the all-or-nothing multi-object mode. On failure,
        // the message is shown and the cursor stays where it is.
        BuildableObject.CanBuild canBuild = canBuildAt(MultiObjectBuildType.DONT_BUILD_IF_ONE_OBJECT_FAILS, false);
        if (canBuild.result)
        {
            this.slopeDeltaHeight = deltaHeight;

            addBlock();
            
            gameController.cameraController.panToIfOutsideScreenBounds(currentPosition);
        }
        else
        {
            ErrorMessageController.showErrorMessage(canBuild.message);
        }
    }

    /// <summary>
    /// Removes the connected block under the cursor. For a slope, the cursor first moves to the
    /// slope's other end: up by slopeHeight if the same block also occupies the tile that far
    /// above, down otherwise. Example: a slope with height 1 at y 2 moves the cursor to y 3 or y 1.
    /// </summary>
    public void remove()
    {
        if (!hasPlacedCursor)
            return;
        
        Block block = gameController.park.blockData.getBlock(currentPosition);
        if (block is ConnectedBlock)
        {
            ConnectedBlock connectedBlock = (ConnectedBlock) block;

            // get position of current block to cursor position
            if (connectedBlock.slopeHeight > 0)
            {
                if (block == gameController.park.blockData.getBlock(currentPosition, 0, connectedBlock.slopeHeight, 0))
                {
                    this.currentPosition += Vector3.up * connectedBlock.slopeHeight;
                }
                else
                {
                    this.currentPosition += Vector3.down * connectedBlock.slopeHeight;
                }
            }

            // A block the player may not destroy stops the method here, with the cursor already
            // shifted.
            if (!block.canBeDestroyedByPlayer())
                return;
            
            // Marked before the command, so isBlockCorrectTypeForThisBuilder excludes it from the
            // neighbour search below.
            connectedBlock.markedForDestruction = true;

            CommandController.Instance.addCommand(new ConnectedBlockDestructCommand(block.objectID));
        }
        else
        {
            return;
        }

        repositionCursorToValidPosition();
        setGhostToCurrentPosition();

        gameController.cameraController.panToIfOutsideScreenBounds(currentPosition);
    }

    /// <summary>
    /// With guessRotation, the method checks the four horizontal neighbours, starting behind the
    /// cursor and turning 90 degrees each step. It steps onto the first valid connected block and
    /// faces back toward the tile it left. Example: a cursor facing +z checks -z, then -x, +z and
    /// +x. If no neighbour is valid, the cursor steps back one tile.
    /// </summary>
    private void repositionCursorToValidPosition(bool guessRotation = true)
    {
        if (guessRotation)
        {
            Vector3 direction = -currentDirection;
            for (int i = 0; i < 4; i++)
            {
                Block block = gameController.park.blockData.getBlock(currentPosition,
                    Mathf.RoundToInt(direction.x), Mathf.RoundToInt(direction.y), Mathf.RoundToInt(direction.z));

                if (isBlockCorrectTypeForThisBuilder(block as ConnectedBlock))
                {
                    currentPosition += direction;
                    currentDirection = -direction;
                    setGhostToCurrentPosition();
                    return;
                }

                direction = (Quaternion.AngleAxis(90, Vector3.up) * direction).normalized;
            }

            currentPosition -= currentDirection;
        }

        Block block2 = gameController.park.blockData.getBlock(currentPosition);
        if (block2 is ConnectedBlock)
        {
            ConnectedBlock connectedBlock = (ConnectedBlock) block2;
            
            // height is now bottom block
            if (connectedBlock.slopeHeight > 0)
            {
                // The dot product of the cursor direction and the slope's forward tells which end
                // the cursor addresses; near-perpendicular directions leave the height unchanged.
                float dot = Vector3.Dot(currentDirection, connectedBlock.transform.forward);

                // bottom half of slope, convert from cursor pos (top block position) to box selection position
                if (dot > 0.5f)
                {
                    Vector3 pos = currentPosition;
                    pos.y = connectedBlock.tilePosition.y;
                    currentPosition = pos;
                }
                // sloped towards cursor, cursor position is bottom block, convert to top block position
                else if (dot < -0.5f)
                {
                    Vector3 pos = currentPosition;
                    pos.y = connectedBlock.tilePosition.y + connectedBlock.slopeHeight;
                    currentPosition = pos;
                }
            }
        }
    }

    /// <summary>
    /// Kills the drag ghosts, hides every projector and destroys the end marker; the pool objects
    /// themselves are kept.
    /// </summary>
    void killBlockGhost()
    {
        ghostBlockDrawer.cleanup();

        foreach (var gridCellProject in gridCellProjectors)
        {
            gridCellProject.SetActive(false);
        }

        if (builderHeightMarkerEnd != null)
        {
            Destroy(builderHeightMarkerEnd.gameObject);
        }
    }

    /// <summary>
    /// The indicator is created lazily and placed at the cursor's tile center, since the cursor
    /// stores tile corners: (3, 1, 5) gives (3.5, 1, 5.5).
    /// </summary>
    private void positionBuildIndicator()
    {
        if (!hasPlacedCursor)
            return;

        if (this.buildIndicatorPath == null)
        {
            this.buildIndicatorPath = (GameObject) Instantiate(buildIndicatorPathGO);
        }

        this.buildIndicatorPath.transform.position = this.currentPosition + new Vector3(0.5f, 0, 0.5f);
        this.buildIndicatorPath.transform.forward = currentDirection;
    }

    /// <summary>
    /// The arrow is shown only while the buttons are not hovered, and it is lifted 0.05 above the
    /// ghost.
    /// </summary>
    private void positionBuildPreviewIndicator()
    {
        if (this.buildPreviewIndicatorPath == null)
        {
            this.buildPreviewIndicatorPath = (GameObject) Instantiate(buildPreviewIndicatorPathGO);
        }

        this.buildPreviewIndicatorPath.gameObject.SetActive(!dontReposition);
        this.buildPreviewIndicatorPath.transform.position = this.ghostPos + Vector3.up * 0.05f;
        this.buildPreviewIndicatorPath.transform.forward = currentPreviewDirection;
    }

    /// <summary>
    /// Adjusts hits on this builder's connected blocks. On a flat block, the hit height snaps to
    /// the block. On a slope, the hit moves to the free tile below its lower end, or else to the
    /// free tile past its upper end. The preview direction is then taken from the axis with the
    /// larger offset from the tile center: a hit at (2.9, y, 2.6) has offsets 0.4 and 0.1, so it
    /// gives +x.
    /// </summary>
    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        BuilderMousePositionInfo hitInfo = base.getHitInfo(mousePosition);

        // non tile based position for better node alignment. hit normal alignment
        if (hitInfo.hitObject != null)
        {
            ConnectedBlock connectedBlock = hitInfo.hitObject.GetComponentInParent<ConnectedBlock>();
            if (connectedBlock != null && isBlockCorrectTypeForThisBuilder(connectedBlock))
            {
                if (connectedBlock.slopeHeight <= 0)
                {
                    hitInfo.hitPosition.y = connectedBlock.transform.position.y;
                }
                // slope height
                else
                {
                    Vector3 bottomBlockPosition = connectedBlock.centerPosition - connectedBlock.transform.forward + Vector3.up * connectedBlock.getLocalTopSideY(-Vector3.forward/2f);
                    if(gameController.park.blockData.getBlock(bottomBlockPosition) == null)
                    {
                        hitInfo.hitPosition = bottomBlockPosition;
                    }
                    else
                    {
                        Vector3 topBlockPosition = connectedBlock.centerPosition + connectedBlock.transform.forward;
                        if(gameController.park.blockData.getBlock(topBlockPosition) == null)
                        {
                            hitInfo.hitPosition = topBlockPosition;
                        }
                    }
                }
            }
        }
        
        if (hitInfo.hitSomething)
        {
            float x = Mathf.Floor(hitInfo.hitPosition.x) + 0.5f;
            float z = Mathf.Floor(hitInfo.hitPosition.z) + 0.5f;

            float xOffset = hitInfo.hitPosition.x - x;
            float zOffset = hitInfo.hitPosition.z - z;

            if (Mathf.Abs(xOffset) > Mathf.Abs(zOffset))
            {
                currentPreviewDirection = Vector3.right * Mathf.Sign(xOffset);
            }
            else
            {
                currentPreviewDirection = Vector3.forward * Mathf.Sign(zOffset);
            }
        }

        return hitInfo;
    }

    /// <summary>
    /// With a null argument or a block already marked for destruction, this returns false, so those
    /// blocks are skipped by cursor snapping and hit adjustment.
    /// </summary>
    protected virtual bool isBlockCorrectTypeForThisBuilder(ConnectedBlock block)
    {
        return block != null && !block.markedForDestruction;
    }

    /// <summary>
    /// Turns a start and an end world position into a straight run of tiles and calls a TileDrawer
    /// for each tile. It collects the returned blocks in drawnBlocks and remembers the position
    /// that follows the last tile.
    /// </summary>
    public class BlockDrawer
    {
        /// <summary>
        /// Receives the tile position, slope direction, slope height, the tile index and the run
        /// length, and returns the block drawn there or null.
        /// </summary>
        public delegate ConnectedBlock TileDrawer(Vector3 position,Vector3 slopeDirection,float slopeHeight,int i,int length, out BuildableObject.CanBuild canBuild);

        public int heightOffset = 0;

        /// <summary>
        /// When true, the start and end getters floor x and z to tile corners and round y to tile
        /// height.
        /// </summary>
        public bool useTilePositions = true;
        
        public List<ConnectedBlock> drawnBlocks = new List<ConnectedBlock>();
        private Vector3 startWorldPos;
        private Vector3 endWorldPos;
        /// <summary>
        /// Position after the last tile processed by the most recent draw, slope climb included; it
        /// is used as the cursor after a build.
        /// </summary>
        private Vector3 lastDrawCurrentWorldPos;
        private bool buildStraight;

        protected GameController gameController
        {
            get { return GameController.Instance; }
        }

        public void setEndPosition(Vector3 endPosition)
        {
            endWorldPos = endPosition;
        }

        public void setBuildStraight(bool buildStraight)
        {
            this.buildStraight = buildStraight;
        }

        public Vector3 getEndPosition()
        {
            Vector3 endPosition = endWorldPos;
            if (useTilePositions)
            {
                // tile position + epsilon
                endPosition = new Vector3(
                    (float) Mathf.FloorToInt(endPosition.x + 0.0001f), 
                    MathUtility.roundToTileY(endPosition.y),
                    (float) Mathf.FloorToInt(endPosition.z + 0.0001f));
            }

            return endPosition;
        }

        public void setStartPosition(Vector3 worldPosition)
        {
            startWorldPos = worldPosition;
        }
        
        public Vector3 getStartPosition()
        {
            Vector3 startPosition = startWorldPos;

            if (useTilePositions)
            {
                // tile position + epsilon
                startPosition = new Vector3(
                    (float) Mathf.FloorToInt(startPosition.x + 0.0001f),
                    MathUtility.roundToTileY(startPosition.y),
                    (float) Mathf.FloorToInt(startPosition.z + 0.0001f));
            }
            
            return startPosition;
        }

        public Vector3 getLastDrawWorldPos()
        {
            return lastDrawCurrentWorldPos;
        }

        /// <summary>
        /// Keeps only the dominant axis, truncates it to whole tiles and drops y. Example: start
        /// (2, 0, 2) and end (6, 1, 3) give (4, 1, 1), x dominates, so the result is (4, 0, 0).
        /// When |x| equals |z|, z is kept.
        /// </summary>
        public Vector3 getDragDistance()
        {
            Vector3 dragDistance = getEndPosition() - getStartPosition();

            // straigth lines
            if (Mathf.Abs(dragDistance.x) > Mathf.Abs(dragDistance.z))
            {
                dragDistance.z = 0;
            }
            else
            {
                dragDistance.x = 0;
            }

            // convert to number of blocks
            dragDistance.x = Mathf.Sign(dragDistance.x) * Mathf.FloorToInt(Mathf.Abs(dragDistance.x));
            dragDistance.y = 0;
            dragDistance.z = Mathf.Sign(dragDistance.z) * Mathf.FloorToInt(Mathf.Abs(dragDistance.z));

            return dragDistance;
        }

        public void draw(TileDrawer tileDrawer)
        {
            drawnBlocks.Clear();

            Vector3 startPosition = getStartPosition();
            LandPatch startLandPatch = gameController.park.getTerrain(startPosition);

            // The terrain is ignored when building straight or when the start lies below the
            // lowest height of its land patch.
            bool onlyHeightChanges = buildStraight || startPosition.y < startLandPatch.getLowestHeight();

            Vector3 dragDistance = getDragDistance();
            Vector3 dragDirection = dragDistance.normalized;

            // number of blocks
            int amount = Mathf.RoundToInt(dragDistance.magnitude) + 1;

            Vector3 currentWorldPos = startPosition;

            // highest neighbour to check for small slopes
            int neighbourDirection = 0;
            if (dragDirection.x > 0.5f)
            {
                neighbourDirection = 1;
            }
            else if (dragDirection.x < -0.5f)
            {
                neighbourDirection = 3;
            }
            else if (dragDirection.z > 0.5f)
            {
                neighbourDirection = 2;
            }
            else if (dragDirection.z < -0.5f)
            {
                neighbourDirection = 0;
            }

            // create preview blocks from start position along dragDistance
            for (int i = 0; i < amount; i++)
            {
                if (i > 0)
                {
                    currentWorldPos += dragDirection;
                }

                currentWorldPos.x = Mathf.FloorToInt(currentWorldPos.x);
                currentWorldPos.z = Mathf.FloorToInt(currentWorldPos.z);

                if (!gameController.park.isValidBuildPosition(currentWorldPos))
                {
                    // Invalid tiles still advance the walk, but nothing is drawn for them and
                    // lastDrawCurrentWorldPos is not updated.
                    continue;
                }

                float slopeHeight = 0;
                Vector3 sloveDirection = Vector3.zero;
                LandPatch landPatch = null;
                if (!onlyHeightChanges)
                {
                    landPatch = gameController.park.getTerrain(currentWorldPos);
                    slopeHeight = landPatch.getSlopeHeight();
                    sloveDirection = landPatch.getSlopeDirection();

                    float highest = landPatch.getHighestHeight();
                    float sideLowest = landPatch.getSideLowestHeight(neighbourDirection);
                    float sideHeighest = landPatch.getSideHighestHeight(neighbourDirection);

                    float behind = landPatch.getSideHighestHeight(neighbourDirection + 2);

                    slopeHeight = 0;
                    sloveDirection = Vector3.zero;

                    if (amount == 1)
                    {
                        // A single-tile run takes the patch's own slope when the tile is at the
                        // patch's lowest height.
                        ConnectedBlockBuilder.getSlopeAt(currentWorldPos, landPatch, out slopeHeight, out sloveDirection);
                    }
                    else if (behind <= currentWorldPos.y)
                    {
                        // auto fill gap in from side
                        if (sideLowest < currentWorldPos.y && sideHeighest < currentWorldPos.y)
                        {
                            sloveDirection = dragDirection;
                            // Example: path at y 2 with side heights 1 and 1.5 slopes along the
                            // drag by 1.5 - 2 = -0.5. A higher tile corner overrides this below
                            // and slopes back toward the start.
                            slopeHeight = Mathf.Max(sideLowest, sideHeighest) - currentWorldPos.y;
                        }

                        // auto fill gap in from highest tile
                        if (highest > currentWorldPos.y)
                        {
                            sloveDirection = -dragDirection;
                            slopeHeight = highest - currentWorldPos.y;
                        }

                        // dont fill gap where ground is only one block higher. case for first block on path thats at y = 1
                        float minSlopeHeight = -1;
                        if (currentWorldPos.y > startPosition.y)
                        {
                            minSlopeHeight = Mathf.Max(minSlopeHeight, startPosition.y - currentWorldPos.y);
                        }

                        // Example: a patch whose highest point is at 4 with the path at 2 gives 2,
                        // which is clamped to 1. Sides at 0 give -2, which is clamped to -1. A
                        // tile 0.5 above the start is held to -0.5, so it cannot drop below the
                        // start.
                        slopeHeight = Mathf.Clamp(slopeHeight, minSlopeHeight, 1);
                    }

                    // prevent build slopes below path start position
                    if (currentWorldPos.y + slopeHeight < startPosition.y)
                    {
                        // Example: start y 2 and a tile at y 2 with slope -1 would end at 1, so
                        // the tile is flattened at y 2.
                        currentWorldPos.y = startPosition.y;

                        sloveDirection = Vector3.zero;
                        slopeHeight = 0;
                    }
                }

                ConnectedBlock connectedBlock = tileDrawer(currentWorldPos, sloveDirection, slopeHeight, i, amount, out BuildableObject.CanBuild canBuild);
                if (connectedBlock != null)
                {
                    this.drawnBlocks.Add(connectedBlock);
                }

                // move up height if moving down a slope
                if (!onlyHeightChanges && landPatch != null)
                {
                    // Adds the slope height so the next tile starts at this slope's other end;
                    // negative slopes lower it.
                    currentWorldPos.y += slopeHeight;
                }

                {
                    // fix y position to tiles so it doesnt jump inbetween when moving over diagonals
                    currentWorldPos.y = MathUtility.roundToTileY(currentWorldPos.y);
                }

                lastDrawCurrentWorldPos = currentWorldPos;
            }
        }
    }

    /// <summary>
    /// Keeps the preview blocks across redraws. A tile whose existing ghost has the same slope and
    /// direction reuses it, other tiles get a new prefab instance, and ghosts that are no longer in
    /// the run are killed.
    /// </summary>
    public class GhostBlockDrawer
    {
        public List<ConnectedBlock> ghostBlocks { get; private set; } = new List<ConnectedBlock>();
        private Prefabs objectPrefab;

        GameController gameController
        {
            get { return GameController.Instance; }
        }
        
        public GhostBlockDrawer(Prefabs objectPrefab)
        {
            this.objectPrefab = objectPrefab;
        }

        public void setPrefab(Prefabs prefab)
        {
            this.objectPrefab = prefab;
        }
        
        public void draw(ConnectedBlockBuilder.BlockDrawer blockDrawer)
        {
            // The old list is kept because a new list replaces ghostBlocks. Removing the reused
            // ghosts from it leaves only the stale ones.
            List<ConnectedBlock> oldGhostBlocks = ghostBlocks;

            blockDrawer.draw(drawGhostBlocks);

            // copy ghost blocks from blockDrawer
            ghostBlocks = new List<ConnectedBlock>(blockDrawer.drawnBlocks);

            // destroy paths without ghosts
            foreach (ConnectedBlock ghost in ghostBlocks)
            {
                oldGhostBlocks.Remove(ghost);
            }

            foreach (ConnectedBlock oldGhostBlock in oldGhostBlocks)
            {
                if (oldGhostBlock != null)
                {
                    oldGhostBlock.Kill();
                }
            }
        }


        /// <summary>
        /// Normalizes the tile before lookup: no direction means flat, a negative slope moves the
        /// block down by its height, and flat blocks face +z. canBuild is always returned as a
        /// fresh default value.
        /// </summary>
        ConnectedBlock drawGhostBlocks(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
        {
            canBuild = new BuildableObject.CanBuild();

            if (slopeDirection == Vector3.zero)
            {
                slopeHeight = 0;
            }

            if (slopeHeight < 0)
            {
                position.y += slopeHeight;
            }

            if (slopeHeight == 0)
            {
                slopeDirection = Vector3.forward;
            }

            // Reuse depends on ghosts being found in the park's ghost block data at this position.
            ConnectedBlock block = gameController.park.ghostBlockData.getBlock(position) as ConnectedBlock;

            ConnectedBlock result = null;
            bool foundExisting = false;
            if (block != null)
            {
                // Reuse needs an exact match of slope height and forward vector.
                if (block.slopeHeight == slopeHeight && block.transform.forward == slopeDirection)
                {
                    result = block;
                    foundExisting = true;
                }
            }

            if (result == null)
            {
                result = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ConnectedBlock>(objectPrefab, position, Quaternion.identity);
                onNewGhostInstantiated(result);
                result.dontRegisterBlock = false;
            }

            result.canBeRefunded = false;
            result.dontSerialize = true;
            result.isPreview = true;

            result.setSlopeHeight(slopeHeight);
            result.transform.forward = slopeDirection;

            if (!foundExisting)
            {
                // New ghosts are placed, attached to the ghost block data, initialized and then
                // raised 0.001 units.
                result.transform.position = position;
                result.blockData = gameController.park.ghostBlockData;
                result.Initialize();
                result.transform.Translate(0, 0.001f, 0);
            }

            // onPositionedForPreview runs for every new ghost and for the second-to-last tile of
            // each redraw; for a run of 5, that is index 3.
            if (!foundExisting || i == length - 2)
            {
                result.onPositionedForPreview();
            }

            return result;
        }

        protected virtual void onNewGhostInstantiated(BuildableObject builableObjectInstance)
        {
            (builableObjectInstance as ConnectedBlock).blockData = gameController.park.ghostBlockData;
            (builableObjectInstance as ConnectedBlock).dontRegisterBlock = true;
        }

        /// <summary>
        /// Kills the current ghosts without clearing the list; the next draw removes dead entries
        /// as stale ones.
        /// </summary>
        public void cleanup()
        {
            foreach (ConnectedBlock ghostBlock in ghostBlocks)
            {
                if (ghostBlock != null)
                {
                    ghostBlock.Kill();
                }
            }
        }
    }
}
