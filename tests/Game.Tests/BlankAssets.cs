using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the engine's part for the game's assets, which are not written: gives the AssetManager blank prefabs for the
/// paths the tests follow, as the start program gives GameLoader its blank objects.
/// </summary>
public static class BlankAssets
{
    private static readonly (Prefabs prefab, Type type)[] prefabs =
    {
        (Prefabs.Guest, typeof(Guest)),
        (Prefabs.BackpackHome, typeof(Backpack)),
        (Prefabs.BackpackPark, typeof(Backpack)),
        (Prefabs.BackpackPuglie, typeof(Backpack)),
        (Prefabs.Path, typeof(Path)),
        (Prefabs.FenceBuyLand01, typeof(Fence)),
        (Prefabs.Buoy, typeof(Buoy)),
        (Prefabs.FlatRidePlatform, typeof(FlatRidePlatform)),
        (Prefabs.Track, typeof(Track4)),
        (Prefabs.UtilityBuildingEntrance, typeof(UtilityBuildingEntrance)),
        (Prefabs.UtilityBuildingPlatform, typeof(UtilityBuildingPlatform)),
    };

    // Track segments carry the renderer their mesh is put on.
    private static readonly (Prefabs prefab, Type type)[] trackSegments =
    {
        (Prefabs.Station, typeof(Station)),
        (Prefabs.Straight, typeof(Straight4)),
        (Prefabs.RightCurve, typeof(RightCurve4)),
    };

    private static readonly (Prefabs prefab, Type type)[] staff =
    {
        (Prefabs.Janitor, typeof(Janitor)),
        (Prefabs.Handyman, typeof(Handyman)),
        (Prefabs.Mechanic, typeof(Mechanic)),
        (Prefabs.Security, typeof(Security)),
        (Prefabs.RideOperator, typeof(RideOperator)),
    };

