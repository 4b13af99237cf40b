/*
 * Carries the data for building a fence: a reference name, colors, a list of positions and one
 * forward direction. The build itself is done by the FenceBuilderImplementation that
 * instantiateBuilderImplementation returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class FenceBuildCommand : AbstractBuildCommand<FenceBuildCommand.Data>
{    
    [Serializable, CommandData]
    public struct Data
    {
        public string referenceName;
        public Color[] colors;

        public Vector3[] positions;
        public Vector3 forward;
    }
    
    public FenceBuildCommand()
    {
    }

    public FenceBuildCommand(string referenceName, List<Vector3> positions, Vector3 forward, Color[] colors)
    {
        this.data = new Data
        {
            referenceName = referenceName,
            positions = positions.ToArray(),
            forward = forward,
            colors = colors
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new FenceBuilderImplementation();
    }
}
