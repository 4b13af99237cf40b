/*
 * Places rows of wall or fence pieces on tile edges. While the mouse is up, a single ghost follows
 * the cursor, snapped to the nearest of four tile sides. On mouse down that ghost is hidden, and
 * updateDragGhost fills a row of pooled preview walls along the tiles from the drag start to the
 * current end. generateBuildCommands repeats the same tile walk to gather every edge position into
 * one FenceBuildCommand. isAnchoredToTerrain is decided each frame while the mouse is up, stays
 * fixed during a drag, and chooses between terrain-following and grid-rounded heights.
 */
using System.Collections.Generic;
using UnityEngine;

public class FenceBuilder : Builder
{
    /// <summary>
    /// Pool of preview walls reused across drags. It grows only when a row is longer than any
    /// earlier one, and releaseData empties it.
    /// </summary>
    private List<SerializedMonoBehaviour> dragGhostObjectInstances = new List<SerializedMonoBehaviour>();

    private Vector3 currentEndDragWorldPosition;

    private GameObject dragGhost;
    /// <summary>
    /// Cleared and refilled on each generateBuildCommands call.
    /// </summary>
    private List<Vector3> positions = new List<Vector3>();

    private GameObject gridCellProjector;

    private bool isAnchoredToTerrain = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        multiObjectBuildType = MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS;

        onlyBuildOne = false;
        acceleration = 0.9f;
        drag = 0.05f;
        clickDragThreshold = 0;

