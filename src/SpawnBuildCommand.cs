/*
 * Build command for a spawned object. The constructor packs a reference name, position and forward
 * vector into Data, and instantiateBuilderImplementation supplies a SpawnBuilderImplementation to
 * act on it.
 */
using System;
using Parkitect.UI;
using UnityEngine;

[Serializable]
public class SpawnBuildCommand : AbstractBuildCommand<SpawnBuildCommand.Data> {
    public SpawnBuildCommand() { }

    public SpawnBuildCommand(string referenceName, Vector3 position, Vector3 forward) {
        data = new Data {
            referenceName = referenceName,
            position = position,
            forward = forward
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation() {
        return new SpawnBuilderImplementation();
    }

    /// <summary>
    /// Unlike the ride camera and splash battle target data, this carries no ID of another object.
    /// </summary>
    [Serializable]
    [CommandData]
    public struct Data {
        public string referenceName;
        public Vector3 position;
        public Vector3 forward;
    }
}
