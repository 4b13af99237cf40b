/*
 * Places flat rides as one footprint on the tile grid. The ghost stored in onNewGhostInstantiated
 * supplies the footprint size used by the indicators and by makeValidBuildPosition. That method
 * snaps to tiles and can raise the ride above the terrain under its footprint. The build command
 * carries the snapped ghost position and the current forward.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatRideBuilder : Builder
{
    public GameObject blueprintSpriteGO;
    public GameObject blueprintNoBuildSpriteGO;
    public GameObject noBuildIndicatorGO;

    FlatRide flatRide;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Adds layer 4 to the mouse hit mask.
        hitLayerMask |= (1 << 4);

        acceleration = 0.04f;
        drag = 0.45f;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        flatRide = buildableObjectInstance as FlatRide;
    }

    protected override bool usesBlueprintRenderer()
    {
        return true;
    }

    private void instantiateBuildIndicatorBlueprints(GameObject bluePrintSprite)
    {
        buildIndicator = new GameObject("BuildIndicator");
        // Places one blueprint sprite and one grid cell projector per tile, laid out for the
        // forward-facing footprint around the new indicator's origin. The area indicator is then
        // sized to the whole footprint.
        int x = flatRide.getXSizeReal(Vector3.forward);
        int z = flatRide.getZSizeReal(Vector3.forward);
        for (int i = 0; i < x; i++)
        {
            for (int j = 0; j < z; j++)
            {
                Vector3 position = flatRide.getTilePos(i, j, Vector3.zero, Vector3.forward);
                GameObject gameObject = Instantiate(bluePrintSprite);
                gameObject.transform.parent = buildIndicator.transform;
                gameObject.transform.position = position;
                
                GameObject gridCellProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                gridCellProjector.transform.parent = buildIndicator.transform;
                gridCellProjector.transform.localPosition = position + new Vector3(0, 1f, 0);
            }
        }

        BuildAreaIndicator buildAreaIndicator = Instantiate(ScriptableSingleton<AssetManager>.Instance.buildAreaIndicatorGO);
        buildAreaIndicator.transform.parent = buildIndicator.transform;
        buildAreaIndicator.transform.localPosition = Vector3.zero;
        buildAreaIndicator.setSize(x, z);
    }

    protected override void instantiateBuildIndicator()
    {
        instantiateBuildIndicatorBlueprints(blueprintSpriteGO);
        GameObject bluePrintQuad = blueprintRenderer.getBlueprintQuadInstance();
        bluePrintQuad.transform.parent = buildIndicator.transform;
        bluePrintQuad.transform.position = Vector3.zero;
        // Tilts the blueprint quad 90 degrees about x under the indicator.
        bluePrintQuad.transform.Rotate(90.0f, 0f, 0f);
    }

    protected override void instantiateNoBuildIndicator()
    {
        instantiateBuildIndicatorBlueprints(blueprintNoBuildSpriteGO);
        GameObject noBuildIndicator = Instantiate(noBuildIndicatorGO);
        noBuildIndicator.transform.parent = buildIndicator.transform;
        noBuildIndicator.transform.position = Vector3.zero;
        // Scales the no-build marker by the shorter footprint side, so a 3 by 5 ride scales it by
        // 3.
        noBuildIndicator.transform.localScale *= Mathf.Min(flatRide.getXSizeReal(), flatRide.getZSizeReal());
    }


    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {

        int xSize = flatRide.getXSizeReal(forward);
        int zSize = flatRide.getZSizeReal(forward);
        // The offset is 0.5 for odd sizes and 0 for even ones, so odd footprints center on a tile.
        // A size of 3 gives 1.5 − 1 = 0.5, so x 7.6 becomes 7.5.
        float offsetX = xSize / 2f - Mathf.FloorToInt(xSize / 2f);
        float offsetZ = zSize / 2f - Mathf.FloorToInt(zSize / 2f);

        position = new Vector3(Mathf.FloorToInt(position.x + 0.0001f) + offsetX, getRoundedHeight(position.y),
            Mathf.FloorToInt(position.z + 0.0001f) + offsetZ);

        // Unless the height is being changed or is fixed, a hit on layer 4 or 12 raises the ride
        // to the highest terrain point under any of its tiles.
        if (!changeHeight && !useFixedGhostHeight && (currentMousePositionInfo.hitLayerMask &
                                                      ((1 << 4) |
                                                       (1 << 12))) != 0)
        {
            for (int i = 0; i < xSize; i++)
            {
                for (int j = 0; j < zSize; j++)
                {
                    Vector3 flatRidePos = flatRide.getTilePos(i, j, position, forward);
                    LandPatch lp = gameController.park.getTerrain(flatRidePos);
                    if (lp != null)
                    {
                        position.y = Mathf.Max(position.y, lp.getHighestHeight());
                    }
                }
            }
        }

        return position;
    }

    protected override Vector3 getAutoRotation()
    {
        // Auto-rotation keeps the current forward.
        return forward;
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new FlatRideBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
    }
}