        // Creates a grid cell projector each time the tool is enabled. It is parented to the
        // builder and moved to the cursor hit in Update.
        gridCellProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
        gridCellProjector.transform.parent = transform;
        gridCellProjector.transform.localPosition = new Vector3(0, 1f, 0);
    }

    protected override float getHeightChangeDelta()
    {
        return (builtObjectGO as Wall).heightChangeDelta;
    }

    protected override float getDefaultRoundToHeight()
    {
        return 0.25f;
    }

    protected override void Update()
    {
        base.Update();
        if (!gameController.isActiveMouseTool(this))
        {
            return;
        }
        
        if (!mouseDown)
        {
            var lp = gameController.park.getTerrain(ghostPos);
            if (lp != null && !useFixedGhostHeight)
            {
                float y = lp.getPoint(ghostPos).y;
                // The ghost counts as anchored when it sits within 0.1 units of the terrain
                // surface. With a fixed ghost height or no terrain under it, it is not anchored.
                isAnchoredToTerrain = Mathf.Abs(ghostPos.y - y) < 0.1f;
            }
            else
            {
                isAnchoredToTerrain = false;
            }
        }

        gridCellProjector.transform.position = currentMousePositionInfo.hitPosition;
    }

    protected override void onMouseDownChanged()
    {
        base.onMouseDownChanged();

        if (mouseDown)
        {
            // The drag starts at the ghost's position, so the first preview row is a single tile.
            // On release the pooled previews are hidden and a fresh single ghost is created.
            currentEndDragWorldPosition = ghostPos;
            updateDragGhost();
            ghost.SetActive(false);
        }
        else
        {
            foreach (var deco in dragGhostObjectInstances)
            {
                deco.gameObject.SetActive(false);
            }

            instantiateGhost();
        }
    }

    protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
    {
        // Recomputes only when the cursor reaches a different terrain patch than the current drag
        // end. Two off-terrain positions compare equal, so null to null does nothing.
        var last = gameController.park.getTerrain(worldPosition);
        if(last == gameController.park.getTerrain(currentEndDragWorldPosition))
            return;
        
        currentEndDragWorldPosition = worldPosition;
        updateDragGhost();
    }

    private void updateDragGhost()
    {
        LandPatch start = gameController.park.getTerrain(mouseDownWorldPosition);
        LandPatch end = gameController.park.getTerrain(currentEndDragWorldPosition);

        // No preview is built while either end of the drag is off the terrain.
        if (start == null || end == null)
        {
            return;
        }

        if (dragGhost == null)
        {
            dragGhost = new GameObject("DragGhost");
        }

        foreach (var deco in dragGhostObjectInstances)
        {
            deco.gameObject.SetActive(false);
        }

        // actualBuiltObjects is refilled from the walls placed below.
        actualBuiltObjects.Clear();

        

        // The side chosen at the drag start sets both the wall orientation and the walk axis. If
        // that side's forward has an x component the walk runs along z, otherwise along x, so the
        // walls line up edge to edge.
        int index = getClosestAttachmentPointIndex(buildStartWorldHitPosition);

        var iterator = new TileIterator();
        iterator.startWorldPos = buildStartWorldHitPosition;
        iterator.endWorldPos = currentEndDragWorldPosition;
        
        if (useFixedGhostHeight)
        {
            iterator.startWorldPos.y = fixedGhostHeight;
            iterator.endWorldPos.y = fixedGhostHeight;
        }
        
        if (LandPatch.attachmentForwards[index].x != 0)
        {
            iterator.direction = Vector3.forward;
        }
        else
        {
            iterator.direction = Vector3.right;
        }

        int objectIndex = 0;
        foreach (var tilePosition in iterator.getNextTilePosition())
        {
            // Extra instances are kept inactive, on layer 0, marked as preview, and are neither
            // refundable nor serialized.
            if (objectIndex >= dragGhostObjectInstances.Count)
            {
                BuildableObject decoInstance = Instantiate(builtObjectGO);
                decoInstance.gameObject.SetActive(false);
                decoInstance.transform.parent = dragGhost.transform;
                decoInstance.gameObject.layer = 0;
                decoInstance.canBeRefunded = false;
                decoInstance.dontSerialize = true;
                decoInstance.isPreview = true;
                decoInstance.Initialize();
                applyCustomGhostProperties(decoInstance);
                dragGhostObjectInstances.Add(decoInstance);
            }

            LandPatch lp = gameController.park.getTerrain(tilePosition);
            Wall wall = dragGhostObjectInstances[objectIndex].GetComponent<Wall>();
            // Anchored rows place each edge point on the terrain surface; otherwise the
            // grid-rounded attachment height is used.
            if (isAnchoredToTerrain)
            {
                wall.transform.position = lp.getPoint(getAttachmentPosition(tilePosition, index));
            }
            else
            {
                wall.transform.position = getAttachmentPosition(tilePosition, index);
            }

            

            wall.transform.forward = LandPatch.attachmentForwards[index];
            wall.onPositionedForPreview();

            wall.gameObject.SetActive(true);
            ghostChanged = true;

            actualBuiltObjects.Add(wall);
            objectIndex++;
        }

        updatePriceTag();
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
    {
        BuilderMousePositionInfo hit = base.getHitInfo(mousePosition, layerMask);

        
        // For hits on layer 9 that carry a Block, the point is clamped inside the block's own
        // tile. The clamp stops 0.001 short of the next tile so flooring stays in this one. The
        // height comes from the center of the nearest block side.
        if (hit.hitLayerMask == (1 << 9))
        {
            Block block = hit.hitObject.GetComponent<Block>();
            if (block != null)
            {
                hit.hitPosition.x = Mathf.Clamp(hit.hitPosition.x, block.tilePosition.x,
                    block.tilePosition.x + 1 - 0.001f);
                hit.hitPosition.z = Mathf.Clamp(hit.hitPosition.z, block.tilePosition.z,
                    block.tilePosition.z + 1 - 0.001f);

                hit.hitPosition.y = block.getSideCenterPosition(getClosestAttachmentPointIndex(hit.hitPosition)).y;
            }
        }

        return hit;
    }

    /// <summary>
    /// Returns the midpoint of one of the four tile sides. When anchored and within 0.1 of the
    /// terrain, it uses the patch's own side center. Otherwise it uses the tile center at the
    /// rounded height plus half a unit along the side's direction, and the 0.0001 keeps values just
    /// below an integer in the right tile. For example, x 3.7, z 5.2 with a direction of (1,0,0)
    /// gives x 4.0, z 5.5.
    /// </summary>
    private Vector3 getAttachmentPosition(Vector3 position, int index)
    {
        LandPatch lp = gameController.park.getTerrain(position);
        if (lp != null && !useFixedGhostHeight && isAnchoredToTerrain)
        {
            float y = lp.getPoint(position).y;
            if (Mathf.Abs(position.y - y) < 0.1f)
            {
                return lp.getSideCenterPosition(index);
            }
        }

        return new Vector3(Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, getRoundedHeight(position.y),
                Mathf.FloorToInt(position.z + 0.0001f) + 0.5f) +
               LandPatch.attachmentDirections[index] * 0.5f;
    }

    private int getClosestAttachmentPointIndex(Vector3 position)
    {
        int index = 0;
        float closestDistance = float.MaxValue;

        // Checks all four sides; on equal distance the lower index is kept.
        for (int i = 0; i < 4; i++)
        {
            float distance = Vector3.Distance(position, getAttachmentPosition(position, i));
            if (distance < closestDistance)
            {
                closestDistance = distance;
                index = i;
            }
        }

        return index;
    }

    protected override void onGhostPositionOrRotationChanged()
    {
        Wall wall = ghost.GetComponentInChildren<Wall>();

        // The wall is moved to the ghost pose only for the onPositionedForPreview call and then
        // put back, so the hook sees the target pose while the wall's transform ends unchanged.
        Vector3 oldPos = wall.transform.position;
        Quaternion oldRot = wall.transform.rotation;

        wall.transform.position = ghostPos;
        wall.transform.rotation = rotation;
        wall.onPositionedForPreview();

        wall.transform.position = oldPos;
        wall.transform.rotation = oldRot;
    }

    protected override Vector3 getAutoRotation()
    {
        int index = getClosestAttachmentPointIndex(currentMousePositionInfo.hitPosition);

        // Auto-rotation points the wall along the forward of the side nearest the cursor.
        return LandPatch.attachmentForwards[index];
    }

    protected override bool autoRotateEvenIfBuildingIsImpossible()
    {
        return true;
    }

    protected override void releaseData()
    {
        base.releaseData();

        if (dragGhost != null)
        {
            Destroy(dragGhost);
        }

        // Destroys the pooled entries and empties the list, so the next drag creates new
        // instances.
        for (int i = dragGhostObjectInstances.Count - 1; i >= 0; i--)
        {
            Destroy(dragGhostObjectInstances[i]);
        }

        dragGhostObjectInstances.Clear();
    }

    protected override void onEscapeBuilding()
    {
        base.onEscapeBuilding();
        // A fresh single ghost replaces the drag preview when building is escaped.
        instantiateGhost();
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        int index = getClosestAttachmentPointIndex(position);

        return getAttachmentPosition(position, index);
    }

    protected override float getGhostOffsetY()
    {
        return 0;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override void instantiateBuildIndicator()
    {
        //fence has no build indicator
    }

    protected override void instantiateNoBuildIndicator()
    {
        //fence has no no_build indicator
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        int index = getClosestAttachmentPointIndex(buildStartWorldHitPosition);

        var iterator = new TileIterator();
        iterator.startWorldPos = buildStartWorldHitPosition;
        iterator.endWorldPos = currentEndDragWorldPosition;
        
        if (useFixedGhostHeight)
        {
            iterator.startWorldPos.y = fixedGhostHeight;
            iterator.endWorldPos.y = fixedGhostHeight;
        }
        
        if (LandPatch.attachmentForwards[index].x != 0)
        {
            iterator.direction = Vector3.forward;
        }
        else
        {
            iterator.direction = Vector3.right;
        }

        positions.Clear();
        foreach (Vector3 tilePosition in iterator.getNextTilePosition())
        {
            Vector3 attachmentPosition = tilePosition;
            LandPatch lp = gameController.park.getTerrain(tilePosition);
            if (isAnchoredToTerrain && lp != null)
            {
                attachmentPosition = lp.getPoint(getAttachmentPosition(tilePosition, index));
            }
            else
            {
                attachmentPosition = getAttachmentPosition(tilePosition, index);
            }

            positions.Add(attachmentPosition);
        }

        // Colors are sent only when the object has CustomColors. Its current colors are used
        // unless stored custom colors exist, which then replace them.
        Color[] colors = null;

        CustomColors customColors;
        if (builtObjectGO.TryGetComponent(out customColors))
        {
            colors = customColors.getColors();
            
            Color[] tempColors;
            if (tryGetStoredCustomColors(builtObjectGO, out tempColors))
            {
                colors = tempColors;
            }
        }

        yield return new FenceBuildCommand(builtObjectGO.getReferenceName(), positions,
            LandPatch.attachmentForwards[index], colors);
    }
}
