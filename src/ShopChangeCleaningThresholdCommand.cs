/*
 * Sets one shop's cleaning threshold. It is an ordered, buffered command whose context id is the
 * shop's object ID.
 */
using System;
using UnityEngine;

[Serializable]
public class ShopChangeCleaningThresholdCommand : OrderedBufferedCommand {
    #region SERIALIZED
    [SerializeField] private uint shopID = 0;
    [SerializeField] private float cleaningThreshold = 0;
    #endregion

    /// <summary>
    /// The context id is just the shop ID, so commands for different shops get different ids.
    /// </summary>
    public override uint getContextId() {
        return this.shopID;
    }

    public ShopChangeCleaningThresholdCommand() {
    }

    public ShopChangeCleaningThresholdCommand(Shop shop, float cleaningThreshold) {
        this.shopID = shop.objectID;
        this.cleaningThreshold = cleaningThreshold;
    }

    public override void run() {
        Shop shop = GameController.Instance.getSerializedObject<Shop>(this.shopID);
        // A shop ID that no longer resolves causes a silent return, with no warning logged.
        if (shop == null) {
            return;
        }
        shop.setCleaningThreshold(this.cleaningThreshold);
    }
}
