using System;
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
        }
        return assets;
    }
}
