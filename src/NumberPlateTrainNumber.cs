/*
 * Number plate that shows its parent Train's trainNumber plus one when the object event system
 * fires its start event. Without a parent Train, it is left unchanged.
 */
using UnityEngine;

public class NumberPlateTrainNumber : NumberPlate, IStartEvent, IEventedObject
{
    protected override void Awake()
    {
        base.Awake();
        ObjectEventManager.add(this);
    }

    public void eventStart()
    {
        Train componentInParent = this.GetComponentInParent<Train>();
        if (!(componentInParent != null))
            return;
        setNumber(componentInParent.trainNumber + 1);
    }
}
