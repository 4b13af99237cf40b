/*
 * A list of deliveries waiting at one pickup position, which raises onStackChanged whenever the
 * list changes. Adding and removing both fire the event and tell the delivery that it was put on
 * or taken off this stack. Savegames store only the delivery IDs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DeliveryStack : SerializedRawObject
{
    public delegate void OnStackChangedHandler();

    public event OnStackChangedHandler onStackChanged;
    public List<ResourceDelivery> deliveries = new List<ResourceDelivery>();
    public Vector3 pickupPosition { get; private set; }

    
    /// <summary>
    /// There is no duplicate check, so adding the same delivery twice leaves two entries.
    /// </summary>
    public void addDelivery(ResourceDelivery delivery)
    {
        deliveries.Add(delivery);
        stackChanged();
        delivery.onHasBeenPutOnStack(this);
    }

    public void removeDelivery(ResourceDelivery delivery)
    {
        // The callbacks run only when the delivery was found; List.Remove drops just its first
        // occurrence.
        if (deliveries.Remove(delivery))
        {
            delivery.onHasBeenRemovedFromStack(this);
            stackChanged();
        }
    }

    private void stackChanged()
    {
        if (onStackChanged != null)
        {
            onStackChanged();
        }
    }

    public void setPickupPosition(Vector3 position)
    {
        pickupPosition = position;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values.Add("deliveries", deliveries.Select(delivery => delivery.getId()).ToArray());
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // IDs are resolved after the whole save is loaded, so deliveries loaded later can be
        // found; IDs that no longer point to a live delivery are skipped.
        Deserializer.Instance.addAfterDeserializationHandler(() =>
        {
            foreach (string deliveryId in (List<object>)values["deliveries"])
            {
                ResourceDelivery delivery = Deserializer.Instance.resolveReference<ResourceDelivery>(deliveryId);
                if (SerializedMonoBehaviour.exists(delivery))
                {
                    // Going through addDelivery fires onStackChanged and the delivery's own
                    // callback, just as for a fresh delivery.
                    addDelivery((ResourceDelivery) delivery);
                }
            }
        });
    }
}
