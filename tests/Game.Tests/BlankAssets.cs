using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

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
            ((GameObjectContainer)typeof(AssetManager).GetField("serializablePrefabs", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(assets)).gameObjects = objects;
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
            assets.pathTileMapper = UnityEngine.Object.Instantiate(tiles);
            assets.peepBakedDurations = ScriptableObject.CreateInstance<BakedDurations>();
            assets.runtimeBatcherGO = new GameObject("RuntimeBatcher").AddComponent<RuntimeBatcher>();
            assets.pathStyles.registerPathStyle(new PathStyle { identifier = "Blank" });
            assets.OnEnable();
            // Prefabs are assets, in no scene: loading a scene leaves them.
            foreach (GameObject prefab in new List<GameObject>(objects) { tile, assets.runtimeBatcherGO.gameObject })
            {
                UnityEngine.Object.DontDestroyOnLoad(prefab);
            }
        }
        return assets;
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
        prefab?.Invoke(prefabPark);
        controller.parkGO = prefabPark.gameObject;
        give();
        controller.startNewPark();
        return controller;
    }

    /// <summary>
    /// Destroys what newPark made, and the work queued for the park's objects with them.
    /// </summary>
    public static void endPark()
    {
        ExecuteOnMainThread.mainThreadQueue.Clear();
        ExecuteOnMainThread.actionQueue.Clear();
        GameController controller = GameController.Instance;
        foreach (GameObject go in new[] { controller.park.gameObject, controller.parkGO, controller.gameObject })
        {
            UnityEngine.Object.DestroyImmediate(go);
        }
        GameController.Instance = null;
    }
}
