/*
 * Assigns a fireworks asset to an entry. The command carries the asset's reference name rather
 * than the object and resolves it through AssetManager when run. Run finds the box and entry,
 * makes sure fireworks settings exist and stores the asset. It may then recompute the entry
 * duration before calling triggerAfterSettingsChanged.
 */
using UnityEngine;

public class EffectBoxChangeFireworksCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private string fireworksReferenceName;


    public EffectBoxChangeFireworksCommand()
    {
    }

    public EffectBoxChangeFireworksCommand(EffectBox effectBox, EffectEntry effectEntry, Fireworks fireworks)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.fireworksReferenceName = fireworks.getReferenceName();
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change fireworks command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change fireworks command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        if (settings == null)
        {
            settings = new Fireworks.Settings();
            effectEntry.setSettings(settings);
        }

        Fireworks fireworks =
            ScriptableSingleton<AssetManager>.Instance.getReferenceableMonoBehaviour<Fireworks>(fireworksReferenceName);
        settings.setFireworks(fireworks);

        // For fireworks whose duration can't be changed, the duration follows the stored launch
        // height. A height of 0 or less leaves the duration as it was.
        if (!fireworks.canChangeDuration && settings.launchHeight > 0)
        {
            effectEntry.setDuration(FireworksLaunch.calculateDuration(settings.launchHeight));
        }

        effectEntry.triggerAfterSettingsChanged();
    }
}