    public static AssetManager give()
    {
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        if (assets.commandController == null)
        {
            assets.commandController = new GameObject("CommandController").AddComponent<CommandController>();
            UnityEngine.Object.DontDestroyOnLoad(assets.commandController);
        }
        if (assets.multiplayerController == null)
        {
            assets.multiplayerController = new GameObject("MultiplayerController").AddComponent<MultiplayerController>();
            UnityEngine.Object.DontDestroyOnLoad(assets.multiplayerController);
        }
        if (assets.getPrefab(Prefabs.Guest) == null)
        {
            HashSet<GameObject> sceneObjects = new HashSet<GameObject>(SceneManager.GetActiveScene().GetRootGameObjects());
            // The asset's prefab lists; serializablePrefabs is read by position against Prefabs, blank objects
            // fill the other places.
            foreach (FieldInfo field in typeof(AssetManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && field.GetValue(assets) == null)
                {
                    field.SetValue(assets, ScriptableObject.CreateInstance(field.FieldType));
                }
            }
            GameObject[] objects = new GameObject[Enum.GetValues(typeof(Prefabs)).Length];
            Array.Fill(objects, new GameObject("Blank"));
            foreach ((Prefabs prefab, Type type) in prefabs)
            {
                objects[(int)prefab] = new GameObject(prefab.ToString(), type);
            }
            // Guests' voices, which they pick from as they reach a tile.
            objects[(int)Prefabs.Guest].GetComponent<Guest>().voiceContainer = ScriptableObject.CreateInstance<VOContainer>();
            foreach ((Prefabs prefab, Type type) in trackSegments)
            {
                objects[(int)prefab] = new GameObject(prefab.ToString(), type, typeof(MeshFilter), typeof(MeshRenderer));
            }
            // Staff wear their first costume as they wake, so it is given before the prefab is made active.
            foreach ((Prefabs prefab, Type type) in staff)
            {
                GameObject employee = new GameObject(prefab.ToString());
                employee.SetActive(false);
                employee.AddComponent<Animator>();
                ((Employee)employee.AddComponent(type)).costumes = new[] { ScriptableObject.CreateInstance<EmployeeCostume>() };
                employee.SetActive(true);
                objects[(int)prefab] = employee;
            }
            // Deliveries: a pad with one pallet place, and a crate with its sticker.
            GameObject pad = new GameObject(Prefabs.DeliveriesPadStandalone.ToString());
            new GameObject("pallete").transform.parent = pad.transform;
            pad.AddComponent<DeliveriesPad>().canAcceptDeliveries = true;
            objects[(int)Prefabs.DeliveriesPadStandalone] = pad;
            GameObject crate = new GameObject(Prefabs.ResourceDelivery.ToString(), typeof(ResourceDelivery));
            crate.GetComponent<ResourceDelivery>().sticker = new GameObject("Sticker");
            crate.GetComponent<ResourceDelivery>().sticker.transform.parent = crate.transform;
            objects[(int)Prefabs.ResourceDelivery] = crate;
            ((GameObjectContainer)typeof(AssetManager).GetField("serializablePrefabs", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(assets)).gameObjects = objects;
            // The park fence, kept inactive as a prefab asset is.
            GameObject parkFences = new GameObject("ParkFences");
            parkFences.SetActive(false);
            assets.parkFenceGO = objects[(int)Prefabs.FenceBuyLand01].GetComponent<Fence>();
            assets.parkFenceGO.flatGO = assets.parkFenceGO.postGO = new GameObject("FenceMesh", typeof(MeshFilter), typeof(MeshRenderer));
            assets.parkFenceGO.flatGO.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            assets.parkFenceBuyLandGOs = new[] { assets.parkFenceGO, assets.parkFenceGO };
            assets.parkFenceBuoyGO = objects[(int)Prefabs.Buoy].GetComponent<Buoy>();
            assets.parkFenceBuoyBuyLandGOs = new[] { assets.parkFenceBuoyGO, assets.parkFenceBuoyGO };
            assets.parkFenceGO.transform.parent = assets.parkFenceBuoyGO.transform.parent = assets.parkFenceGO.flatGO.transform.parent = parkFences.transform;
            // A path tile mapper maps its tiles as it is enabled, as the engine does once it has read the asset.
            PathTileMapper tiles = ScriptableObject.CreateInstance<PathTileMapper>();
            GameObject tile = new GameObject("Tile", typeof(MeshFilter), typeof(MeshRenderer));
            foreach (FieldInfo field in typeof(PathTileMapper).GetFields())
            {
                if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(tiles, tile);
                }
            }
            assets.pathTileMapper = assets.platformTileMapper = UnityEngine.Object.Instantiate(tiles);
            // The art of the terrain, its cliff overhangs and the water.
            Material material = new Material((Shader)null);
            assets.terrainMaterial = material;
            assets.terrainTypes = new[] { new TerrainType { cliffMaterial = material, groundDecoratorSprinkledGOs = new GameObject[0], groundDecoratorGOs = new GameObject[0], sideDecoratorGOs = new GameObject[0] } };
            assets.waterBodyTypes = new[] { new WaterBodyType { material = material, edgeMaterial = material } };
            assets.overhangFlatGOs = new[] { tile };
            assets.overhangCornerGO = assets.overhangSlopeLeftGO = assets.overhangSlopeLeftHalfGO = assets.overhangSlopeRightGO = assets.overhangSlopeRightHalfGO = tile;
            assets.peepBakedDurations = ScriptableObject.CreateInstance<BakedDurations>();
            assets.runtimeBatcherGO = new GameObject("RuntimeBatcher").AddComponent<RuntimeBatcher>();
            assets.rainControllerGO = new GameObject("RainController").AddComponent<RainController>();
            assets.pathStyles.registerPathStyle(new PathStyle { identifier = "Blank" });
            // The game's name lists, one name each.
            assets.forenamesFemale = nameList("Anna");
            assets.forenamesMale = nameList("Adam");
            assets.surnames = nameList("Blank");
            GameObject pallet = new GameObject("Pallet");
            for (int i = 0; i < 4; i++)
            {
                new GameObject("stack" + i).transform.parent = pallet.transform;
            }
            assets.deliveryPaletteGO = pallet.AddComponent<DeliveryPalette>();
            assets.broomGO = new GameObject("Broom", typeof(ToolItem)).GetComponent<ToolItem>();
            // A ride exit's repair box, where mechanics stand to work.
            GameObject repairBox = new GameObject("AttractionRepairBox", typeof(Animator));
            repairBox.SetActive(false);
            assets.attractionRepairBoxGO = repairBox.AddComponent<AttractionRepairBox>();
            assets.attractionRepairBoxGO.repairPosition = new GameObject("RepairPosition").transform;
            assets.attractionRepairBoxGO.repairPosition.parent = repairBox.transform;
            assets.attractionRepairBoxGO.brokenParticles = assets.attractionRepairBoxGO.repairParticles = assets.attractionRepairBoxGO.boxOpenParticles = new GameObject("Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            assets.attractionRepairBoxGO.brokenParticles.transform.parent = repairBox.transform;
            repairBox.SetActive(true);
            // The tool that holds a new hire under the mouse; inactive, as no mouse moves here, so the tests drop staff
            // with the game's drop command.
            GameObject pickUpTool = new GameObject("PersonPickUpTool");
            pickUpTool.SetActive(false);
            assets.personPickUpToolGO = pickUpTool.AddComponent<PersonPickUpTool>();
            // Rides' music, with no songs.
            ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox = ScriptableObject.CreateInstance<Jukebox>();
            assets.OnEnable();
            // Prefabs are assets, in no scene: loading a scene leaves them.
            foreach (GameObject prefab in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (!sceneObjects.Contains(prefab))
                {
                    UnityEngine.Object.DontDestroyOnLoad(prefab);
                }
            }
        }
        // A language that has no name lists of its own, given again if a test has destroyed the languages' asset.
        if (ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFiles().Count == 0)
        {
            ScriptableSingleton<TranslationFileManager>.Instance.registerTranslationFile("English", "en", null, null, null, "");
        }
        return assets;
    }

    private static NameList nameList(string name)
    {
        NameList names = ScriptableObject.CreateInstance<NameList>();
        names.setValues(new[] { name }, new[] { 1f });
        return names;
    }

    /// <summary>
    /// Makes a new park as the scenario editor's new park does it (GameController.startNewPark), with the blank assets.
    /// The controller sits on an inactive object, so its Awake, which loads the whole game, doesn't run; research and
    /// goals are off, as they need the game's assets. prefab may add to the park's prefab first.
    /// </summary>
    public static GameController newPark(int size = 16, Action<Park> prefab = null)
    {
        GameObject controllerGO = new GameObject("GameController");
        controllerGO.SetActive(false);
        GameController controller = controllerGO.AddComponent<GameController>();
        GameController.Instance = controller;
        controller.isInScenarioEditor = true;
        Park prefabPark = new GameObject("Park").AddComponent<Park>();
        prefabPark.xSize = prefabPark.zSize = size;
        prefabPark.ySize = 8;
        prefabPark.settings.researchEnabled = false;
        prefabPark.settings.goalsEnabled = false;
        giveChunks(prefabPark);
        prefab?.Invoke(prefabPark);
        controller.parkGO = prefabPark.gameObject;
        give();
        controller.startNewPark();
        return controller;
    }

    /// <summary>
    /// Gives a park's prefab blank land and water chunks. They are kept under an inactive object, so that, as with
    /// prefab assets, only their copies wake up.
    /// </summary>
    public static void giveChunks(Park prefabPark)
    {
        GameObject assets = new GameObject("Assets");
        assets.SetActive(false);
        GameObject landChunk = new GameObject("LandChunk", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        GameObject waterChunk = new GameObject("WaterChunk", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        landChunk.transform.parent = waterChunk.transform.parent = assets.transform;
        prefabPark.landChunkGO = landChunk.AddComponent<LandChunk>();
        prefabPark.waterChunkGO = waterChunk.AddComponent<WaterChunk>();
    }

    /// <summary>
    /// Destroys what newPark made, and the work queued for the park's objects with them.
    /// </summary>
    public static void endPark()
    {
        ExecuteOnMainThread.mainThreadQueue.Clear();
        ExecuteOnMainThread.actionQueue.Clear();
        // The payment processors' manager, made as the park's first processor registers, and the event manager go
        // with the park's scene, and what play's start gave them with them.
        foreach (PaymentProcessorManager manager in UnityEngine.Object.FindObjectsOfType<PaymentProcessorManager>())
        {
            UnityEngine.Object.DestroyImmediate(manager.gameObject);
        }
        foreach (EventManager manager in UnityEngine.Object.FindObjectsOfType<EventManager>())
        {
            UnityEngine.Object.DestroyImmediate(manager.gameObject);
        }
        GameController controller = GameController.Instance;
        foreach (GameObject go in new[] { controller.park.gameObject, controller.parkGO, controller.gameObject })
        {
            UnityEngine.Object.DestroyImmediate(go);
        }
        GameController.Instance = null;
        Collisions.cleanup();
    }
}
