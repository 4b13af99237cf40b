using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Parkitect.Mods.AssetPacks;

/// <summary>
/// A mod made of a pack description (the .assetProject file, JSON), the asset bundle "assetPack"
/// beside it and, for packs with code, the assemblies it lists. Enabling turns every asset of the
/// pack into a registered game object; disabling takes them out again.
/// </summary>
public class AssetPackMod : AbstractMod
{
    private readonly string folderPath;

    private readonly AssetPack assetPack;

    private AssetBundle assetBundle;

    /// <summary>
    /// Inactive parent of the loaded objects, so they stay templates: copies made from them are
    /// active, the objects themselves never start.
    /// </summary>
    private GameObject holderGO;

    private readonly List<Object> loadedObjects = new List<Object>();

    public int OrderPriority => assetPack.OrderPriority;

    public string VersionNumber => assetPack.VersionNumber;

    /// <summary>
    /// Reads the description at once; a missing or malformed file throws, and the pack is not
    /// registered.
    /// </summary>
    public AssetPackMod(string filePath)
    {
        folderPath = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(filePath));
        assetPack = JsonUtility.FromJson<AssetPack>(File.ReadAllText(filePath));
    }

    public override string getName()
    {
        return assetPack.Name;
    }

    public override string getDescription()
    {
        return assetPack.Description;
    }

    public override string getVersionNumber()
    {
        return VersionNumber;
    }

    public override string getIdentifier()
    {
        return assetPack.Name;
    }

    public override int getOrderPriority()
    {
        return OrderPriority;
    }

    /// <summary>
    /// Each build of a pack gets a new Guid; packs built without one fall back to the version number.
    /// </summary>
    public override string getVersionIdentifier()
    {
        return string.IsNullOrEmpty(assetPack.BuildGuid) ? VersionNumber : assetPack.BuildGuid;
    }

    public bool isCodeMod()
    {
        return assetPack.Assemblies.Count > 0;
    }

    /// <summary>
    /// The assemblies load first, so the bundle's prefabs find their scripts. An asset that fails to
    /// load is skipped with a warning; the others still load.
    /// </summary>
    public override void onEnabled()
    {
        foreach (string assembly in assetPack.Assemblies)
        {
            Assembly.LoadFile(System.IO.Path.Combine(folderPath, assembly));
        }

        assetBundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(folderPath, "assetPack"));
        if (assetBundle == null)
        {
            Debug.LogWarning("Couldn't load the asset bundle of asset pack " + getName());
            return;
        }

        holderGO = new GameObject(getName());
        holderGO.SetActive(false);
        Object.DontDestroyOnLoad(holderGO);

        var context = new ModLoadingContext(this, assetBundle);
        foreach (Asset asset in assetPack.Assets)
        {
            try
            {
                foreach (Object loadedObject in loadAsset(asset, context))
                {
                    loadedObjects.Add(loadedObject);

                    GameObject gameObject = loadedObject as GameObject;
                    if (gameObject != null)
                    {
                        gameObject.transform.SetParent(holderGO.transform, false);
                        AssetManager.Instance.registerObject(gameObject.GetComponent<SerializedMonoBehaviour>());
                    }
                    else
                    {
                        AssetManager.Instance.registerObject(loadedObject);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Couldn't load asset " + asset.Name + " of asset pack " + getName() + ": " + e.Message);
            }
        }
    }

    public override void onDisabled()
    {
        foreach (Object loadedObject in loadedObjects)
        {
            GameObject gameObject = loadedObject as GameObject;
            AssetManager.Instance.unregisterObject(gameObject != null ? gameObject.GetComponent<SerializedMonoBehaviour>() : loadedObject);
            Object.Destroy(loadedObject);
        }

        loadedObjects.Clear();

        if (holderGO != null)
        {
            Object.Destroy(holderGO);
        }

        if (assetBundle != null)
        {
            assetBundle.Unload(true);
            assetBundle = null;
        }
    }

    /// <summary>
    /// Trains and custom assets make their own objects; every other type is one object, named by
    /// its Guid (the name saves refer to it by) and decorated by type, then materials, colours and
    /// lights.
    /// </summary>
    private IEnumerable<Object> loadAsset(Asset asset, ModLoadingContext context)
    {
        switch (asset.Type)
        {
            case AssetType.Train:
                return new TrainDecorator().Decorate(asset, context.assetBundle);
            case AssetType.Custom:
                ICustomAssetLoader loader;
                if (!ModManager.Instance.tryGetCustomAssetLoader(asset.CustomType, out loader))
                {
                    throw new NonFatalException("No loader registered for custom asset type " + asset.CustomType);
                }

                return loader.loadCustomAsset(asset, context);
        }

        GameObject assetGO = TypeDecorator.Decorate(asset, context.assetBundle);
        assetGO.name = asset.Guid;

        BuildableObject buildableObject = assetGO.GetComponent<BuildableObject>();
        buildableObject.setDisplayName(asset.Name);
        buildableObject.price = asset.Price;

        new MaterialDecorator().Decorate(assetGO, asset, context.assetBundle);
        new CustomColorDecorator().Decorate(assetGO, asset, context.assetBundle);
        new LightEffectsDecorator().Decorate(assetGO, asset, context.assetBundle);

        return new Object[] { assetGO };
    }
}
