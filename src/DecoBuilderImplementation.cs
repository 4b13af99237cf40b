/*
 * Builds one Deco from a DecoBuildCommand's data. It instantiates the prefab by reference name,
 * applies position, rotation and size, initializes it, then applies colors and yields the single
 * object. The spawn animation waits for the object's OnStarted event and uses the ghost's
 * velocity.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using Math = System.Math;

public class DecoBuilderImplementation : BuilderImplementation<DecoBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }

    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
        builtObject.OnStarted += () => (builtObject as Deco).startAnimateSpawn(data.ghostVelocity);
    }


    protected override IEnumerable<BuildableObject> build()
    {
        Deco deco = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Deco>(data.referenceName);
        deco.transform.position = data.position;
        // The stored angles are in degrees, but Unity.Mathematics expects radians.
        deco.transform.rotation = quaternion.Euler(math.radians((Vector3) data.eulerAngles));
            
        CustomSize customSize = deco.GetComponent<CustomSize>();
        // The size goes to whichever of CustomSize and CustomParticleSystemSettings exist, and is
        // set before Initialize, while colors are set after it.
        customSize?.setValue(data.size);
                
        CustomParticleSystemSettings particleSettings = deco.GetComponent<CustomParticleSystemSettings>();
        particleSettings?.setValue(data.size);
        
        deco.Initialize();

        if (data.colors != null)
        {
            deco.GetComponent<CustomColors>()?.setColors(data.colors, false);
        }

        yield return deco;
    }

    protected override float getGhostOffsetY()
    {
        return 0;
    }
}
