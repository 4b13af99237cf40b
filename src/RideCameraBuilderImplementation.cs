/*
 * Builds a ride camera from RideCameraBuildCommand data. It resolves the track segment by ID, then
 * places the prefab, links it to that segment and initializes it. A small fixed shake is used
 * whatever the object's size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RideCameraBuilderImplementation : BuilderImplementation<RideCameraBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        TrackSegment4 trackSegmentInstance = GameController.Instance.getSerializedObject<TrackSegment4>(data.trackSegmentID);
        
        // If the segment no longer resolves, a warning is logged and the enumeration ends without
        // yielding, so nothing is built.
        if (trackSegmentInstance == null)
        {
            Debug.LogWarning("Could not find object by id: " + data.trackSegmentID);
            yield break;            
        }
        
        RideCamera rideCamera = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<RideCamera>(data.referenceName);

        rideCamera.transform.position = data.position;
        rideCamera.transform.forward = data.forward;
        rideCamera.setTrackSegment(trackSegmentInstance);
        rideCamera.Initialize();
        
        yield return rideCamera;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        return 0.005f;
    }
}
