/*
 * Renames a shop by object ID through setCustomizedName. It is an ordered, buffered command keyed
 * by the shop ID, and it returns true from triggerOnSend.
 */
using UnityEngine;

public class ShopChangeNameCommand : OrderedBufferedCommand {
    #region SERIALIZED
    [SerializeField] private uint shopID = 0;
    [SerializeField] private string name;
    #endregion

    public override bool triggerOnSend() {
        return true;
    }

    public override uint getContextId() {
        return this.shopID;
    }

    public ShopChangeNameCommand() {
    }

    public ShopChangeNameCommand(Shop shop, string name) {
        this.shopID = shop.objectID;
        this.name = name;
    }

    public override void run() {
        Shop shop = GameController.Instance.getSerializedObject<Shop>(shopID);
        if (shop == null) {
            // A shop that cannot be resolved is logged and the rename is dropped.
            Debug.LogWarning("Dropped change shop name command. Could not find shop by id: " + this.shopID);
            return;
        }

        shop.setCustomizedName(this.name);
    }
}
