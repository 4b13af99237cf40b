using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The park's world as the game's tools change it through the commands: its terrain, land chunks, water and park
/// fence, with the park's own frame step working off the changed tiles.
/// </summary>
public class ParkWorldTests
{
    private static List<Vector2> fencePositions(Park park)
    {
        List<Vector2> positions = new List<Vector2>();
        foreach (Transform fence in park.fencesParent.transform)
        {
            positions.Add(new Vector2(fence.position.x, fence.position.z));
        }
        return positions;
    }

    [Fact]
    public void TerraformingFloodingAndBuyingLandChangeTheParksWorld()
    {
        GameController controller = BlankAssets.newPark();
        Park park = controller.park;
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        Path pathPrefab = assets.getPrefab<Path>(Prefabs.Path);
        // The cost of terraforming is shown on screen only where there is a camera, with UI art that is not written;
        // cameras that failed tests left behind are put aside.
        Camera[] cameras = Object.FindObjectsOfType<Camera>();
        foreach (Camera camera in cameras)
        {
            camera.gameObject.SetActive(false);
        }
        try
        {
            // A path that goes into a glass tunnel under water.
            pathPrefab.hasTunnels = true;
            assets.glassTunnelTileMapper = assets.pathTileMapper;
            controller.isInScenarioEditor = false;
            for (int x = 2; x < 10; x++)
            {
                for (int z = 2; z < 10; z++)
                {
                    park.getTerrain(x, z).Ownership = OwnershipState.OWNED;
                }
            }
            park.getTerrain(10, 5).Ownership = OwnershipState.FOR_SALE;
            StandIn.EngineLoop.Run(1);
            Assert.Equal(8 * 4 + 3, park.fencesParent.transform.childCount);
            double money = park.parkInfo.money;

            // A 6 by 6 hill one unit high, then a 2 by 2 pit in its middle flattened back to the ground; every
            // corner moved costs.
            CommandController.Instance.addCommand(new TerrainSmoothChangeHeightCommand(3, 3, 0, 1f, 6, false));
            CommandController.Instance.addCommand(new TerrainFlattenCommand(5, 5, 6, 6, 0f, 1f, false));
            Assert.Equal(1f, park.getTerrain(3, 8).getLowestHeight());
            Assert.Equal(0f, park.getTerrain(6, 6).getHighestHeight());
            Assert.Equal(money - (36 + 4) * 4 * 0.15, park.parkInfo.money, 3);
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(5.5f, 0f, 5.5f), new Vector3(5.5f, 0f, 5.5f), new Color[0], null, false, false, false));
            StandIn.EngineLoop.Run(1);
            Assert.Empty(park.dirtyHeightsPatches);
            Assert.Empty(park.dirtyChunks);
            Assert.Equal(park.getLandChunkAt(4, 4).gameObject, Collisions.Instance.check(new Ray(new Vector3(4.5f, 5f, 4.5f), Vector3.down), BoundingVolume.Layers.Terrain));

            // Water poured into the pit stays in it; the path under it gets its tunnel.
            CommandController.Instance.addCommand(new WaterFloodCommand(new Vector3(5.5f, 0.5f, 5.5f), 0, Color.blue));
            Assert.True(park.getTerrain(6, 6).hasWater());
            Assert.False(park.getTerrain(4, 4).hasWater());
            StandIn.EngineLoop.Run(1);
            Assert.Empty(park.changedWaterPatches);
            Assert.Equal(4 * 4, park.getLandChunkAt(5, 5).getWaterChunk(park.getTerrain(5, 5).WaterBody).GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Block path = park.blockData.getBlock(new Vector3(5.5f, 0f, 5.5f));
            Assert.Contains(path.GetComponentsInChildren<Transform>(true), child => child.CompareTag("Tunnel"));

            // Bought land moves the park fence to its far side.
            Assert.Contains(new Vector2(10f, 5.5f), fencePositions(park));
            money = park.parkInfo.money;
            CommandController.Instance.addCommand(new PurchaseLandCommand(10, 10, 5, 5));
            StandIn.EngineLoop.Run(1);
            Assert.Equal(money - 25, park.parkInfo.money, 3);
            Assert.Empty(park.dirtyFences);
            Assert.DoesNotContain(new Vector2(10f, 5.5f), fencePositions(park));
            Assert.Contains(new Vector2(11f, 5.5f), fencePositions(park));
            Assert.Equal(8 * 4 + 2, park.fencesParent.transform.childCount);
        }
        finally
        {
            foreach (Camera camera in cameras)
            {
                camera.gameObject.SetActive(true);
            }
            pathPrefab.hasTunnels = false;
            assets.glassTunnelTileMapper = null;
            BlankAssets.endPark();
        }
    }

    /// <summary>
    /// The pointer rests where no terrain is (the stand-in's rays hit nothing): a right-button drag of the debug land
    /// ownership menu changes no land, and the scenario editor's selection tool reports no rectangle.
    /// </summary>
    [Fact]
    public void DragsMissingTheTerrainSelectNoLand()
    {
        SceneryBuilderTests.playInBlankScene((controller, prefabs) =>
        {
            controller.park.getTerrain(0, 0).Ownership = OwnershipState.OWNED;
            new GameObject("LandOwnershipMenu", typeof(LandOwnershipMenu));
            AssetManager.Instance.terrainAreaHighlightRectangleGO = SceneryBuilderTests.blank<TerrainAreaHighlightRectangle>(prefabs);
            AssetManager.Instance.terrainAreaHighlightRectangleGO.terrainAreaHighlightChunkGO =
                SceneryBuilderTests.blank<TerrainAreaHighlightChunk>(prefabs, typeof(MeshFilter), typeof(MeshRenderer));
            TerrainSelectionTool tool = SceneryBuilderTests.blank<TerrainSelectionTool>(null);
            tool.ghostMaterial = new Material((Shader)null);
            int selections = 0;
            tool.OnSelected += (button, fromX, toX, fromZ, toZ) => selections++;
            tool.interactable = true;

            Devices.Press(KeyCode.Mouse1);
            EngineLoop.Run(1);
            Devices.Release(KeyCode.Mouse1);
            EngineLoop.Run(1);

            Assert.Equal(OwnershipState.OWNED, controller.park.getTerrain(0, 0).Ownership);
            Assert.Equal(0, selections);
        });
    }
}
