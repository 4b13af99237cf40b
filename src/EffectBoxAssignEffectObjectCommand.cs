/*
 * Run looks up the box, then the entry, then the effect object, in that order. At the first one it
 * cannot find, it logs a warning and drops the whole command, so nothing changes. An ID of 0
 * clears the entry, but only after the box and the entry are both found.
 */
using UnityEngine;

/// <summary>
/// Assigns the object an effect entry plays (a firework launcher, a speaker...), or clears it when
/// no object is given. The object is sent as the ID of the behaviour that carries the effect.
/// </summary>
public class EffectBoxAssignEffectObjectCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private uint effectObjectID;

    public EffectBoxAssignEffectObjectCommand()
    {
    }

    public EffectBoxAssignEffectObjectCommand(EffectBox effectBox, EffectEntry effectEntry, IEffect effectObject)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        // 0 marks no object, and run checks for it before looking up any effect object.
        effectObjectID = effectObject != null ? effectObject.getEffectBehaviour().objectID : 0;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box assign effect object command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        // The entry is matched only within this box's timeline.
        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box assign effect object command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        if (effectObjectID == 0)
        {
            effectEntry.clearEffect();
            return;
        }

        SerializedMonoBehaviour target = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(effectObjectID);
        // The effect can be any component on the behaviour found by ID. A behaviour without an
        // IEffect component drops the command, just as a missing object does.
        IEffect effect = target != null ? target.GetComponent<IEffect>() : null;
        if (effect == null)
        {
            Debug.LogWarning("Dropped effect box assign effect object command. Could not find effect object by id: " + effectObjectID);
            return;
        }

        effectEntry.setEffect(effect);
    }
}
