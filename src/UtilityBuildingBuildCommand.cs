/*
 * Describes placing a utility building by reference name, position and forward vector. Data holds
 * these values, and instantiateBuilderImplementation supplies a
 * UtilityBuildingBuilderImplementation for the AbstractBuildCommand base. Unlike the tracked ride
 * build command, orientation is stored as a forward direction rather than a rotation.
 */
using System;
using UnityEngine;
using Parkitect.UI;

[Serializable]
public class UtilityBuildingBuildCommand : AbstractBuildCommand<UtilityBuildingBuildCommand.Data> {

    [Serializable]
    [CommandData]
    public struct Data {
        public string referenceName;
        public Vector3 position;
        public Vector3 forward;
    }

    public UtilityBuildingBuildCommand() {
    }

    public UtilityBuildingBuildCommand(string referenceName, Vector3 position, Vector3 forward) {
        data = new Data() {
            referenceName = referenceName, position = position, forward = forward,
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation() {
        return new UtilityBuildingBuilderImplementation();
    }
}
