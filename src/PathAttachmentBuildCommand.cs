/*
 * Describes one path attachment to build: the prefab reference name, the object ID of the target
 * path instead of the path itself, the side on that path, and optional custom colors. It builds
 * through PathAttachmentBuilderImplementation.
 */
using UnityEngine;

[System.Serializable]
public class PathAttachmentBuildCommand : AbstractBuildCommand<PathAttachmentBuildCommand.Data>
{
    public PathAttachmentBuildCommand()
    {
    }

    public PathAttachmentBuildCommand(string referenceName, Path attachToPath, int side, Color[] colors)
    {
        data = new Data
        {
            referenceName = referenceName,
            pathID = attachToPath.objectID,
            side = side,
            colors = colors,
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new PathAttachmentBuilderImplementation();
    }

    [System.Serializable]
    [CommandData]
    public struct Data
    {
        public string referenceName;
        public uint pathID;
        public int side;
        public Color[] colors;
    }
}
