/*
 * Lets the player pick objects either one at a time with the mouse or by dragging out a
 * three-dimensional box. The picked objects are kept in a duplicate-free list, with an event
 * raised on each add and remove. Each tick runs the handler for the current mode: individual mode
 * highlights and names the hovered object, while box mode places a start cell, drags the flat
 * footprint, then drags the height before casting the box. Every pick passes the optional filter
 * and is mapped to its root object for the current selection type.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class ObjectSelectionTool : AbstractMouseTool, IMouseToolTicked
{
    /// <summary>
    /// When true, removing the tool clears the selection and fires a remove event for each object.
    /// </summary>
    public bool deselectOnRemove = true;

    public delegate bool ObjectFilter(SerializedMonoBehaviour selectedObject);

    /// <summary>
    /// A null filter accepts every object; when set, objects it rejects are neither highlighted nor
    /// added nor removed.
    /// </summary>
    public ObjectFilter objectFilter;

    /// <summary>
    /// Holds each object at most once, in the order added; changed only through the add/remove
    /// helpers and deselectAll.
    /// </summary>
    private List<SerializedMonoBehaviour> selectedObjects = new List<SerializedMonoBehaviour>();

    private Mode mode = Mode.SELECTION_INDIVIDUAL;

    /// <summary>
    /// Box mode advances PLACE_START, DRAG_FLAT, DRAG_HEIGHT and back to PLACE_START, either on the
    /// final release or on escape.
    /// </summary>
    private RectangleSelectionState rectangleSelectionState = RectangleSelectionState.PLACE_START;

    // individual variables for rectangle mode
    private GameObject selectionMarker;
    private GameObject selectionCube;
    private WireCube selectionOutline;

    /// <summary>
    /// Tile-rounded hit under the mouse when pressed in PLACE_START; the drag begins from here once
    /// the cursor reaches a different tile.
    /// </summary>
    private Vector3 rectangleSelectionPlaceStartDragMouseDown;
    private Vector3 mouseDownWorldPosition;
    private Vector3 currentMouseWorldPosition;
    private bool mouseDown;
    /// <summary>
    /// While true, vertical mouse movement drives a height offset instead of moving the cursor
    /// position.
    /// </summary>
    private bool changeHeight;
    private Vector3 changeHeightStartWorldPosition;
    /// <summary>
    /// Vertical offset added to the start corner; it is kept after a selection finishes, so the
    /// next box starts at the same raised or lowered height.
    /// </summary>
    private Vector3 startPositionOffset;
    /// <summary>
    /// Vertical offset applied during DRAG_HEIGHT; reset to zero when the box is committed or
    /// escaped.
    /// </summary>
    private Vector3 endPositionOffset;
    private BuilderHeightMarker heightMarkerStart;
    private BuilderHeightMarker heightMarkerEnd;
    /// <summary>
    /// Together with changeHeightStartTime this tells a quick tap of the height key from a hold
    /// that moved the height.
    /// </summary>
    private bool didChangeHeight;
    private float changeHeightStartTime;

    public enum Mode
    {
        SELECTION_INDIVIDUAL,
        SELECTION_BOX,
    }

    private enum RectangleSelectionState
    {
        PLACE_START,
        DRAG_FLAT,
        DRAG_HEIGHT,
    }

    private void handleRectangleObjectSelection()
    {
        // Computed once and reused by the commit check at the end, so a press or release over UI
        // neither starts nor finishes a box.
        bool insideBounds = UIUtility.isMouseUsable();

        if (insideBounds)
        {
            // Either button starts a box; which one is released decides at commit whether hits are
            // added or removed.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                mouseDown = true;

                if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
                {
                    BuilderMousePositionInfo rayInfo = getHitInfo(Input.mousePosition);

                    if (rayInfo.hitSomething)
                    {
                        // Rounded so small jitter within the pressed tile does not count as a
                        // drag.
                        rectangleSelectionPlaceStartDragMouseDown = rayInfo.hitPosition.RoundToTile();
                    }
                }
            }

            if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
            {
                // The height key only works before a box has started; it anchors the vertical drag
                // at the hit point minus the current offset, so the existing height is the base.
                if (InputManager.getKeyDown("BuildingChangeHeight"))
                {
                    changeHeight = true;

                    BuilderMousePositionInfo raycastInfo = getHitInfo(Input.mousePosition);

                    if (raycastInfo.hitSomething)
                    {
                        changeHeightStartWorldPosition = raycastInfo.hitPosition - startPositionOffset;
                    }

                    didChangeHeight = false;
                    changeHeightStartTime = Time.time;
                }
                else if (InputManager.getKeyUp("BuildingChangeHeight"))
                {
                    changeHeight = false;

                    // A tap under one second that changed nothing resets the start height to zero,
                    // e.g. pressed at 3.0 s and released at 3.4 s with no change.
                    if (!didChangeHeight && Time.time - changeHeightStartTime < 1f)
                    {
                        startPositionOffset.y = 0;
                    }
                }
            }

            // Holding a button and moving to a different tile in x or z starts the box at the
            // pressed tile, so press-drag works as well as click-click.
            if (mouseDown && rectangleSelectionState == RectangleSelectionState.PLACE_START)
            {
                BuilderMousePositionInfo rayInfo = getHitInfo(Input.mousePosition);

                if (rayInfo.hitSomething)
                {
                    Vector3 nearestTile = rayInfo.hitPosition.RoundToTile();
                    if (nearestTile.x != rectangleSelectionPlaceStartDragMouseDown.x ||
                        nearestTile.z != rectangleSelectionPlaceStartDragMouseDown.z)
                    {
                        rectangleSelectionStart(rectangleSelectionPlaceStartDragMouseDown);
                    }
                }
            }

            if (mouseDown)
            {
                if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
                {
                    BuilderMousePositionInfo rayInfo = getHitInfo(Input.mousePosition);

                    if (rayInfo.hitSomething)
                    {
                        if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
                        {
                            // A click without dragging starts the box at the release point;
                            // returning skips this frame's marker update.
                            rectangleSelectionStart(rayInfo.hitPosition);
                            return;
                        }
                        else if (rectangleSelectionState == RectangleSelectionState.DRAG_FLAT)
                        {
                            // Releasing in DRAG_FLAT freezes the footprint and begins the height
                            // phase, anchored on the horizontal plane at the current top minus the
                            // end offset, so height continues from its present value.
                            rectangleSelectionState = RectangleSelectionState.DRAG_HEIGHT;
                            changeHeight = true;

                            var plane = new Plane(Vector3.up, mouseDownWorldPosition + startPositionOffset +
                                                              endPositionOffset);
                            Ray camRay = Camera.main!.ScreenPointToRay(Input.mousePosition);

                            float distanceToPlane;
                            if (plane.Raycast(camRay, out distanceToPlane))
                            {
                                changeHeightStartWorldPosition = camRay.GetPoint(distanceToPlane) - endPositionOffset;
                            }

                            return;
                        }
                    }
                }
            }
        }


        if (changeHeight)
        {
            // Converts vertical mouse travel into whole world steps: origin at screen y 300, one
            // unit spanning 40 pixels and mouse at y 385 give 85 / 40 = 2.125, rounded to height
            // 2; the 20 pixel floor keeps steps usable when a unit spans few pixels.
            const float worldStep = 1f;

            Vector3 originPos = Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition);
            float stepScreenPos = Mathf.Max(20f,
                Vector3.Distance(Camera.main.WorldToScreenPoint(changeHeightStartWorldPosition + Vector3.up * worldStep),
                    originPos));

            float newHeight = Mathf.RoundToInt((Input.mousePosition.y - originPos.y) / stepScreenPos) * worldStep;
            // Only the offset of the current phase moves; didChangeHeight records any real change
            // for the tap test.
            if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
            {
                if (!startPositionOffset.y.Equals(newHeight))
                {
                    didChangeHeight = true;
                }

                startPositionOffset.y = newHeight;
            }
            else if (rectangleSelectionState == RectangleSelectionState.DRAG_HEIGHT)
            {
                if (!endPositionOffset.y.Equals(newHeight))
                {
                    didChangeHeight = true;
                }

                endPositionOffset.y = newHeight;
            }
        }

        // Once started, the cursor is projected onto a horizontal plane at the box's current
        // height rather than the scene, so terrain does not pull the corner; in DRAG_HEIGHT only y
        // is taken, so the footprint stays fixed.
        if (rectangleSelectionState != RectangleSelectionState.PLACE_START)
        {
            var plane = new Plane(Vector3.up,
                mouseDownWorldPosition + startPositionOffset + endPositionOffset);
            Ray camRay = Camera.main!.ScreenPointToRay(Input.mousePosition);

            float distanceToPlane;
            if (plane.Raycast(camRay, out distanceToPlane))
            {
                Vector3 point = camRay.GetPoint(distanceToPlane);

                if (rectangleSelectionState == RectangleSelectionState.DRAG_HEIGHT)
                {
                    currentMouseWorldPosition.y = point.y;
                }
                else
                {
                    currentMouseWorldPosition = point;
                }
            }
        }
        else if (!changeHeight)
        {
            BuilderMousePositionInfo rayInfo = getHitInfo(Input.mousePosition);

            if (rayInfo.hitSomething)
            {
                currentMouseWorldPosition = rayInfo.hitPosition;
            }
        }

        Vector3 dragStartPos = mouseDownWorldPosition + startPositionOffset;
        Vector3 dragEndPos = currentMouseWorldPosition;
        // Before starting, both corners are the hovered cell, so the marker shows a single-cell
        // cube at the offset height.
        if (rectangleSelectionState == RectangleSelectionState.PLACE_START)
        {
            dragStartPos = currentMouseWorldPosition + startPositionOffset;
            dragEndPos = currentMouseWorldPosition + startPositionOffset;
        }

        // Corners snap to whole cells in x and z, and the tiny bias makes a value like 2.99995
        // floor to 3 rather than 2; heights snap to terrain steps.
        Vector3 start = new Vector3(Mathf.FloorToInt(dragStartPos.x + 0.0001f),
            MathUtility.roundToNearest(dragStartPos.y, LandPatch.TERRAIN_STEP_HEIGHT),
            Mathf.FloorToInt(dragStartPos.z + 0.0001f));
        Vector3 end = new Vector3(Mathf.FloorToInt(dragEndPos.x + 0.0001f),
            MathUtility.roundToNearest(dragEndPos.y, LandPatch.TERRAIN_STEP_HEIGHT),
            Mathf.FloorToInt(dragEndPos.z + 0.0001f));

        Vector3 min = Vector3.Min(start, end);
        Vector3 max = Vector3.Max(start, end);

        // Both ends are inclusive: corners (4, h, 3) and (2, h, 5) give min (2, h, 3), max (4, h,
        // 5), size (3, 1, 3) and marker center (3.5, h + 0.5, 4.5).
        var size = max - min + Vector3.one;

        var markerCenterPosition = min + (max - min) / 2f + Vector3.one / 2f;

        selectionCube.transform.localScale = size;
        selectionOutline.setSize(size);
        selectionMarker.transform.position = markerCenterPosition;

        // Height markers sit at the cell centers of the lowest and highest corners.
        heightMarkerStart.transform.position = min + new Vector3(0.5f, 0f, 0.5f);
        heightMarkerEnd.transform.position = max + new Vector3(0.5f, 0f, 0.5f);

        // The end marker is hidden when both corners are the same cell.
        heightMarkerEnd.gameObject.SetActive(min != max);

        // The release after the height phase commits the box: the state resets, the escape handler
        // is removed and the marker shrinks to one cell before the cast.
        if (insideBounds && rectangleSelectionState == RectangleSelectionState.DRAG_HEIGHT)
        {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                mouseDown = false;
                changeHeight = false;

                rectangleSelectionState = RectangleSelectionState.PLACE_START;

                EscapeHierarchy.Instance.remove(onEscapeRectangleMode);

                selectionCube.transform.localScale = Vector3.one;
                selectionOutline.setSize(Vector3.one);

                // check for all objects inside the box

                // slightly reduce the box size to avoid last row/column of things you can't see
                Bounds selectBounds = new Bounds(markerCenterPosition,
                    size - new Vector3(0.01f, 0f, 0.01f));
                {
                    // reduce box by default up height
                    var boundsMax = selectBounds.max;
                    boundsMax.y -= 0.005f;
                    selectBounds.max = boundsMax;
                }

                // Each hit is mapped up to its SerializedMonoBehaviour parent; hits without one,
                // or rejected by the filter, are skipped.
                MouseCollider.HitInfo[] hits = MouseCollisions.Instance.boxcastAll(selectBounds);

                foreach (MouseCollider.HitInfo hit in hits)
                {
                    SerializedMonoBehaviour so =
                        hit.hitObject.GetComponentInParent<SerializedMonoBehaviour>();

                    if (so == null)
                    {
                        continue;
                    }

                    if (objectFilter != null && !objectFilter(so))
                    {
                        continue;
                    }

                    // A left release adds every hit and a right release removes them; objects
                    // already present or absent are ignored by add and remove, so repeated hits
                    // fire no extra events.
                    if (Input.GetMouseButtonUp(0))
                    {
                        addSelectedObject(so.getRootObject(selectionType));
                    }
                    else
                    {
                        removeSelectedObject(so.getRootObject(selectionType));
                    }
                }


                endPositionOffset = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Moves from PLACE_START to DRAG_FLAT with the given corner and registers the escape handler;
    /// both paths back to PLACE_START remove it again.
    /// </summary>
    private void rectangleSelectionStart(Vector3 startPosition)
    {
        mouseDownWorldPosition = startPosition;
        rectangleSelectionState = RectangleSelectionState.DRAG_FLAT;

        EscapeHierarchy.Instance.push(onEscapeRectangleMode);
    }

    /// <summary>
    /// Escape cancels the box without selecting anything, keeping the start height offset.
    /// </summary>
    private void onEscapeRectangleMode()
    {
        rectangleSelectionState = RectangleSelectionState.PLACE_START;
        mouseDown = false;
        endPositionOffset = Vector3.zero;
        changeHeight = false;

        EscapeHierarchy.Instance.remove(onEscapeRectangleMode);
    }

    /// <summary>
    /// Raycasts against a fixed layer mask; the fields are overwritten per hit, so the result
    /// describes whichever hit comes last in the array, and with no hit hitSomething stays false
    /// and hitDistance float.MaxValue.
    /// </summary>
    protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        Ray camRay = Camera.main!.ScreenPointToRay(mousePosition);

        BuilderMousePositionInfo result = new BuilderMousePositionInfo
        {
            hitDistance = float.MaxValue
        };

        int layerMask = 4096;
        foreach (var hit in Physics.RaycastAll(camRay, Mathf.Infinity, layerMask))
        {
            int objectLayerMask = 1 << hit.collider.gameObject.layer;

            result.hitSomething = true;
            result.hitObject = hit.collider.gameObject;
            result.hitPosition = hit.point;
            result.hitDistance = hit.distance;
            result.hitNormal = hit.normal;
            result.hitLayerMask = objectLayerMask;
        }

        return result;
    }

    /// <summary>
    /// Dispatches to the handler for the current mode.
    /// </summary>
    public virtual void tick()
    {
        if (mode == Mode.SELECTION_INDIVIDUAL)
        {
            handleIndividualObjectSelection();
        }
        else if (mode == Mode.SELECTION_BOX)
        {
            handleRectangleObjectSelection();
        }
    }

    /// <summary>
    /// Setting the current mode again is ignored, so markers and hints are not rebuilt.
    /// </summary>
    public void setMode(Mode mode)
    {
        if (this.mode == mode)
        {
            return;
        }

        this.mode = mode;

        onChangeMode();
    }

    /// <summary>
    /// Refreshes cursor and hints; box mode reuses existing markers (reactivating them and
    /// resetting the box to one cell) or creates them under one parent, while individual mode
    /// destroys them.
    /// </summary>
    private void onChangeMode()
    {
        updateCursor();

        Parkitect.UI.HintMessages.Instance.hideAll();

        if (mode == Mode.SELECTION_BOX)
        {
            rectangleSelectionState = RectangleSelectionState.PLACE_START;

            if (selectionMarker != null)
            {
                selectionMarker.SetActive(true);

                selectionCube.transform.localScale = Vector3.one;
                selectionOutline.setSize(Vector3.one);
            }
            else
            {
                // create marker for current selection
                selectionMarker = new GameObject("SelectionMarker");
                selectionCube =
                    Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectionCubeGO);
                selectionCube.transform.parent = selectionMarker.transform;
                selectionOutline =
                    Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectionOutlineGO);
                selectionOutline.transform.parent = selectionMarker.transform;
            }

            if (heightMarkerStart != null)
            {
                heightMarkerStart.gameObject.SetActive(true);
            }
            else
            {
                heightMarkerStart =
                    Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                // Height markers step by terrain height, matching how corner heights are snapped.
                heightMarkerStart.heightChangeDelta = LandPatch.TERRAIN_STEP_HEIGHT;
                heightMarkerStart.transform.position = Vector3.zero;
                heightMarkerStart.transform.parent = selectionMarker.transform;
            }

            if (heightMarkerEnd != null)
            {
                heightMarkerEnd.gameObject.SetActive(true);
            }
            else
            {
                heightMarkerEnd =
                    Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                heightMarkerEnd.heightChangeDelta = LandPatch.TERRAIN_STEP_HEIGHT;
                heightMarkerEnd.transform.position = Vector3.zero;
                heightMarkerEnd.transform.parent = selectionMarker.transform;
            }

            Parkitect.UI.HintMessages.Instance.setVisible("ObjectSelectionBox", true);
        }
        else
        {
            cleanupModeRectangle();

            Parkitect.UI.HintMessages.Instance.setVisible("ObjectSelectionAdd", true);
            Parkitect.UI.HintMessages.Instance.setVisible("ObjectSelectionRemove", true);
        }
    }

    /// <summary>
    /// Nulls every reference after destroying it, so the next switch to box mode builds fresh
    /// markers.
    /// </summary>
    private void cleanupModeRectangle()
    {
        if (selectionMarker != null)
        {
            Object.Destroy(selectionMarker);
            selectionMarker = null;
        }

        if (heightMarkerStart != null)
        {
            Object.Destroy(heightMarkerStart.gameObject);
            heightMarkerStart = null;
        }

        if (heightMarkerEnd != null)
        {
            Object.Destroy(heightMarkerEnd.gameObject);
            heightMarkerEnd = null;
        }
    }

    private void updateCursor()
    {
        if (mode == Mode.SELECTION_INDIVIDUAL)
        {
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.ADD_OBJECT);
        }
        else if (mode == Mode.SELECTION_BOX)
        {
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.RECTANGLE_SELECTION);
        }
    }

    public delegate void OnAddedSelectedObjectHandler(SerializedMonoBehaviour selectedObject);

    public event OnAddedSelectedObjectHandler OnAddedSelectedObject;

    /// <summary>
    /// Fires OnAddedSelectedObject only when the object was not already selected.
    /// </summary>
    public void addSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (!addSelectedObjectNoEventTrigger(selectedObject))
        {
            return;
        }

        // firing event
        if (OnAddedSelectedObject != null)
        {
            OnAddedSelectedObject(selectedObject);
        }
    }

    /// <summary>
    /// Changes the list without notifying listeners; returns false for a duplicate.
    /// </summary>
    protected bool addSelectedObjectNoEventTrigger(SerializedMonoBehaviour selectedObject)
    {
        if (selectedObjects.Contains(selectedObject))
        {
            return false;
        }

        selectedObjects.Add(selectedObject);

        return true;
    }

    public delegate void OnRemovedSelectedObjectHandler(SerializedMonoBehaviour selectedObject);

    public event OnRemovedSelectedObjectHandler OnRemovedSelectedObject;

    /// <summary>
    /// Fires OnRemovedSelectedObject only if the object was actually in the list.
    /// </summary>
    public void removeSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (!removeSelectedObjectNoEventTrigger(selectedObject))
        {
            return;
        }

        // firing event
        if (OnRemovedSelectedObject != null)
        {
            OnRemovedSelectedObject(selectedObject);
        }
    }

    protected bool removeSelectedObjectNoEventTrigger(SerializedMonoBehaviour selectedObject)
    {
        return selectedObjects.Remove(selectedObject);
    }

    /// <summary>
    /// Clears before notifying, so handlers already see an empty selection; iterating a copy keeps
    /// the loop valid if a handler changes the selection.
    /// </summary>
    public void deselectAll()
    {
        var selectedList = new List<SerializedMonoBehaviour>(selectedObjects);

        selectedObjects.Clear();

        if (OnRemovedSelectedObject != null)
        {
            // firing evnet for every object
            foreach (SerializedMonoBehaviour so in selectedList)
            {
                OnRemovedSelectedObject(so);
            }
        }
    }

    /// <summary>
    /// Read-only wrapper over the live list: it reflects later changes but cannot modify them.
    /// </summary>
    public IList<SerializedMonoBehaviour> getSelectedObjects()
    {
        return selectedObjects.AsReadOnly();
    }

    public bool isSelected(SerializedMonoBehaviour selectableObject)
    {
        return selectedObjects.Contains(selectableObject);
    }

    /// <summary>
    /// Re-runs the mode setup, which rebuilds or reshows markers and hints, and drops any stale
    /// button state.
    /// </summary>
    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();

        onChangeMode();

        mouseDown = false;
    }

    /// <summary>
    /// Disabling only hides markers so re-enabling can reuse them, and drops the hover highlight.
    /// </summary>
    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();

        ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);

        if (selectionMarker != null)
        {
            selectionMarker.SetActive(false);
        }

        if (heightMarkerStart != null)
        {
            heightMarkerStart.gameObject.SetActive(false);
        }

        if (heightMarkerEnd != null)
        {
            heightMarkerEnd.gameObject.SetActive(false);
        }

        Parkitect.UI.HintMessages.Instance.hideAll();

        highlightHandle?.remove();
        highlightHandle = null;
    }

    /// <summary>
    /// Removal destroys the markers and, if deselectOnRemove is set, empties the selection with
    /// events.
    /// </summary>
    public override void onMouseToolRemove()
    {
        base.onMouseToolRemove();

        if (deselectOnRemove)
        {
            deselectAll();
        }

        cleanupModeRectangle();
    }

    public override bool canEscapeMouseTool()
    {
        return true;
    }

    protected SelectionType selectionType = SelectionType.Blueprints;

    public enum SelectionType
    {
        Blueprints,
        Bulldozing
    }

    public override GameController.GameFeature getDisallowedFeatures()
    {
        return GameController.GameFeature.Picking | GameController.GameFeature.Delete |
               GameController.GameFeature.DragDelete;
    }

    /// <summary>
    /// Countdown in unscaled seconds, so the hover check runs at most every 0.05 s even when game
    /// time is paused or scaled.
    /// </summary>
    private float updateTooltipTimeout = 0;
    private SerializedMonoBehaviour lastTooltipObject;

    /// <summary>
    /// Current hover highlight and the object whose OnKilled event is subscribed for it.
    /// </summary>
    private HighlightOverlayController.HighlightHandle highlightHandle;
    private SerializedMonoBehaviour previousHighlightedObject;

    private void handleIndividualObjectSelection()
    {
        // Release is checked before the usable-mouse test, so mouseDown ends even when the button
        // is let go over UI.
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
        {
            mouseDown = false;
        }

        if (UIUtility.isMouseUsable())
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                mouseDown = true;
            }
        }

        updateTooltipTimeout -= Time.unscaledDeltaTime;
        // While no button is held, the hover object is refreshed every 0.05 s; the tooltip lasts
        // 0.05 × 1.1 = 0.055 s, slightly past the interval, so it does not flicker between
        // refreshes.
        if (!mouseDown && updateTooltipTimeout <= 0)
        {
            updateTooltipTimeout = 0.05f;
            var result = Utility.getObjectBelowMouse<SerializedMonoBehaviour>().hitObject as SerializedMonoBehaviour;
            // highlighting
            if (result == null
                || objectFilter != null && !objectFilter(result)
                || selectedObjects.Contains(result))
            {
                highlightHandle?.remove();
                highlightHandle = null;

                if (previousHighlightedObject != null)
                {
                    previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
                }

                previousHighlightedObject = null;
            }
            else
            {
                Parkitect.UI.UITooltipController.Instance.showTooltip(getTooltipText(result), true,
                    updateTooltipTimeout * 1.1f, new Vector2(25, -25));

                // if we are still hovering over the same object we don't have to create a new handle
                if (lastTooltipObject == result)
                {
                    lastTooltipObject = result;
                    return;
                }


                //change previous highlighted object
                if (previousHighlightedObject != null)
                {
                    previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
                }

                // Swapping the highlight moves the OnKilled subscription to the new object so the
                // highlight goes away if it dies.
                highlightHandle?.remove();
                highlightHandle = HighlightOverlayController.Instance.add(findHighlightedRenderers(result));
                result.OnKilled += onHighlightedObjectKilled;
                previousHighlightedObject = result;
            }

            lastTooltipObject = result;
            return;
        }
        else if (!mouseDown)
        {
            return;
        }

        // While a button is held, every frame acts on the object under the cursor, so dragging
        // paints the selection; left adds, right removes, and left wins if both are held.
        bool addToSelection = Input.GetMouseButton(0);
        bool removeFromSelection = Input.GetMouseButton(1);

        if (!addToSelection && !removeFromSelection)
        {
            return;
        }

        SerializedMonoBehaviour obj = Utility.getObjectBelowMouse<SerializedMonoBehaviour>().hitObject as SerializedMonoBehaviour;
        if (obj == null)
        {
            return;
        }

        if (objectFilter != null && !objectFilter(obj))
        {
            return;
        }

        if (addToSelection)
        {
            addSelectedObject(obj.getRootObject(selectionType));
        }
        else
        {
            removeSelectedObject(obj.getRootObject(selectionType));
        }

        // After a change the highlight is cleared and lastTooltipObject reset, so the next hover
        // builds a new highlight.
        highlightHandle?.remove();
        highlightHandle = null;

        if (previousHighlightedObject != null)
        {
            previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
        }

        previousHighlightedObject = null;
        lastTooltipObject = null;
    }

    /// <summary>
    /// Returns the rendererers which should be highlighted for this object.
    /// </summary>
    protected virtual List<Renderer> findHighlightedRenderers(SerializedMonoBehaviour smb)
    {
        return smb.getRenderersToHighlight();
    }

    /// <summary>
    /// Tooltip text is the object's name; subclasses may override.
    /// </summary>
    protected virtual string getTooltipText(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        return serializedMonoBehaviour.getName();
    }

    /// <summary>
    /// Removes the highlight when the highlighted object is killed.
    /// </summary>
    private void onHighlightedObjectKilled(SerializedMonoBehaviour smb)
    {
        previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
        highlightHandle?.remove();
        highlightHandle = null;
    }
}
