/*
 * Triggers cleaning of one shop, looked up by object ID.
 */
using UnityEngine;

public class ShopCleanCommand : OrderedCommand{
    #region SERIALIZED
    [SerializeField]
    private uint shopID;
    #endregion
    
    public ShopCleanCommand() { }

    public ShopCleanCommand(Shop shop)
    {
        this.shopID = shop.objectID;
    }

    public override void run()
    {
        // A shop that cannot be resolved is logged and no cleaning is triggered.
        Shop shop = GameController.Instance.getSerializedObject<Shop>(shopID);
        if (shop == null)
        {
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }

        shop.triggerClean();
    }
}
