/*
 * Carries a flat ride placement (prefab reference name, position and facing) as serializable
 * command data and turns it into a built ride. The command creates a
 * FlatRideBuilderImplementation, whose build yields one instantiated and initialized ride. That
 * implementation also scales the build feedback to the ride's real footprint: dust puffs along
 * every edge tile, and camera shake and shock that grow with the tile area.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlatRideBuilderImplementation : BuilderImplementation<FlatRideBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesRideGO;
    }

    protected override CaldavoEvent getDefaultSpawnSound()
    {
        return ScriptableSingleton<SoundAssetManager>.Instance.buildRide;
    }

    protected override void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
    {
        FlatRide flatRideInstance = builtObjectInstance as FlatRide;

        int xSize = flatRideInstance.getXSizeReal();
        int zSize = flatRideInstance.getZSizeReal();

        // Each x puts dust on both z-edges and each z puts dust on both x-edges, so corner tiles
        // get two puffs, one per outward direction; a 3x2 ride spawns 3*2 + 2*2 = 10 puffs.
        for (int x = 0; x < xSize; x++)
        {
            spawnDustAt(flatRideInstance, x, 0, Vector3.back);
            spawnDustAt(flatRideInstance, x, zSize-1, Vector3.forward);
        }
        
        for (int z = 0; z < zSize; z++)
        {
            spawnDustAt(flatRideInstance, 0, z, Vector3.left);
            spawnDustAt(flatRideInstance, xSize-1, z, Vector3.right);
        }
    }

    private void spawnDustAt(FlatRide flatRideInstance, int x, int z, Vector3 direction)
    {
        Vector3 tilePos = flatRideInstance.getTilePos(x, z);
        GameObject particle = Object.Instantiate(getDefaultSpawnParticles());
        // Shifting by half the direction moves the puff from the tile centre to the tile's outer
        // edge, and the puff then faces outward.
        particle.transform.position = tilePos + direction / 2f;
        particle.transform.forward = direction;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        FlatRide flatRideInstance = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<FlatRide>(data.referenceName);

        flatRideInstance.transform.position = data.position;
        flatRideInstance.transform.forward = data.forward;
        flatRideInstance.Initialize();

        // The info window opens only for the player who issued the command, and never while a
        // replay is running.
        if (triggeredFromCommand.isOwnCommand && !triggeredFromCommand.isReplayCommand)
        {
            flatRideInstance.onOpenInfoWindow();    
        }
        
        
        yield return flatRideInstance;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        FlatRide flatRide = builtObjectInstance as FlatRide;
        // Shake grows linearly with the footprint area; a 4x5 ride gives 20 * 0.005 = 0.1.
        return flatRide.getXSizeReal() * flatRide.getZSizeReal() * 0.005f;
    }

    protected override float getShockAmount(BuildableObject builtObjectInstance)
    {
        FlatRide flatRide = builtObjectInstance as FlatRide;
        // The integer division runs before Max, so every area below 40 gives 1; a 10x10 ride gives
        // 100 / 20 = 5.
        return Mathf.Max(1, flatRide.getXSizeReal() * flatRide.getZSizeReal() / 20);
    }
}

[System.Serializable]
public class FlatRideBuildCommand : AbstractBuildCommand<FlatRideBuildCommand.Data>
{
    public FlatRideBuildCommand()
    {
    }

    public FlatRideBuildCommand(string referenceName, Vector3 position, Vector3 forward)
    {
        data = new Data
        {
            referenceName = referenceName,
            position = position,
            forward = forward
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new FlatRideBuilderImplementation();
    }

    [System.Serializable]
    [CommandData]
    public struct Data
    {
        public string referenceName;
        public Vector3 position;
        public Vector3 forward;
    }
}
