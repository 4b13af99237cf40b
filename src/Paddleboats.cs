/*
 * Adds an analog clock to the paddleboat station and places it beside the last platform tile each
 * time the platform tiles are spawned.
 */
using TMPro;
using UnityEngine;

public class Paddleboats : BoatRide
{
    private Deco clock;

    protected override void spawnStationPlatformTiles(int length)
    {
        base.spawnStationPlatformTiles(length);

        // The clock is created only once and excluded from refunds, saving and player removal;
        // later calls only move it.
        if (clock == null)
        {
            clock = AssetManager.Instance.instantiatePrefab<Deco>(Prefabs.AnalogClock);
            clock.canBeRefunded = false;
            clock.dontSerialize = true;
            clock.setCanBeDestroyedByPlayer(false);
            clock.isPreview = isPreview;
            clock.transform.parent = transform;
            clock.Initialize();
        }

        // Assumes at least one platform tile exists.
        var lastStationTile = stationPlatformTiles[stationPlatformTiles.Count - 1];

        var position = lastStationTile.transform.position
                       + lastStationTile.transform.right * 0.39f
                       - lastStationTile.transform.forward * 0.30f;
        position.y = lastStationTile.getTopSideY(position);

        clock.transform.position = position;
    }
}
