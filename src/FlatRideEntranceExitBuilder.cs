/*
 * Interactive placement tool for a flat ride's entrance or exit block, with height and rotation
 * left to the tool. The mouse is projected onto a horizontal plane at the ride's height, unless
 * the ride has several station controllers and the normal hit lies next to one of its platforms.
 * Placement is valid only beside a FlatRidePlatform whose station belongs to this ride. The facing
 * comes from the side of the ride's bounds the ghost is on, and one
 * FlatRideEntranceExitBuildCommand carrying the ride is generated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlatRideEntranceExitBuilder : BlockBuilder
{
    [System.NonSerialized]
    public FlatRide flatRide;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Runs after base.OnEnable so it overrides the base setting; the ghost is not pushed out
        // of the terrain.
        pushOutOfTerrain = false;
    }
    
    protected override void Start()
    {
        base.Start();

        // Rides that need the underground view switch the park into underground mode as soon as
        // the builder starts.
        if (flatRide.needsUndergroundViewEnabled())
        {
            gameController.park.forceEnableUndergroundMode();
        }
    }

    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool forceUseHeightMarker()
    {
        return true;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        // With one station controller, or when the normal hit is not next to one of this ride's
        // station blocks, control falls through to the plane projection below.
        if (flatRide.getStationControllersCount() > 1)
        {
            BuilderMousePositionInfo mousePositionInfo = base.getHitInfo(mousePosition);
            Vector3 buildPosition = makeValidBuildPosition(mousePositionInfo.hitPosition);

            if (mousePositionInfo.hitSomething && isNextToStationBlock(buildPosition))
            {
                return mousePositionInfo;    
            }   
        }
        
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        BuilderMousePositionInfo info = new BuilderMousePositionInfo();
        Plane plane = new Plane(Vector3.up, flatRide.transform.position);
        float distance;
        // If the ray never meets the plane, hitSomething keeps its default and the returned info
        // reports no hit.
        if (plane.Raycast(ray, out distance))
        {
            info.hitSomething = true;
            info.hitPosition = ray.GetPoint(distance);
        }

        return info;
    }

    protected override BuildableObject.CanBuild canBuildAt(MultiObjectBuildType multiObjectBuildType, bool updateMaterials = false)
    {
        BuildableObject.CanBuild canBuild = base.canBuildAt(multiObjectBuildType, updateMaterials);
        
        if (!canBuild.result)
        {
            return canBuild;
        }

        // Reached only after the base check passed; adjacency to one of this ride's station blocks
        // then decides.
        if (isNextToStationBlock(ghostPos))
        {
            return canBuild;    
        }

        canBuild.result = false;
        canBuild.message = I18N.GetString("This has to be placed next to {0}.",flatRide.getCustomizedName());
        return canBuild;
    }

    private bool isNextToStationBlock(Vector3 atPosition)
    {
        List<BlockNeighbour> neighbours = ghost.GetComponentInChildren<Block>().findAdjacent(atPosition, gameController.park.blockData);
        
        foreach (BlockNeighbour neighbour in neighbours)
        {
            // A platform counts only when its station controller's attraction is this exact ride,
            // so a platform belonging to a neighbouring ride is not enough.
            if (neighbour.block is FlatRidePlatform && ((FlatRidePlatform) neighbour.block).getStationController().getAttraction() == flatRide)
            {
                return true;
            }
        }

        return false;
    }
    
    protected override Vector3 getAutoRotation()
    {
        Vector3 bottomLeft = flatRide.getBottomLeft();
        Vector3 topRight = flatRide.getTopRight();
        
        // Inside the ride's z-span the ghost faces away along x, and inside its x-span it faces
        // away along z. With bottomLeft (0,0,0), topRight (4,0,4) and the ghost at x=-1, z=2, the
        // result is Vector3.left.
        if (ghostPos.z <= topRight.z && ghostPos.z >= bottomLeft.z)
        {
            if (ghostPos.x < bottomLeft.x)
            {
                return Vector3.left;
            } 
            if (ghostPos.x > topRight.x)
            {
                return Vector3.right;
            }    
        }

        if (ghostPos.x >= bottomLeft.x && ghostPos.x <= topRight.x)
        {
            if (ghostPos.z > topRight.z)
            {
                return Vector3.forward;
            }
            if (ghostPos.z < bottomLeft.z)
            {
                return Vector3.back;
            }    
        }
        
        // Diagonal positions outside both spans keep the current forward.
        return forward;
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new FlatRideEntranceExitBuildCommand(flatRide, builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
    }
}
