using UnityEngine;

/// <summary>
/// Builds a single connected block at position, facing forward and rising by slopeDeltaHeight.
/// </summary>
[System.Serializable]
public abstract class ConnectedBlockBuildIndividualCommand : AbstractBuildCommand<ConnectedBlockBuildCommandData>
{
    public ConnectedBlockBuildIndividualCommand()
    {
    }

    public ConnectedBlockBuildIndividualCommand(string referenceName, Vector3 position, Vector3 forward, float slopeDeltaHeight)
    {
        this.data = new ConnectedBlockBuildCommandData()
        {
            referenceName = referenceName,
            startPosition = position,
            endPosition = position,
            forward = forward,
            slopeDeltaHeight = slopeDeltaHeight
        };
    }
}
