/*
 * Placement tool for objects attached to path edges. The mouse position snaps to the nearest
 * attachment point of the path block under it when that point is within one unit, and any
 * unsnapped position is rejected. Holding BuildingChangeHeight turns on multi-build: the ghost
 * becomes a container holding one preview per attachment point of the path under the mouse,
 * rebuilt when that path changes, and one command is generated per point. Otherwise a single
 * command targets the snapped point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathAttachmentBuilder : Builder
{
    /// <summary>
    /// Maximum world distance between the mouse position and an attachment point for snapping to
    /// happen.
    /// </summary>
    private const float snapToDistance = 1f;

    private Path.PathAttachmentPoint pathAttachmentPoint;
    private bool snappedToAttachmentPoint;
    private bool multiBuild;
    private Path pathBeneathMouse;
    private Path pathBeneathMouseUsedByGhost;
    private PathAttachment pathAttachment;

    public GameObject buildIndicatorGO;

    protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
    {
        return; //doing nothing here because we dont want to drag any paths but need to stop base implementation from executing
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Runs after base.OnEnable, so these values replace the base defaults for this tool.
        onlyBuildOne = false;
        clickDragThreshold = 0;
        acceleration = 0.6f;
        drag = 0.1f;
    }

    protected override void instantiateBuildableObjectPreview()
    {
        // Single mode, or multi-build before any path was found, falls back to the normal single
        // ghost.
        if (!multiBuild || pathBeneathMouse == null)
        {
            base.instantiateBuildableObjectPreview();
            return;
        }

        // Remembered so onGhostPositionOrRotationChanged can tell when the mouse has moved to
        // another path and the previews need rebuilding.
        pathBeneathMouseUsedByGhost = pathBeneathMouse;

        Vector3 oldGhostPos = Vector3.zero;
        if (ghost != null)
        {
            oldGhostPos = ghost.transform.position;
        }
        
        // The container keeps the old ghost position and faces world forward; each child sets its
        // own facing and local offset for its side.
        ghost = new GameObject("GhostB");
        ghost.transform.position = oldGhostPos;
        forward = Vector3.forward;
        rotation = Quaternion.LookRotation(forward);
        ghost.transform.rotation = rotation;
        ghostForwardRotation = rotation;
        
        foreach (Path.PathAttachmentPoint pathAttachmentPoint in pathBeneathMouse.getAttachmentPoints(pathAttachment))
        {
            BuildableObject instance = Instantiate(builtObjectGO);
            instance.transform.parent = ghost.transform;
            // Each preview faces its side's outward direction on the path, multiplied by the
            // attachment's facing factor, as the real build does.
            instance.transform.forward = pathBeneathMouse.getAttachmentForward(pathAttachmentPoint.side) * pathAttachment.getFacingDirection();
            instance.transform.localPosition = pathBeneathMouse.getAttachmentLocalPosition(pathAttachmentPoint.side);
            // Previews are marked as non-refundable, unserialized preview objects and are
            // collected in actualBuiltObjects.
            instance.gameObject.layer = 0;
            instance.canBeRefunded = false;
            instance.dontSerialize = true;
            instance.isPreview = true;
            applyCustomGhostProperties(instance);
            instance.Initialize();
            actualBuiltObjects.Add(instance);
        }

        ghostChanged = true;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        
        pathAttachment = buildableObjectInstance as PathAttachment;
    }

    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override void Update()
    {
        if (!gameController.isActiveMouseTool(this))
        {
            return;
        }
        
        // Pressing the key enters multi-build and releasing it leaves; both rebuild the ghost
        // immediately so the preview matches the mode.
        if (InputManager.getKeyDown("BuildingChangeHeight"))
        {
            multiBuild = true;
            instantiateGhost();
        }
        else if (InputManager.getKeyUp("BuildingChangeHeight"))
        {
            multiBuild = false;
            instantiateGhost();
        }
        
        // Draws the snapped point's outward direction in the Scene view only; placement does not
        // depend on it.
        if (pathAttachmentPoint.path != null)
            Debug.DrawLine(pathAttachmentPoint.path.centerPosition,
                pathAttachmentPoint.path.centerPosition + pathAttachmentPoint.path.getAttachmentForward(pathAttachmentPoint.side));
        
        base.Update();
    }

    protected override void onGhostPositionOrRotationChanged()
    {
        base.onGhostPositionOrRotationChanged();

        // Previews are rebuilt only when the path under the mouse differs from the one they were
        // built for.
        if (multiBuild && pathBeneathMouseUsedByGhost != pathBeneathMouse)
        {
            instantiateGhost();
        }
    }

    protected override void instantiateBuildIndicator()
    {
        // Only PathTextSign gets a build indicator, and no object gets a no-build indicator.
        if (builtObjectGO is PathTextSign)
        {
            buildIndicator = Instantiate(buildIndicatorGO);
            buildIndicator.transform.parent = transform;
        }
    }

    protected override void instantiateNoBuildIndicator()
    {
    }

    protected override BuildableObject.CanBuild canBuildAt(MultiObjectBuildType multiObjectBuildType, bool updateMaterials = false)
    {
        BuildableObject.CanBuild canBuild = base.canBuildAt(multiObjectBuildType, updateMaterials);
        
        if (!canBuild.result)
        {
            return canBuild;
        }
        
        // A position the base accepts is still rejected unless makeValidBuildPosition snapped it
        // to an attachment point.
        if (!snappedToAttachmentPoint)
        {
            canBuild.result = false;
            canBuild.message = I18N.GetString("This has to be placed on the edge of a path.");
            return canBuild;
        }

        return canBuild;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {   
        Block block = gameController.park.blockData.getBlock(position);                             
        // 100 works as a large starting value. With points at distances 0.4 and 1.3, 0.4 is kept
        // and snaps because it is below snapToDistance. With no path under the position, the value
        // stays 100 and snapping fails.
        float closestDistance = 100;
        Path.PathAttachmentPoint closestPathAttachmentPoint = new Path.PathAttachmentPoint();

        if (block != null && block is Path)
        {
            Path path = (Path)block;

            // pathBeneathMouse changes only when a path sits at a valid build position; otherwise
            // it keeps its previous value.
            if (gameController.park.isValidBuildPosition(path.centerPosition))
            {
                foreach (Path.PathAttachmentPoint pathAttachmentPoint in path.getAttachmentPoints(pathAttachment))
                {
                    float distance = (position - pathAttachmentPoint.path.getAttachmentWorldPosition(pathAttachmentPoint.side)).magnitude;

                    if (distance < closestDistance)
                    {
                        closestPathAttachmentPoint = pathAttachmentPoint;
                        closestDistance = distance;
                    }
                }
                pathBeneathMouse = path;
            }
        }

        if (closestDistance < snapToDistance)
        {
            this.pathAttachmentPoint = closestPathAttachmentPoint;
            this.snappedToAttachmentPoint = true;

            if (multiBuild)
            {
                // In multi-build the container goes to the path centre, because its children are
                // placed by local offsets from there.
                return pathAttachmentPoint.path.centerPosition;
            }
            
            return pathAttachmentPoint.path.getAttachmentWorldPosition(pathAttachmentPoint.side);
        }
        else
        {
            this.snappedToAttachmentPoint = false;
            return position;
        }
    }

    protected override Vector3 getAutoRotation()
    {
        // Multi-build fixes the container to world forward, because each child carries its own
        // facing.
        if (multiBuild)
        {
            ghost.transform.forward = Vector3.forward;
            return Vector3.forward;
        }
        
        if (snappedToAttachmentPoint)
        {
            return pathAttachmentPoint.path.getAttachmentForward(pathAttachmentPoint.side) * pathAttachment.getFacingDirection();
        }
        else
        {
            return Vector3.zero;
        }
    }

    protected override bool autoRotateEvenIfBuildingIsImpossible()
    {
        return true;
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        Color[] colors = null;
        
        Color[] customColors;
        // colors stays null unless custom colors are stored for the object, and null means no
        // colors are applied at build time.
        if (tryGetStoredCustomColors(builtObjectGO, out customColors))
        {
            colors = customColors;
        }
        
        // Uses the same condition as instantiateBuildableObjectPreview, so the commands match the
        // previews: either one for the snapped point or one per attachment point of
        // pathBeneathMouse.
        if (!multiBuild || pathBeneathMouse == null)
        {
            yield return new PathAttachmentBuildCommand(builtObjectGO.getReferenceName(), pathAttachmentPoint.path, pathAttachmentPoint.side, colors);
        }
        else
        {
            foreach (var pathAttachmentPoint in pathBeneathMouse.getAttachmentPoints(pathAttachment))
            {
                yield return new PathAttachmentBuildCommand(builtObjectGO.getReferenceName(), pathBeneathMouse, pathAttachmentPoint.side, colors);
            }
        }
    }
}
