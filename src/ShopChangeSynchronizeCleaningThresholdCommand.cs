/*
 * Turns cleaning-threshold synchronization on or off for one shop, resolved by object ID. Run
 * forwards the flag to setSynchronizeCleaningThreshold.
 */
using UnityEngine;

public class ShopChangeSynchronizeCleaningThresholdCommand: OrderedCommand {
    #region SERIALIZED
    [SerializeField]
    private uint shopID;
    [SerializeField]
    private bool sync = default;
    #endregion
    
    public ShopChangeSynchronizeCleaningThresholdCommand() { }

    public ShopChangeSynchronizeCleaningThresholdCommand(Shop shop, bool sync) {
        this.shopID = shop.objectID;
        this.sync = sync;
    }

    public override void run()
    {
        Shop shop = GameController.Instance.getSerializedObject<Shop>(shopID);
        // An unresolved shop ID is logged and the command is dropped.
        if (shop == null)
        {
            Debug.LogWarning("Could not find object by id: " + shopID);
            return;
        }

        shop.setSynchronizeCleaningThreshold(sync);
    }
}
