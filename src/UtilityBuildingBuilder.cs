/*
 * Places utility buildings on the tile grid using their xSize by zSize footprint. The builder
 * draws a blueprint sprite and grid projector for each footprint tile plus an area indicator, adds
 * an entrance arrow or a no-build marker, and snaps the ghost so footprints sit centred, raised
 * over the highest land beneath them. The implementation instantiates the prefab at the stored
 * position and forward. For Depots and TrashChutes from the local player's own command, outside
 * multiplayer replay, it opens the transport system builder locked to the connector's height. Dust
 * is spread along the footprint edges, and shake and shock grow with footprint area.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class UtilityBuildingBuilder : Builder
{
    public GameObject blueprintSpriteGO;
    public GameObject blueprintNoBuildSpriteGO;
    public GameObject buildIndicatorGO;
    public GameObject buildIndicator4WayGO;
    public GameObject noBuildIndicatorGO;

    /// <summary>
    /// Set in onNewGhostInstantiated; the indicator and snapping methods read its sizes, so a ghost
    /// must exist before they run.
    /// </summary>
    private UtilityBuilding utilityBuilding;

    protected override void OnEnable()
    {
        base.OnEnable();

        acceleration = 0.04f;
        drag = 0.45f;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        utilityBuilding = buildableObjectInstance as UtilityBuilding;
    }

    /// <summary>
    /// Shared by the build and no-build indicators, which differ only in the sprite.
    /// </summary>
    void instantiateBuildIndicatorBlueprints(GameObject bluePrintSprite)
    {
        buildIndicator = new GameObject("BuildIndicator");

        for (int x = 0; x < utilityBuilding.xSize; x++)
        {
            for (int z = 0; z < utilityBuilding.zSize; z++)
            {
                var posLocal = utilityBuilding.getTilePos(x, z);

                var blueprint = Instantiate(bluePrintSprite);
                blueprint.transform.parent = buildIndicator.transform;
                // getTilePos gives world positions; InverseTransformPoint turns them into
                // building-local offsets used as positions under the indicator.
                blueprint.transform.localPosition = utilityBuilding.transform.InverseTransformPoint(posLocal);

                var gridCellProjector =
                    Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                gridCellProjector.transform.parent = buildIndicator.transform;
                gridCellProjector.transform.localPosition =
                    utilityBuilding.transform.InverseTransformPoint(posLocal + Vector3.up * 1);
            }
        }

        var buildAreaIndicator = Instantiate(ScriptableSingleton<AssetManager>.Instance.buildAreaIndicatorGO);
        buildAreaIndicator.transform.parent = buildIndicator.transform;
        // The area indicator sits at the indicator origin and spans the full footprint.
        buildAreaIndicator.transform.localPosition = Vector3.zero;
        buildAreaIndicator.setSize(utilityBuilding.xSize, utilityBuilding.zSize);
    }


    protected override void instantiateBuildIndicator()
    {
        instantiateBuildIndicatorBlueprints(blueprintSpriteGO);

        var indicatorPrefab = buildIndicatorGO;
        // TrashChutes use the 4-way indicator when one is assigned, otherwise the default prefab.
        if (utilityBuilding is TrashChute && buildIndicator4WayGO != null)
        {
            indicatorPrefab = buildIndicator4WayGO;
        }

        var specificBuildIndicator = Instantiate(indicatorPrefab);
        specificBuildIndicator.transform.parent = buildIndicator.transform;

        // The entrance arrow faces the entrance direction and sits half a unit out from the
        // entrance tile; trash chutes skip it.
        if (utilityBuilding.hasEntrance && !(utilityBuilding is TrashChute))
        {
            var entrancePos = utilityBuilding.getTilePos(utilityBuilding.entranceX, utilityBuilding.entranceZ);
            specificBuildIndicator.transform.forward =
                utilityBuilding.transform.InverseTransformDirection(utilityBuilding.getEntranceForward());
            specificBuildIndicator.transform.localPosition = utilityBuilding.transform.InverseTransformPoint(entrancePos) +
                                                             specificBuildIndicator.transform.forward / 2;
        }
    }

    protected override void instantiateNoBuildIndicator()
    {
        instantiateBuildIndicatorBlueprints(blueprintNoBuildSpriteGO);

        var specificNoBuildIndicator = Instantiate(noBuildIndicatorGO);
        specificNoBuildIndicator.transform.parent = buildIndicator.transform;
        specificNoBuildIndicator.transform.position = Vector3.zero;
        // Scaled by the smaller side, so a 2×4 building gets ×2.
        specificNoBuildIndicator.transform.localScale *=
            Mathf.Min(utilityBuilding.xSize, utilityBuilding.zSize);
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // Sizes for the current facing, so a turned building swaps its footprint axes.
        var xSize = utilityBuilding.getXSizeReal(forward);
        var zSize = utilityBuilding.getZSizeReal(forward);

        // The factor is 0.5 for odd sizes and 0 for even: size 3 gives 1.5 − 1 = 0.5, size 2 gives
        // 1 − 1 = 0. The 0.0001 stops 4.99999 from flooring to 4.
        var xOffsetFaktor = ((float)xSize) / 2.0f - Mathf.FloorToInt(((float)xSize) / 2.0f);
        var zOffsetFaktor = ((float)zSize) / 2.0f - Mathf.FloorToInt(((float)zSize) / 2.0f);

        //for odd sizes place on tile, for even sizes place on crossing for true symetrical placement
        position = new Vector3(
            Mathf.FloorToInt(position.x + 0.0001f) + xOffsetFaktor,
            getRoundedHeight(position.y), 
            Mathf.FloorToInt(position.z + 0.0001f) + zOffsetFaktor);

        // Only while the player isn't changing height and no fixed height is set, and only for
        // hits on layer 4096: y rises to the highest land under any footprint tile, so no tile
        // ends up below ground.
        if (changeHeight == false && useFixedGhostHeight == false)
        {
            if (currentMousePositionInfo.hitLayerMask == 4096)
            {
                for (var x = 0; x < xSize; x++)
                {
                    for (var z = 0; z < zSize; z++)
                    {
                        var rotatedPos = utilityBuilding.getTilePos(x, z,
                            xSize, zSize, position);
                        var land = gameController.park.getTerrain(rotatedPos);
                        if (land != null)
                        {
                            position.y = Mathf.Max(position.y, land.getHighestHeight());
                        }
                    }
                }
            }
        }

        return position;
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new UtilityBuildingBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos),forward);
    }
}

public class UtilityBuildingBuilderImplementation : BuilderImplementation<UtilityBuildingBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesRideGO;
    }


    protected override CaldavoEvent getDefaultSpawnSound()
    {
        return ScriptableSingleton<SoundAssetManager>.Instance.buildBuilding;
    }
    
    protected override IEnumerable<BuildableObject> build()
    {
        var utilityBuildingInstance =
            ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<UtilityBuilding>(data.referenceName);
        utilityBuildingInstance.transform.position = data.position;
        utilityBuildingInstance.transform.forward = data.forward;
        utilityBuildingInstance.Initialize();

        if (triggeredFromCommand.isOwnCommand)
        {
            // Outside multiplayer the window always opens for own commands; inside multiplayer
            // only when not replaying.
            if (!CommandController.Instance.isInMultiplayerMode() ||
                !CommandController.Instance.multiplayerController.isReplayMode)
            {
                TransportSystemConnector transportSystemConnector = null;
                if (utilityBuildingInstance is Depot)
                {
                    transportSystemConnector = (utilityBuildingInstance as Depot).transportSystemConnector;
                }
                else if (utilityBuildingInstance is TrashChute)
                {
                    transportSystemConnector = (utilityBuildingInstance as TrashChute).transportSystemConnector;
                }

                // Only Depot and TrashChute give a connector here; other utility buildings skip
                // the window.
                if (transportSystemConnector != null)
                {
                    UtilityBuildingBuilderWindow utilityBuildingBuilderWindow = UIWindowsController.Instance.spawnWindowFromPrefab<UtilityBuildingBuilderWindow>(
                        ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingBuilderWindowGO, null);

                    utilityBuildingBuilderWindow.windowFrame.unMinimize();
                    utilityBuildingBuilderWindow.windowFrame.openTabByTag(UITabSettings.TabTag.TRANSPORT_SYSTEM_BUILDER);

                    // The transport builder's ghost is fixed at the connector's tile height.
                    utilityBuildingBuilderWindow.GetComponentInChildren<TransportSystemBuilder>(true)
                        .setFixedGhostHeight(transportSystemConnector.tilePosition.y);
                }
            }
        }

        yield return utilityBuildingInstance;
    }

    protected override void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
    {
        var utilityBuildingInstance = builtObjectInstance as UtilityBuilding;
        // Puffs are pushed outward along all four edges, so corner tiles get two: a 2×3 footprint
        // gives 4 + 6 = 10.
        for (var index = 0; index < utilityBuildingInstance.xSize; ++index)
        {
            spawnDustAt(utilityBuildingInstance, index, 0,
                builtObjectInstance.transform.TransformDirection(Vector3.back));
            spawnDustAt(utilityBuildingInstance, index, utilityBuildingInstance.zSize - 1,
                builtObjectInstance.transform.TransformDirection(Vector3.forward));
        }

        for (var index = 0; index < utilityBuildingInstance.zSize; ++index)
        {
            spawnDustAt(utilityBuildingInstance, 0, index,
                builtObjectInstance.transform.TransformDirection(Vector3.left));
            spawnDustAt(utilityBuildingInstance, utilityBuildingInstance.xSize - 1, index,
                builtObjectInstance.transform.TransformDirection(Vector3.right));
        }
    }

    private void spawnDustAt(UtilityBuilding utilityBuildingInstance, int x, int z, Vector3 direction)
    {
        var dustPos = utilityBuildingInstance.getTilePos(x, z);
        var go = UnityEngine.Object.Instantiate(getDefaultSpawnParticles());
        // Each puff sits half a unit outward from its tile and faces outward.
        go.transform.position = dustPos + direction / 2f;
        go.transform.forward = direction;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        var utilityBuildingInstance = builtObjectInstance as UtilityBuilding;
        // Example: 3×3 gives 9 × 0.005 = 0.045.
        return utilityBuildingInstance.xSize * utilityBuildingInstance.zSize * 0.005f;
    }

    protected override float getShockAmount(BuildableObject builtObjectInstance)
    {
        var utilityBuildingInstance = builtObjectInstance as UtilityBuilding;
        // Integer division: 3×3 gives 9/20 = 0, raised to 1; 5×8 gives 40/20 = 2.
        return Mathf.Max(1, utilityBuildingInstance.xSize * utilityBuildingInstance.zSize / 20);
    }

    protected override void playSpawnSound(BuildableObject builtObject)
    {
        // Plays the building's own sound and then the default one, both in 2D; the default is
        // skipped when getDefaultSpawnSound returns null.
        builtObject.spawnSound.play2D(-1f);
        getDefaultSpawnSound()?.play2D(-1f);
    }
}
