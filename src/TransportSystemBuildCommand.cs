/*
 * Builds or deletes a run of transport blocks between two positions, reusing the connected-block
 * command and only supplying the transport system builder implementation.
 */
using UnityEngine;

[System.Serializable]
public class TransportSystemBuildCommand : ConnectedBlockBuildCommand {
    public TransportSystemBuildCommand() {
        
    }
    
    public TransportSystemBuildCommand(string referenceName, Vector3 startPosition, Vector3 endPosition, bool delete,
        bool buildStraight) : base(referenceName, startPosition, endPosition, delete, buildStraight) {
        
    }

    protected override BuilderImplementation<ConnectedBlockBuildCommandData> instantiateBuilderImplementation() {
        return new TransportSystemBuilderImplementation();
    }
}
