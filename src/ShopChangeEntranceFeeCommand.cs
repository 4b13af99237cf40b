/*
 * Sets an admission shop's entrance fee, resolved by object ID. It is an ordered, buffered command
 * whose context id is that shop ID.
 */
using UnityEngine;

public class ShopChangeEntranceFeeCommand : OrderedBufferedCommand {
    #region SERIALIZED
    [SerializeField]
    private uint shopID;
    [SerializeField]
    private float entranceFee;
    #endregion

    public override uint getContextId()
    {
        return this.shopID;
    }
    
    public ShopChangeEntranceFeeCommand()
    {
    }

    public ShopChangeEntranceFeeCommand(AdmissionShop shop, float entranceFee)
    {
        this.shopID = shop.objectID;
        this.entranceFee = entranceFee;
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

        // The fee is applied through setPrice.
        shop.setPrice(this.entranceFee);
    }
}
