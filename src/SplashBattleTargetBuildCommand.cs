/*
 * Build command for a splash battle target. The constructor packs a reference name, the owning
 * splash battle's object ID, a position and a forward vector into Data, and
 * instantiateBuilderImplementation supplies a SplashBattleTargetBuilderImplementation to act on
 * it.
 */
using System;
using Parkitect.UI;
using UnityEngine;

[Serializable]
public class SplashBattleTargetBuildCommand : AbstractBuildCommand<SplashBattleTargetBuildCommand.Data> {
    public SplashBattleTargetBuildCommand() { }

    public SplashBattleTargetBuildCommand(string referenceName, SplashBattle splashBattle, Vector3 position, Vector3 forward) {
        // Only the splash battle's objectID goes into Data; the splash battle object itself is not
        // kept.
        data = new Data {
            referenceName = referenceName,
            splashBattleID = splashBattle.objectID,
            position = position,
            forward = forward
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation() {
        return new SplashBattleTargetBuilderImplementation();
    }

    [Serializable]
    [CommandData]
    public struct Data {
        public string referenceName;
        public uint splashBattleID;
        public Vector3 position;
        public Vector3 forward;
    }
}
