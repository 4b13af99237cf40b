/*
 * Shows a rectangular area highlight over the park terrain, made of a projected decal plus two
 * length markers. `setRectangle` clamps and orders the two corner patches first. It then places
 * one marker along the near X edge and one along the far Z edge, each at terrain height. Last, it
 * scales and centres the decal over the covered patches. `clear` hides all three parts, and the
 * next `setRectangle` shows them again. `Awake` must run before either call, because both use the
 * renderer it finds.
 */
using System.Linq;
using UnityEngine;

public class TerrainAreaHighlightRectangleDecal : MonoBehaviour
{
    private int startX = -1;
    private int startZ = -1;
    private int endX = -1;
    private int endZ = -1;
    public LengthMarker lengthMarkerX;
    public LengthMarker lengthMarkerZ;

    private LlockhamIndustries.Decals.ProjectionRenderer projectionRenderer;

    private void Awake()
    {
        // Takes the first renderer found in this object or its children, so the hierarchy needs
        // one for `clear` and `setRectangle` to work.
        projectionRenderer = GetComponentInChildren<LlockhamIndustries.Decals.ProjectionRenderer>();
    }

    public void clear()
    {
        projectionRenderer.enabled = false;
        lengthMarkerX.gameObject.SetActive(false);
        lengthMarkerZ.gameObject.SetActive(false);
    }
    
    public void setRectangle(int newStartX, int newStartZ, int newEndX, int newEndZ)
    {
        // Both corners are clamped separately. A rectangle dragged past the park edge is cut back
        // to valid patches instead of being refused.
        GameController.Instance.park.clampToValidPosition(ref newStartX, ref newStartZ);
        GameController.Instance.park.clampToValidPosition(ref newEndX, ref newEndZ);
        
        // Sorting each axis lets callers pass corners in any order. All later sizes assume start
        // is at most end, so the +1 counts stay positive.
        if (newStartX > newEndX)
        {
            int temp = newStartX;
            newStartX = newEndX;
            newEndX = temp;
        }

        if (newStartZ > newEndZ)
        {
            int temp = newStartZ;
            newStartZ = newEndZ;
            newEndZ = temp;
        }
        
        //Update lengthmarker on x axis
        var patchX1 = newStartX;
        var patchZ1 = newStartZ;
        
        var patchX2 = newEndX;
        var patchZ2 = newStartZ;

        var landPatch1 = GameController.Instance.park.getTerrain(patchX1, patchZ1);
        var landPatch2 = GameController.Instance.park.getTerrain(patchX2, patchZ2);
        // The marker sits at the lower of one corner height from each end patch, so it is not
        // buried on a slope.
        var height = Mathf.Min(landPatch1.h[0], landPatch2.h[1]);

        lengthMarkerX.setLength(patchX1, patchX2);
        // The marker is centred on the covered span, counting the end patch in full. For example,
        // start 2 and end 4 gives 2 + 3/2 = 3.5.
        lengthMarkerX.transform.position = new Vector3(patchX1 + (patchX2 - patchX1 +1)/2f, height, patchZ1);
        lengthMarkerX.gameObject.SetActive(true);

        
        //Update lengthmarker on z axis
        var patchX3 = newEndX;
        var patchZ3 = newStartZ;
        
        var patchX4 = newEndX;
        var patchZ4 = newEndZ;
        
        var landPatch3 = GameController.Instance.park.getTerrain(patchX3, patchZ3);
        var landPatch4 = GameController.Instance.park.getTerrain(patchX4, patchZ4);
        height = Mathf.Min(landPatch3.h[1], landPatch4.h[2]);

        lengthMarkerZ.setLength(patchZ3, patchZ4);
        // X is end + 1, so this marker lies along the outer edge of the last patch column.
        lengthMarkerZ.transform.position = new Vector3(patchX3 + 1, height, patchZ3 + (patchZ4 - patchZ3 + 1)/2f);
        lengthMarkerZ.gameObject.SetActive(true);

        //Update the rectangle
        var patchCountX = newEndX - newStartX + 1;
        var patchCountZ = newEndZ - newStartZ + 1;
        
        projectionRenderer.enabled = true;
        // The third scale component sets the projection depth to 30. The next line sets the Y
        // position to half of it, 15, and centres the decal on the patches (start 2 with 3 patches
        // gives 3.5).
        projectionRenderer.transform.localScale = new Vector3(patchCountX, patchCountZ, 30);
        projectionRenderer.transform.position = new Vector3(newStartX + patchCountX/2f, projectionRenderer.transform.localScale.z/2f, newStartZ + patchCountZ/2f);
    }
}
