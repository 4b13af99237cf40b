/*
 * Carries out a spawn build command: it instantiates the named spawn prefab, applies the command's
 * position and facing, initializes it and yields it as the single built object, using plop
 * particles.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnBuilderImplementation : BuilderImplementation<SpawnBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesGO;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        Spawn spawn = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Spawn>(data.referenceName);
        spawn.transform.position = data.position;
        spawn.transform.forward = data.forward;
        spawn.Initialize();
        yield return spawn;
    }
}
