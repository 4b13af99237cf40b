using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.Mods.AssetPacks;

/// <summary>
/// Scenery. A Deco added before (a wall's, an image sign's) is kept and set up; otherwise a plain
/// Deco is added.
/// </summary>
public class DecoDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var deco = assetGO.GetComponent<Deco>();
        if (deco == null)
            deco = assetGO.AddComponent<Deco>();

        // Without a category the object keeps its type's default.
        if (!string.IsNullOrEmpty(asset.Category))
            deco.categoryTag = asset.Category;

        deco.buildOnGrid = asset.BuildOnGrid;
        deco.defaultSnapToGridCenter = asset.SnapCenter;
        deco.defaultGridSubdivision = asset.GridSubdivision;

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            deco.spawnSound = soundEvent;
    }
}

public class BenchDecorator : IDecorator
{
    /// <summary>
    /// The seats are the children whose names start with "Seat".
    /// </summary>
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var seating = assetGO.AddComponent<Seating>();
        seating.hasBackRest = asset.HasBackRest;
        seating.categoryTag = "Path Attachments/Benches";

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            seating.spawnSound = soundEvent;
    }
}

public class LampDecorator : IDecorator
{
    /// <summary>
    /// The prefab's lights are switched with the park's lights.
    /// </summary>
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var lamp = assetGO.AddComponent<PathAttachment>();
        lamp.categoryTag = "Path Attachments/Lamps";
        assetGO.AddComponent<LightController>();

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            lamp.spawnSound = soundEvent;
    }
}

/// <summary>
/// Fences have no prefab of their own: the flat piece and the post are separate prefabs of the
/// bundle, which the fence instantiates when built.
/// </summary>
public class FenceDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var fence = assetGO.AddComponent<Fence>();
        fence.flatGO = loadPart(asset.FenceFlat, asset, assetBundle);
        fence.postGO = loadPart(asset.FencePost, asset, assetBundle);

        new DecoDecorator().Decorate(assetGO, asset, assetBundle);

        fence.height = asset.Height;
    }

    private static GameObject loadPart(string guid, Asset asset, AssetBundle assetBundle)
    {
        var part = assetBundle.LoadAsset<GameObject>($"Assets/Resources/AssetPack/{guid}.prefab");
        if (part != null)
            new MaterialDecorator().Decorate(part, asset, assetBundle);

        return part;
    }
}

public class FlatRideDecorator : IDecorator
{
    /// <summary>
    /// The ride runs the prefab's Animator; entrance, exit and their builder are the game's own.
    /// </summary>
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var flatRide = assetGO.AddComponent<ModFlatRide>();
        flatRide.entranceGO = AssetManager.Instance.attractionEntranceGO;
        flatRide.exitGO = AssetManager.Instance.attractionExitGO;
        flatRide.entranceExitBuilderGO = AssetManager.Instance.flatRideEntranceExitBuilderGO;
        flatRide.xSize = asset.XSize;
        flatRide.zSize = asset.ZSize;
        flatRide.excitementRating = asset.Excitement;
        flatRide.intensityRating = asset.Intensity;
        flatRide.nauseaRating = asset.Nausea;
        flatRide.rainProtection = asset.RainProtection;

        if (!string.IsNullOrEmpty(asset.Category))
            flatRide.categoryTag = asset.Category;

        foreach (var seatConfiguration in flatRide.seatConfigurations)
            seatConfiguration.sittingType = asset.SittingType;

        var waypoints = assetGO.AddComponent<Waypoints>();
        foreach (var waypoint in asset.Waypoints)
        {
            waypoints.waypoints.Add(new global::Waypoint
            {
                localPosition = new Vector3(waypoint.Position[0], waypoint.Position[1], waypoint.Position[2]),
                isOuter = waypoint.IsOuter,
                isRabbitHoleGoal = waypoint.IsRabbitHoleGoal,
                connectedTo = new List<int>(waypoint.ConnectedTo)
            });
        }

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            flatRide.spawnSound = soundEvent;
    }
}

