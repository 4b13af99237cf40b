/*
 * Builds a splash battle target from its command data. The battle is resolved by ID first, and if
 * it is gone a warning is logged and nothing is yielded. Otherwise the prefab is placed, linked to
 * the battle before Initialize, and returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SplashBattleTargetBuilderImplementation : BuilderImplementation<SplashBattleTargetBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        SplashBattle splashBattleInstance = GameController.Instance.getSerializedObject<SplashBattle>(data.splashBattleID);
        
        if (splashBattleInstance == null)
        {
            Debug.LogWarning("Could not find object by id: " + data.splashBattleID);
            yield break;            
        }
        
        SplashBattleTarget splashBattleTarget = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<SplashBattleTarget>(data.referenceName);

        splashBattleTarget.transform.position = data.position;
        splashBattleTarget.transform.forward = data.forward;
        splashBattleTarget.setSplashBattle(splashBattleInstance);
        splashBattleTarget.Initialize();

        yield return splashBattleTarget;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        // A fixed shake that does not depend on the object's size, the same value the ride camera
        // and path attachment builders use.
        return 0.005f;
    }
}
