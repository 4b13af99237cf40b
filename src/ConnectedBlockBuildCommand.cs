using UnityEngine;

/// <summary>
/// Builds, or with delete removes, a line of connected blocks (paths, transport tracks) dragged
/// from startPosition to endPosition.
/// </summary>
[System.Serializable]
public abstract class ConnectedBlockBuildCommand : AbstractBuildCommand<ConnectedBlockBuildCommandData>
{
    public ConnectedBlockBuildCommand()
    {
    }

    public ConnectedBlockBuildCommand(string referenceName, Vector3 startPosition, Vector3 endPosition, bool delete, bool buildStraight)
    {
        this.data = new ConnectedBlockBuildCommandData()
        {
            referenceName = referenceName,
            startPosition = startPosition,
            endPosition = endPosition,
            delete = delete,
            buildStraight = buildStraight
        };
    }
}
