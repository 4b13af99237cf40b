/*
 * Defines a serializable command that places one path block at a position with a forward direction
 * and a slope height. Its pathData holds style, colors and tunnel flag, and is passed to a
 * PathBuilderImplementation marked for individual building.
 */
using UnityEngine;

[System.Serializable]
public class PathBuildIndividualCommand : ConnectedBlockBuildIndividualCommand
{
    [SerializeField]
    protected PathBuildCommandData pathData;

    public PathBuildIndividualCommand()
    {
    }

    public PathBuildIndividualCommand(string referenceName, Vector3 position, Vector3 forward, float slopeDeltaHeight, Color[] colors, string pathStyleID, bool alwaysUseTunnels) : base(referenceName, position, forward, slopeDeltaHeight)
    {
        // The style and tunnel data are packed the same way as in PathBuildCommand, so both kinds
        // of command feed the implementation the same structure.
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
            pathData = pathData,

            //flag has to be set to trigger individual build stuff
            buildIndividual = true
        };
    }
}
