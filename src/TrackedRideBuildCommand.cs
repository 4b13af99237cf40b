/*
 * Describes placing a tracked ride by reference name, position and rotation. Data holds these
 * values, and instantiateBuilderImplementation supplies a TrackedRideBuilderImplementation for the
 * AbstractBuildCommand base to work with.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackedRideBuildCommand : AbstractBuildCommand<TrackedRideBuildCommand.Data> {
    [Serializable]
    [CommandData]
    public struct Data {
        public string referenceName;
        public Vector3 position;
        public Quaternion rotation;
    }

    public TrackedRideBuildCommand() : base() {
    }

    public TrackedRideBuildCommand(string referenceName, Vector3 position, Quaternion rotation) {
        data = new Data() {
            referenceName = referenceName,
            position = position,
            rotation = rotation,
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation() {
        return new TrackedRideBuilderImplementation();
    }
}
