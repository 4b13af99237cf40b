/*
 * Builds the entrance or exit described by a FlatRideEntranceExitBuildCommand. It resolves the
 * ride from the command's stored ID, places the prefab at the given position and facing, and
 * assigns the ride as its attraction before Initialize runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlatRideEntranceExitBuilderImplementation : BlockBuilderImplementation
{
    protected override IEnumerable<BuildableObject> build()
    {
        FlatRideEntranceExitBuildCommand castCommand = triggeredFromCommand as FlatRideEntranceExitBuildCommand;
        FlatRide flatRide = GameController.Instance.getSerializedObject<FlatRide>(castCommand.flatRideID);
        EntranceExit entranceExit = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<EntranceExit>(data.referenceName);
        
        entranceExit.transform.position = data.position;
        entranceExit.transform.forward = data.forward;
        entranceExit.attraction = flatRide;
        entranceExit.Initialize();

        yield return entranceExit;
    }
}
