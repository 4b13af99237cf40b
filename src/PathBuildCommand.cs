/*
 * Defines a serializable command for dragging a path from a start point to an end point, or
 * deleting along that line. Besides the base drag data it carries pathData, which holds the style
 * ID, colors and tunnel flag. It hands pathData to the PathBuilderImplementation it creates to
 * carry out the build.
 */
using UnityEngine;

[System.Serializable]
public class PathBuildCommand : ConnectedBlockBuildCommand
{
    [SerializeField]
    protected PathBuildCommandData pathData;

    public PathBuildCommand()
    {
    }

    public PathBuildCommand(string referenceName, Vector3 startPosition, Vector3 endPosition, Color[] colors, string pathStyleID, bool delete, bool buildStraight, bool alwaysUseTunnels) : base(referenceName, startPosition, endPosition, delete, buildStraight)
    {
        // Only path-specific values go into pathData. Positions and the delete and straight flags
        // go to the base command.
        this.pathData = new PathBuildCommandData()
        {
            pathStyleID = pathStyleID,
            colors = colors,
            alwaysUseTunnels = alwaysUseTunnels
        };
    }

    protected override BuilderImplementation<ConnectedBlockBuildCommandData> instantiateBuilderImplementation()
    {
        return new PathBuilderImplementation()
        {
            pathData = pathData
        };
    }

    public override string ToString()
    {
        // Output looks like base text + " delete straight 'name' from (x, y, z) to (x, y, z)".
        // Each flag word appears only when set, and the "R" format prints the positions in
        // round-trip precision.
        return base.ToString() + (data.delete ? " delete" : "") + (data.buildStraight ? " straight" : "") + " '" + data.referenceName + "' from " + data.startPosition.ToString("R") + " to " + data.endPosition.ToString("R");
    }
}
