/*
 * Lets the user drag a rectangle over the terrain to set land ownership: releasing the left button
 * marks the covered patches as owned, and releasing the right button sets them to none. Update
 * stores the screen position where a button went down. On release it casts rays from the press and
 * release positions onto layer 12, then updates every land patch in the integer x/z range between
 * the two hit points. The panel draws no controls beyond its title.
 */
using UnityEngine;

public class LandOwnershipMenu :  DebugWindow
{
    /// <summary>
    /// Screen position of the press that began the drag; Vector3.zero means no drag is in progress.
    /// </summary>
    private Vector3 mouseDown;

    protected override void drawUI()
    {
    }

    private void Update()
    {
        if (UIUtility.isMouseOverUIElement())
        {
            // Pointing at UI cancels the drag, so clicks on panels never change land.
            mouseDown = Vector3.zero;
            return;
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            mouseDown = Input.mousePosition;
        }

        if (mouseDown == Vector3.zero)
        {
            return;
        }

        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
        {
            Vector3 mouseDownVector3 = Vector3.zero;
            Vector3 mouseUpVector3 = Vector3.zero;

            RaycastHit hit;
            // Only layer 12 is hit; a ray that misses the terrain changes no land.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << 12))
            {
                mouseUpVector3 = hit.point;
            }
            else
            {
                return;
            }

            if (Physics.Raycast(Camera.main.ScreenPointToRay(mouseDown), out hit, Mathf.Infinity, 1 << 12))
            {
               mouseDownVector3 = hit.point;
            }
            else
            {
                return;
            }


            OwnershipState ownershipState = OwnershipState.NONE;
            // The released button picks the state: left gives OWNED, and right leaves NONE.
            if (Input.GetMouseButtonUp(0))
            {
                ownershipState = OwnershipState.OWNED;
            }


            // Coordinates are truncated and both bounds are inclusive; hits at x 2.7 and x 5.2
            // give x from 2 to 5.
            int xMin = (int) Mathf.Min(mouseDownVector3.x, mouseUpVector3.x);
            int xMax = (int) Mathf.Max(mouseDownVector3.x, mouseUpVector3.x);

            int zMin = (int) Mathf.Min(mouseDownVector3.z, mouseUpVector3.z);
            int zMax = (int) Mathf.Max(mouseDownVector3.z, mouseUpVector3.z);
            for (int x = xMin; x <= xMax; x++)
            {
                for (int z = zMin; z <= zMax; z++)
                {
                    LandPatch terrain = gameController.park.getTerrain(x, z);

                    // Positions with no patch are skipped.
                    if (terrain != null)
                    {
                        terrain.Ownership = ownershipState;
                    }
                }
            }

        }
    }

    public override string getName()
    {
        return "Land Ownership";
    }
    
}
