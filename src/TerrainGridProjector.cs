/*
 * Grid projector that also stays active while its settings flag is on, in addition to the base
 * flags.
 */
using UnityEngine;

public class TerrainGridProjector : TerrainGridBuilderProjector
{

    protected bool enabledFromSettings;

    public void setEnabledFromSettings(bool enabledFromSettings)
    {
        this.enabledFromSettings = enabledFromSettings;

        this.updateEnabledState();
    }

    protected override bool isEnabled()
    {
        return this.enabledFromSettings || base.isEnabled();
    }
}