/// <summary>
/// Image sign; the picture goes on the renderer of the "Image" child, if there is one.
/// </summary>
public class ImageSignDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var imageBanner = assetGO.AddComponent<ImageBanner>();

        new DecoDecorator().Decorate(assetGO, asset, assetBundle);

        var transform = assetGO.transform.Find("Image");
        if (transform != null)
        {
            imageBanner.imageRenderer = transform.GetComponent<Renderer>();
            imageBanner.imageRenderer.sharedMaterial = AssetManager.Instance.imageSignMaterial;
        }
    }
}

/// <summary>
/// Particle effects are placed like scenery.
/// </summary>
public class ParticleEffectDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        new DecoDecorator().Decorate(assetGO, asset, assetBundle);
    }
}

/// <summary>
/// Puts the game's own material in place of every material of the same name, so the objects get
/// the game's shaders (custom colours, lights, ghost previews).
/// </summary>
public class MaterialDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        foreach (var renderer in assetGO.GetComponentsInChildren<Renderer>(true))
        {
            var materials = renderer.sharedMaterials;
            for (int i = 0; i < materials.Length; i++)
            {
                foreach (var material in AssetManager.Instance.objectMaterials)
                {
                    if (materials[i] != null && materials[i].name == material.name)
                        materials[i] = material;
                }
            }

            renderer.sharedMaterials = materials;
        }
    }
}

/// <summary>
/// Assets listing colours can be recoloured by the players; the listed ones are the defaults.
/// </summary>
public class CustomColorDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        if (asset.CustomColors == null || asset.CustomColors.Length == 0)
            return;

        var customColors = assetGO.GetComponent<CustomColors>();
        if (customColors == null)
            customColors = assetGO.AddComponent<CustomColors>();

        customColors.setColors(asset.CustomColors, true);
    }
}

/// <summary>
/// Builds the asset's light show; an asset without lights gets none.
/// </summary>
public class LightEffectsDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        if (asset.LightSequenceLights.Count == 0)
            return;

        var lightSequence = assetGO.AddComponent<LightSequence>();
        lightSequence.lightMesh = AssetManager.Instance.rideLightMesh;
        lightSequence.lightMaterial = AssetManager.Instance.rideLightMaterial;

        // transform holds the 16 values of the light's matrix, column by column; a parent name not
        // found leaves the light on the asset's root.
        foreach (var light in asset.LightSequenceLights)
        {
            var matrix = new Matrix4x4();
            for (int i = 0; i < 16; i++)
                matrix[i] = light.transform[i];

            lightSequence.lights.Add(new global::LightSequenceLight
            {
                parent = assetGO.transform.FindRecursive(light.parent),
                transform = matrix,
                normal = new Vector3(light.normal[0], light.normal[1], light.normal[2])
            });
        }

        // The pack gives no fade curve, so a fade rises and falls once per repetition.
        var fadeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        foreach (var group in asset.LightSequenceGroups)
        {
            var lightSequenceGroup = new global::LightSequenceGroup { lightIndizes = new List<int>(group.lightIndizes) };
            foreach (var effect in group.effects)
            {
                lightSequenceGroup.effects.Add(new global::LightSequenceEffect
                {
                    startTime = effect.startTime,
                    duration = effect.duration,
                    colorType = effect.colorType,
                    intensity = effect.intensity,
                    effectType = effect.effectType,
                    effectRepetitions = effect.effectRepetitions,
                    fadeCurve = fadeCurve
                });
            }

            lightSequence.groups.Add(lightSequenceGroup);
        }

        foreach (var loop in asset.LightSequenceLoops)
        {
            lightSequence.loops.Add(new global::LightSequenceLoop
            {
                groupIndizes = new List<int>(loop.groupIndizes),
                name = loop.name,
                enabled = loop.enabled,
                duration = loop.duration,
                timeScale = loop.timeScale,
                timeOffset = loop.timeOffset
            });
        }
    }
}
