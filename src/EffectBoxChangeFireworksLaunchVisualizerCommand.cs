/*
 * Chooses the launch visualizer of a fireworks entry. It is sent by reference name and resolved
 * through AssetManager when run. Run looks up the box and entry and makes sure fireworks settings
 * exist. It stores the visualizer only if the fireworks already set on the entry permit one, and
 * otherwise clears it. The result therefore depends on the fireworks chosen earlier: if the
 * command runs before any fireworks are set, the visualizer is left null.
 */
using UnityEngine;

public class EffectBoxChangeFireworksLaunchVisualizerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private string launchVisualizerReferenceName;


    public EffectBoxChangeFireworksLaunchVisualizerCommand()
    {
    }

    public EffectBoxChangeFireworksLaunchVisualizerCommand(EffectBox effectBox, EffectEntry effectEntry,
        FireworksLaunchVisualizer launchVisualizer)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.launchVisualizerReferenceName = launchVisualizer.getReferenceName();
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change fireworks launch visualizer command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change fireworks launch visualizer command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        if (settings == null)
        {
            settings = new Fireworks.Settings();
            effectEntry.setSettings(settings);
        }

        FireworksLaunchVisualizer launchVisualizer =
            ScriptableSingleton<AssetManager>.Instance.getReferenceableMonoBehaviour<
                FireworksLaunchVisualizer>(launchVisualizerReferenceName);

        // For example, with no fireworks set, or with fireworks whose canChangeLaunchVisualizer is
        // false, the requested visualizer is discarded and null is stored.
        if (settings.fireworks != null && settings.fireworks.canChangeLaunchVisualizer)
        {
            settings.setLaunchVisualizer(launchVisualizer);
        }
        else
        {
            settings.setLaunchVisualizer(null);
        }

        effectEntry.triggerAfterSettingsChanged();
    }
}
