/*
 * Places one transport block at a position, facing and slope; it differs from the range command
 * only in creating the builder implementation with buildIndividual set.
 */
using UnityEngine;

[System.Serializable]
public class TransportSystemBuildIndividualCommand : ConnectedBlockBuildIndividualCommand {

    public TransportSystemBuildIndividualCommand() {
        
    }
    
    public TransportSystemBuildIndividualCommand(string referenceName, Vector3 position, Vector3 forward, float slopeDeltaHeight) : base(referenceName, position, forward, slopeDeltaHeight) {
        
    }

    protected override BuilderImplementation<ConnectedBlockBuildCommandData> instantiateBuilderImplementation() {
        return new TransportSystemBuilderImplementation(){
            buildIndividual = true
        };
    }
}
