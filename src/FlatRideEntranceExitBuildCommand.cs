/*
 * A block build command that also stores the object ID of the flat ride the entrance or exit
 * belongs to. It builds through FlatRideEntranceExitBuilderImplementation, which looks the ride up
 * again by that ID.
 */
using UnityEngine;

[System.Serializable]
public class FlatRideEntranceExitBuildCommand : BlockBuildCommand
{
    public uint flatRideID;

    public FlatRideEntranceExitBuildCommand()
    {
    }
    
    public FlatRideEntranceExitBuildCommand(FlatRide flatRide, string referenceName, Vector3 position, Vector3 forward) : base(referenceName, position, forward)
    {
        this.flatRideID = flatRide.objectID;
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation()
    {
        return new FlatRideEntranceExitBuilderImplementation();
    }
}
