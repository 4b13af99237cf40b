using UnityEngine;

/// <summary>
/// Invisible endpoint used so transport tiles can connect to buildings.
/// </summary>
[DontSerialize]
public class TransportSystemConnector : TransportSystem
{
    //transport system connector are never visible anyway, so don't spawn tile
    protected override void spawnCorrectTile()
    {}
    
    //code further up the hierarchy checks block type nonetheless, so no check here, as we want to collide with TS
    protected override bool isAllowedToBuildUnderground()
    {
        return true;
    }
}
