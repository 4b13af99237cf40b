/*
 * A seesaw support that builds a stacked tower for locations before the seesaw's middle, and
 * otherwise falls back to the steel build. The tower is centered on its tile. It rises from the
 * tile's lowest terrain height to the track pivot minus the seesaw offset, and is assembled from
 * full, half and fill pieces.
 */
using UnityEngine;

public class SupportSeesaw : SupportSteel
{
    public GameObject supportTileGO;
    public GameObject supportHalfGO;
    public GameObject supportFillGO;    

    protected override bool build()
    {        
        // t below 0.499 selects the tower; locations at t 0.5 take the steel build.
        if(t < 0.499f)
        {
            return buildTowerSupport();
        }

        return base.build();        
    }

    private bool buildTowerSupport()
    {
        Vector3 position = origin.RoundToTileAtGivenHeight();
        position.x += 0.5f;
        position.z += 0.5f;

        transform.position = position;
        transform.rotation = Unity.Mathematics.quaternion.LookRotation(tangent, -normal);

        Vector3 direction = tangent;
        direction.y = 0;
       

        LandPatch landPatch = GameController.Instance.park.getTerrain(position);

        if (landPatch == null)
        {
            return false;
        }

        float terrainHeight = landPatch.getLowestHeight();

        float confirmedSupportHeight = track.TrackedRide.meshGenerator.getTrackPivot(position, normal).y;
        confirmedSupportHeight -= track.TrackedRide.meshGenerator.getSeesawSupportOffsetY();

        // No tower is built when the terrain reaches the top of the support.
        if (terrainHeight >= confirmedSupportHeight)
        {
            return false;
        }

        foundValidLocation = true;

        setBottom(new Vector3(position.x, terrainHeight, position.z));
        addBoundingBox(new Vector3(position.x, confirmedSupportHeight - 0.5f, position.z), 1f);

        Vector3 supportPosition = position;
        supportPosition.y = terrainHeight;

        while(supportPosition.y < confirmedSupportHeight)
        {
            float height = confirmedSupportHeight - supportPosition.y;
            
            float currentPartHeight = Mathf.Min(height, 1);
            GameObject currentPartGO = null;

            // A remainder that is not a multiple of 0.5 is taken up first by a fill piece, which
            // leaves only whole and half steps. Example: building from 0 up to 2.3, a fill piece
            // scaled to 1 sits at 0 and the position rises by 0.3, then two full tiles reach 2.3.
            float modulo = height % 0.5f;

            if (modulo > 0.01f)
            {
                currentPartGO = Instantiate(supportFillGO, instance.transform);
                currentPartGO.transform.localScale = new Vector3(1, currentPartHeight, 1);
                currentPartGO.transform.position = supportPosition;
                supportPosition.y += modulo;
            }
           else if (Mathf.Approximately(currentPartHeight, 1))
            {
                currentPartGO = Instantiate(supportTileGO, instance.transform);                
                currentPartGO.transform.position = supportPosition;
                supportPosition.y += 1;
            }
            else if (currentPartHeight > 0.5f || Mathf.Approximately(currentPartHeight, 0.5f))
            {
                currentPartGO = Instantiate(supportHalfGO, instance.transform);
                currentPartGO.transform.position = supportPosition;
                supportPosition.y += 0.5f;                
            }
            else
            {
                // Only a leftover of 0.01 or less reaches this branch, so the stack ends.
                break;
            }

            // Every piece faces the horizontal track direction.
            currentPartGO.transform.forward = direction;
        }

        return true;
    }
}
