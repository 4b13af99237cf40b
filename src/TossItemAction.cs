/*
 * Tosses an item named in the data context. initialize resolves the item once. run queues the toss
 * on the main thread and succeeds only if the person still holds the item; otherwise it fails.
 */
using BehaviourTree;
using UnityEngine;

public class TossItemAction : Node
{
    protected Item item;

    private string inItem;
    private Vector3 rotationAxis;

    /// <summary>
    /// Defaults the rotation axis to Vector3.one.
    /// </summary>
    public TossItemAction(string inItem) : this(inItem, Vector3.one)
    {

    }

    public TossItemAction(string inItem, Vector3 rotationAxis)
    {
        this.inItem = inItem;
        this.rotationAxis = rotationAxis;
    }

    public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        item = dataContext.get<Item>(inItem);
    }

    protected override Result run(float deltaTime, DataContext dataContext)
    {
        if (dataContext.person.isInInventory(item))
        {
            ExecuteOnMainThread.add<ActionTossItem>().set(dataContext.person, item, rotationAxis);
            return Result.SUCCESS;
        }

        return Result.FAILED;
    }
}
