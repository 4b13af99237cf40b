/*
 * Turns entrance-fee synchronization on or off for one admission shop, resolved by object ID. Run
 * forwards the flag to setSynchronizePrice.
 */
using UnityEngine;

public class ShopChangeSynchronizeEntranceFeeCommand: OrderedCommand {
    #region SERIALIZED
    [SerializeField]
    private uint shopID;
    [SerializeField]
    private bool sync;
    #endregion
    
    public ShopChangeSynchronizeEntranceFeeCommand() { }

    public ShopChangeSynchronizeEntranceFeeCommand(AdmissionShop shop, bool sync)
    {
        this.shopID = shop.objectID;
        this.sync = sync;
    }

    public override void run()
    {
        // The lookup asks for an AdmissionShop, and a null result is logged and dropped.
        AdmissionShop shop = GameController.Instance.getSerializedObject<AdmissionShop>(shopID);
        if (shop == null)
        {
            Debug.LogWarning("Could not find object by id: " + shopID);
            return;
        }
        
        shop.setSynchronizePrice(sync);
    }
}
