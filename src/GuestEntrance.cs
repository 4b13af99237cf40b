/*
 * Path piece that marks the terrain at its center as fence-dirty both when initialized and when
 * killed.
 */
using UnityEngine;

public class GuestEntrance : Path
{
    public override void Initialize()
    {
        base.Initialize();

        gameController.park.getTerrain(centerPosition).FencesDirty = true;
    }

    protected override void onKill()
    {
        base.onKill();

        gameController.park.getTerrain(centerPosition).FencesDirty = true;
    }
}
