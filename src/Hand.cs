/*
 * Models one hand of a person: the item it holds plus the animator parameter hashes for carrying.
 * Assigning ItemInHand disposes of the previous item and then calls person.onChangeCarriedItem, so
 * the person can update its visuals and animation.
 */
using UnityEngine;

public class Hand : SerializedRawObject
{
    public Transform transform { get; private set; }

    public int animationParamIsCarryingItem { get; private set; }

    public int animationParamIsCarryingTool { get; private set; }

    public Person person { get; private set; }

    private Item __itemInHand;

    public enum Side
    {
        LEFT,
        RIGHT
    }

    [SerializedReference]
    public Item ItemInHand
    {
        get
        {
            return this.__itemInHand;
        }
        set
        {
            // Assigning the item the hand already holds does nothing and sends no notification.
            if (this.__itemInHand != value)
            {
                Item itemInHand = this.__itemInHand;
                if (itemInHand != null)
                {
                    // An old item that is still in the person's inventory is only hidden; one that
                    // is not in it gets animatedKill.
                    if (person.isInInventory(itemInHand))
                    {
                        this.__itemInHand.hide(!person.isVisible);
                    }
                    else
                    {
                        this.__itemInHand.animatedKill(0f);
                    }
                }
                this.__itemInHand = value;
                person.onChangeCarriedItem(this);
            }
        }
    }

    public bool IsCarryingItemInHand
    {
        get
        {
            return this.__itemInHand != null;
        }

    }

    public Hand(Transform transform, Person person, int animationParamIsCarryingItem, int animationParamIsCarryingTool)
    {
        this.transform = transform;
        this.person = person;
        this.animationParamIsCarryingItem = animationParamIsCarryingItem;
        this.animationParamIsCarryingTool = animationParamIsCarryingTool;
    }

    public void dontCarryAnyItemInHand()
    {
        if (this.__itemInHand != null)
        {
            // Removal and the animator reset are queued for the main thread rather than done here,
            // and the reset is queued even when the hand is empty.
            ExecuteOnMainThread.add<ActionRemoveItemFromHand>().set(this);
        }

        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, animationParamIsCarryingItem, false);
    }

    public void detachItemWithoutHiding()
    {
        // This bypasses the ItemInHand setter, so the old item is neither hidden nor killed, but
        // the person is still notified.
        this.__itemInHand = null;
        person.onChangeCarriedItem(this);
    }
}
