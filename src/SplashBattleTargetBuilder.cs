/*
 * Deco placement tool whose single build command ties the target to the assigned splash battle, at
 * the snapped ghost position and current facing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SplashBattleTargetBuilder : DecoBuilder
{
    [System.NonSerialized]
    public SplashBattle splashBattle;

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new SplashBattleTargetBuildCommand(builtObjectGO.getReferenceName(), splashBattle, makeValidBuildPosition(ghostPos), forward);
    }
}
