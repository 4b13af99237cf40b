using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Removes a whole selection of objects as one command. Objects already gone, or no longer
/// removable by the player, when it runs are skipped.
/// </summary>
public class BulldozeCommand : OrderedCommand
{
    [SerializeField] private List<uint> objectIDs = new List<uint>();

    public void addObject(BuildableObject buildableObject)
    {
        objectIDs.Add(buildableObject.objectID);
    }

    public override void run()
    {
        foreach (uint objectID in objectIDs)
        {
            BuildableObject buildableObject = GameController.Instance.getSerializedObject<BuildableObject>(objectID);
            if (buildableObject != null && buildableObject.canBeDestroyedByPlayer())
            {
                buildableObject.destruct();
            }
        }
    }
}
