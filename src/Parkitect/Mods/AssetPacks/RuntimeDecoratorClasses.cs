/*
 * Turns asset-pack entries into live game objects by loading prefabs from an AssetBundle and
 * attaching game components configured from the Asset's fields. TypeDecorator is the entry point.
 * Its static Decorate creates the object, either as a copy of the prefab found by the asset's Guid
 * or as an empty object for fences. Its instance Decorate then hands that object to the decorator
 * chosen by asset type. TrainDecorator instead yields a car instantiator plus up to three car
 * objects, and registers the instantiator with the tracked ride whose unlocalized name matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Parkitect.Mods.AssetPacks;

public class SignDecorator : IDecorator
{
    /// <summary>
    /// The prefab may have a child named "Text" with a MeshRenderer. That child gets the shared
    /// sign text material and a ScrollingSignText, while the root always gets a PathTextSign.
    /// </summary>
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var transform = assetGO.transform.Find("Text");
        if (transform != null)
        {
            transform.GetComponent<MeshRenderer>().sharedMaterial = AssetManager.Instance.signTextMaterial;
            transform.gameObject.AddComponent<ScrollingSignText>();
        }

        var pathTextSign = assetGO.AddComponent<PathTextSign>();
        pathTextSign.canBuildAcrossPaths = true;
        pathTextSign.canBuildOnSlopes = true;
        pathTextSign.canBuildOnQueues = true;
        pathTextSign.categoryTag = "Path Attachments/Signs";

        // When the lookup fails, spawnSound keeps whatever default PathTextSign starts with.
        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            pathTextSign.spawnSound = soundEvent;
    }
}

public class TrainDecorator
{
    /// <summary>
    /// Runs as an iterator, so nothing happens until the caller enumerates it, and each step runs
    /// only when the next item is requested. Stopping after the first item leaves the instantiator
    /// unregistered and no cars loaded. Order is instantiator, then front, middle and rear car
    /// objects.
    /// </summary>
    public IEnumerable<Object> Decorate(Asset asset, AssetBundle assetBundle)
    {
        var coasterCarInstantiator = ScriptableObject.CreateInstance<CoasterCarInstantiatorFrontMiddleBack>();
        coasterCarInstantiator.name = asset.Guid;
        coasterCarInstantiator.displayName = asset.Name;
        coasterCarInstantiator.rainProtection = asset.RainProtection;
        coasterCarInstantiator.defaultTrainLength = asset.DefaultTrainLength;
        coasterCarInstantiator.minTrainLength = asset.MinTrainLength;
        coasterCarInstantiator.maxTrainLength = asset.MaxTrainLength;

        // Applies the asset's sitting type to whatever seat configurations a new instantiator
        // starts with.
        foreach (var seatConfiguration in coasterCarInstantiator.seatConfigurations)
            seatConfiguration.sittingType = asset.SittingType;

        yield return coasterCarInstantiator;

        // Registers with the first TrackedRide whose unlocalized name equals asset.TrackedRideName
        // and stops looking. If none matches, the instantiator is still yielded but not
        // registered.
        foreach (var attraction in AssetManager.Instance.getAttractionObjects())
        {
            if (attraction is TrackedRide && attraction.getUnlocalizedName() == asset.TrackedRideName)
            {
                AssetManager.Instance.registerCoasterCarInstantiator(attraction.getReferenceName(),
                    coasterCarInstantiator);

                break;
            }
        }

        // A null result (no data, empty Guid or a load failure) leaves that vehicle field unset
        // and yields nothing for the slot, so a train can have any subset of front, middle and
        // rear cars.
        var frontCar = loadCarData(asset.LeadCar, asset, assetBundle);

        if (frontCar != null)
        {
            coasterCarInstantiator.frontVehicleGO = frontCar;
            yield return frontCar.gameObject;
        }

        var middleCar = loadCarData(asset.Car, asset, assetBundle);

        if (middleCar != null)
        {
            coasterCarInstantiator.vehicleGO = middleCar;
            yield return middleCar.gameObject;
        }

        var rearCar = loadCarData(asset.RearCar, asset, assetBundle);

        if (rearCar != null)
        {
            coasterCarInstantiator.rearVehicleGO = rearCar;
            yield return rearCar.gameObject;
        }
    }


    /// <summary>
    /// Instantiates the car prefab named by the car's own Guid, then picks the Car subclass from
    /// CoasterCarType and whether the expected axis exists. Swinging cars search only for
    /// swingAxis; every other type searches for spinAxis. Example: a Swinging car whose prefab
    /// lacks swingAxis falls through to a plain Car or GoKartsCar with no rotation axis.
    /// </summary>
    private Car loadCarData(CoasterCar coasterCar, Asset asset, AssetBundle bundle)
    {
        if (coasterCar == null || string.IsNullOrEmpty(coasterCar.Guid))
            return null;

        try
        {
            GameObject gameObject = Object.Instantiate(
                bundle.LoadAsset<GameObject>($"Assets/Resources/AssetPack/{coasterCar.Guid}.prefab"));

            Transform spinAxis = null;
            Transform swingAxis = null;

            switch (coasterCar.CoasterCarType)
            {
                case CoasterCarType.Swinging:
                    swingAxis = gameObject.transform.FindRecursive("swingAxis");
                    break;
                default:
                    spinAxis = gameObject.transform.FindRecursive("spinAxis");
                    break;
            }

            Car carComponent;
            if (coasterCar.CoasterCarType == CoasterCarType.Spinning &&
                spinAxis != null)
            {
                var spinningCar = gameObject.AddComponent<SpinningCar>();
                spinningCar.carRotationAxis = spinAxis;
                spinningCar.angularFriction = coasterCar.SpinFriction;
                spinningCar.angularAcceleration = coasterCar.SpinStrength;
                spinningCar.symmetrySides = coasterCar.SpinSymmetrySides;

                carComponent = spinningCar;
            }
            else if (coasterCar.CoasterCarType == CoasterCarType.Swinging &&
                     swingAxis != null)
            {
                var suspendedCar = gameObject.AddComponent<SuspendedCar>();
                suspendedCar.swingAxis = swingAxis;
                suspendedCar.angularFriction = coasterCar.SpinFriction;
                suspendedCar.maxSwingAngle = coasterCar.SwingMaxAngle;
                suspendedCar.swingStrength = coasterCar.SwingStrength;
                suspendedCar.armLength = coasterCar.SwingArmLength;

                carComponent = suspendedCar;
            }
            else
            {
                // The ride name is compared as an exact literal, so only that ride gets GoKartsCar
                // and every other ride gets the base Car.
                if (asset.TrackedRideName == "Go-Karts")
                    carComponent = gameObject.AddComponent<GoKartsCar>();
                else
                    carComponent = gameObject.AddComponent<Car>();
            }

            // Runs for any non-swinging type that found spinAxis, so a plain Car also gets the
            // axis. For SpinningCar it repeats the assignment above.
            if (spinAxis != null)
                carComponent.carRotationAxis = spinAxis;

            carComponent.name = coasterCar.Guid;

            carComponent.offsetFront = coasterCar.OffsetFront;
            carComponent.offsetBack = coasterCar.OffsetBack;


            // One list serves both wheel searches. ToArray copies its contents, so the Clear
            // before the second search leaves the front array intact.
            List<Transform> items = new List<Transform>();
            Utility.recursiveFindTransformsStartingWith("WheelsFront", gameObject.transform, items);
            carComponent.frontAxisArray = items.ToArray();

            items.Clear();
            Utility.recursiveFindTransformsStartingWith("WheelsBack", gameObject.transform, items);
            carComponent.backAxisArray = items.ToArray();

            // Adds one RestraintRotationController per restraint entry, each naming its transform
            // and closing on the X axis only.
            foreach (var coasterRestraint in coasterCar.Restraints)
            {
                var restraintRotationController = gameObject.AddComponent<RestraintRotationController>();
                restraintRotationController.transformName = coasterRestraint.TransformName;
                restraintRotationController.closedAngles = new Vector3(coasterRestraint.ClosedAngle, 0f, 0f);
            }

            new MaterialDecorator().Decorate(gameObject, asset, bundle);
            new CustomColorDecorator().Decorate(gameObject, asset, bundle);
            new LightEffectsDecorator().Decorate(gameObject, asset, bundle);

            return carComponent;
        }
        catch (Exception e)
        {
            // Any exception while loading or configuring a car becomes a warning and a null
            // result, so the other cars of the train still load.
            Debug.LogWarning("Couldn't load coaster car: " + e.Message);
            return null;
        }
    }
}

public class TrashBinDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var trashBin = assetGO.AddComponent<TrashBin>();
        trashBin.categoryTag = "Path Attachments/Trash Bins";

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            trashBin.spawnSound = soundEvent;
    }
}

public class TvDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        // The optional "Screen" child gets the shared TV image material; without it the TV
        // component is still added.
        var transform = assetGO.transform.Find("Screen");
        if (transform != null)
        {
            transform.GetComponent<MeshRenderer>().sharedMaterial = AssetManager.Instance.tvImageMaterial;
        }

        var tv = assetGO.AddComponent<TV>();
        tv.canBuildAcrossPaths = true;
        tv.canBuildOnSlopes = true;
        tv.canBuildOnQueues = true;
        tv.categoryTag = "Path Attachments/Tv";

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            tv.spawnSound = soundEvent;
    }
}

public class TypeDecorator : IDecorator
{
    /// <summary>
    /// Maps each supported AssetType to a fresh decorator. Any other value, including an unset
    /// type, throws NonFatalException before the object is changed.
    /// </summary>
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        IDecorator decorator;

        switch (asset.Type)
        {
            case AssetType.Deco:
                decorator = new DecoDecorator();
                break;
            case AssetType.Wall:
                decorator = new WallDecorator();
                break;
            case AssetType.Trashbin:
                decorator = new TrashBinDecorator();
                break;
            case AssetType.Bench:
                decorator = new BenchDecorator();
                break;
            case AssetType.Fence:
                decorator = new FenceDecorator();
                break;
            case AssetType.Lamp:
                decorator = new LampDecorator();
                break;
            case AssetType.Sign:
                decorator = new SignDecorator();
                break;
            case AssetType.Tv:
                decorator = new TvDecorator();
                break;
            case AssetType.FlatRide:
                decorator = new FlatRideDecorator();
                break;
            case AssetType.ImageSign:
                decorator = new ImageSignDecorator();
                break;
            case AssetType.ParticleEffect:
                decorator = new ParticleEffectDecorator();
                break;
            default:
                throw new NonFatalException("Type is not set: " + asset.Type);
        }

        decorator.Decorate(assetGO, asset, assetBundle);
    }

    /// <summary>
    /// Creates the object for an asset, then decorates it. Prefab-based types instantiate a copy of
    /// Assets/Resources/AssetPack/{Guid}.prefab from the bundle. Example: a Fence asset gets new
    /// GameObject() and goes to FenceDecorator, while a Bench instantiates its prefab and goes to
    /// BenchDecorator.
    /// </summary>
    public static GameObject Decorate(Asset asset, AssetBundle bundle)
    {
        GameObject GO;
        switch (asset.Type)
        {
            case AssetType.Deco:
            case AssetType.Wall:
            case AssetType.Trashbin:
            case AssetType.Bench:
            case AssetType.Lamp:
            case AssetType.Sign:
            case AssetType.Tv:
            case AssetType.FlatRide:
            case AssetType.ImageSign:
                GO = Object.Instantiate(
                    bundle.LoadAsset<GameObject>($"Assets/Resources/AssetPack/{asset.Guid}.prefab"));
                break;
            case AssetType.Fence:
                GO = new GameObject();
                break;
            case AssetType.ParticleEffect:
                GO = Object.Instantiate(
                    bundle.LoadAsset<GameObject>($"Assets/Resources/AssetPack/{asset.Guid}.prefab"));
                break;
            default:
                throw new NonFatalException("Type is not set: " + asset.Type);
        }

        new TypeDecorator().Decorate(GO, asset, bundle);

        return GO;
    }
}

public class WallDecorator : IDecorator
{
    public void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle)
    {
        var wall = assetGO.AddComponent<Wall>();
        // The stored wall setting is cast straight to Wall.BlockedSide, so its numbers must match
        // that enum's values.
        wall.blockedSides = (Wall.BlockedSide)asset.WallSettings;

        // The Wall component is added before DecoDecorator runs, and grid and height settings are
        // written after it. If DecoDecorator touches the same fields, these values are the ones
        // left.
        new DecoDecorator().Decorate(assetGO, asset, assetBundle);

        wall.buildOnGrid = true;
        wall.defaultGridSubdivision = 1f;
        wall.defaultSnapToGridCenter = true;
        wall.height = asset.Height;

        if (SoundAssetManager.Instance.tryGetSpawnSoundEvent(asset.SpawnSound, out var soundEvent))
            wall.spawnSound = soundEvent;
    }
}
