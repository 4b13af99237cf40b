/*
 * Carries a resource delivery in two legs. The tree paths to the pickup position and picks up the
 * item, then paths to the receiving building's center. The pickup's success handler sets
 * pickedUpItem and writes the second target into the data context, so the second path search has a
 * target only after a successful pickup. Finishing queues the hand-over for a Handyman and then
 * switches to TurnAroundBehaviour. A failure after pickup raises a thought and a throttled
 * notification, and leaving while still carrying the delivery queues its reset.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Events;

public class DeliverResourcesBehaviour : ExecuteJobBehaviour {
    /// <summary>
    /// This is true once the item is in hand. It is saved only in multiplayer snapshots and
    /// otherwise reset by Initialize, and onFailed uses it to tell a failed pickup from a failed
    /// drop-off.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private bool pickedUpItem;

    protected override BehaviourTree.Node setupTree() {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("deliveryPosition", "path", true),
            new FollowBlockPathAction("path"),
            new WalkToPositionAction("deliveryPosition", 0.2f, false),
            new PickupItemAction("delivery").withSuccessHandler(setDeliverToPosition),
            new FindBlockPathAction("deliverToPosition", "path", true),
            new FollowBlockPathAction("path")
        );
    }

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            pickedUpItem = false;

            ResourceDelivery delivery = (job as DeliveryJob).resourceDelivery;
            dataContext.set("deliveryPosition", delivery.getPickupPosition());
            dataContext.set("delivery", delivery);
        }
    }

    protected override void onFailed() {
        base.onFailed();

        // Only a failure while carrying the crate is reported; failing on the way to the pickup
        // raises nothing here.
        if (pickedUpItem) {
            var delivery = (job as DeliveryJob).resourceDelivery;

            if (SerializedMonoBehaviour.exists(delivery)) {
                person.think(new Thought(GlobalStrings.getCantReachString(delivery.deliverTo.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, delivery.deliverTo));

                var id = "CantDeliverDelivery";
                // The notification is raised only when the global bar reports no cooldown for this
                // id within 600, which keeps several stuck haulers from repeating it. The
                // notification points at the pickup position.
                if (!NotificationBar.Instance.global.hasCooldownOn(id, 600f))
                    ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(id, new Notification(
                        I18N.GetString("{0} can't deliver resources to {1}.", person.getNameForUI(), delivery.deliverTo.getCustomizedColorizedName()),
                        I18N.GetString("Make sure there is a path leading to the destination of this delivery.")
                        , Notification.Type.DEFAULT, delivery.getPickupPosition()
                    ));
            }
        }
    }

    private void setDeliverToPosition() {
        pickedUpItem = true;
        ResourceDelivery delivery = (job as DeliveryJob).resourceDelivery;
        dataContext.set("deliverToPosition", delivery.deliverTo.centerPosition);
    }

    private void deliverToShop() {
        ResourceDelivery delivery = (job as DeliveryJob).resourceDelivery;
        delivery.deliverTo.onReceiveResourceDelivery(delivery);

        if (person.isVisible)
            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.haulerDeliverCrate, person.ownTransform);
    }

    protected override void onFinished() {
        var handyman = person as Handyman;
        // Only a person who is a Handyman queues the hand-over on the main thread, and
        // base.onFinished runs either way.
        if (SerializedMonoBehaviour.exists(handyman)) {
            var delivery = (job as DeliveryJob).resourceDelivery;

            ExecuteOnMainThread.add<ActionDeliverDelivery>().set(handyman, delivery);
        }

        base.onFinished();
    }

    /// <summary>
    /// Overrides the follow-up step after finishing, so that the hauler turns around next.
    /// </summary>
    protected override void startNextBehaviourOnFinished() {
        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        // The job can be null at this point, so this check guards the cast. If the delivery is
        // still in the person's inventory, it is reset on the main thread.
        if (job != null) {
            ResourceDelivery delivery = (job as DeliveryJob).resourceDelivery;
            if (person.isInInventory(delivery)) {
                ExecuteOnMainThread.add<ActionResetDelivery>().set(person, delivery);
            }
        }
    }
    
    public override PersonStatus getStatus() {
        var status = base.getStatus();
        status.buttons = new[] {new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToShop)};

        return status;
    }

    private void panToShop() {
        var delivery = (job as DeliveryJob).resourceDelivery;
        gameController.cameraController.panTo(delivery.deliverTo.centerPosition);
    }

    public override string getDescription() {
        var delivery = (job as DeliveryJob).resourceDelivery;
        return I18N.GetString("Delivering {0} to {1}", delivery.resource.getColorizedName(), delivery.deliverTo.getCustomizedColorizedName());
    }
}
