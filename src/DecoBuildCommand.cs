using UnityEngine;

/// <summary>
/// Places one deco with the given rotation (in degrees), size and colours; the ghost's velocity at
/// placement is handed on to the deco's spawn animation.
/// </summary>
[System.Serializable]
public class DecoBuildCommand : AbstractBuildCommand<DecoBuildCommand.Data>
{
    [System.Serializable, CommandData]
    public struct Data
    {
        public string referenceName;
        public Vector3 position;
        public Vector3 eulerAngles;
        public Vector3 ghostVelocity;
        public float size;
        public Color[] colors;
    }

    public DecoBuildCommand()
    {
    }

    public DecoBuildCommand(string referenceName, Vector3 position, Vector3 eulerAngles, Vector3 ghostVelocity, float size, Color[] colors)
    {
        this.data = new Data
        {
            referenceName = referenceName,
            position = position,
            eulerAngles = eulerAngles,
            ghostVelocity = ghostVelocity,
            size = size,
            colors = colors
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new DecoBuilderImplementation();
    }
}
