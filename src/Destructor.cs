/*
 * Destructs the objects of one list over several update events, then unregisters and destroys its
 * own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class Destructor : MonoBehaviour, IUpdateEvent, IEventedObject
{
    private IList<BuildableObject> toDestroy;
    private int index = 0;

    /// <inheritdoc />
    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    public void destruct(IList<BuildableObject> toDestroy)
    {
        // The list is kept by reference and read again on each update.
        this.toDestroy = toDestroy;
        ObjectEventManager.add(this);
        DestructManager.Instance.destructStart();
    }
    
    public void eventUpdate()
    {
        while (index < toDestroy.Count)
        {
            // After each destruct, the loop stops for this update when index is a multiple of 9 /
            // currentDestructorCount + 1, using integer division: 10 with one destructor, 4 with
            // three, 1 with ten or more.
            if (toDestroy[index] != null)
            {
                toDestroy[index].destruct();

                //dynamically pause destruction for multiple destructors
                if (index % (9/DestructManager.Instance.currentDestructorCount + 1) == 0) break;
            }
            index++;
        }

        if (index >= toDestroy.Count)
        {
            DestructManager.Instance.destructDone();
            ObjectEventManager.remove(this);
            Destroy(gameObject);
        }
    }
}
