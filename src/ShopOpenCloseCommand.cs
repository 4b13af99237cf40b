/*
 * Opens or closes one shop, resolved by object ID. Opening goes through canOpen first, and closing
 * is unconditional.
 */
using UnityEngine;

public class ShopOpenCloseCommand : OrderedCommand
{
    #region SERIALIZED
    [SerializeField]
    private uint shopID;
    [SerializeField] private bool opened = default;
    #endregion
    
    public ShopOpenCloseCommand() { }

    public ShopOpenCloseCommand(Shop shop, bool opened)
    {
        this.shopID = shop.objectID;
        this.opened = opened;
    }

    public override void run()
    {
        Shop shop = GameController.Instance.getSerializedObject<Shop>(shopID);
        if (shop == null)
        {
            // A missing shop is logged and the command is dropped.
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }
        
        if (opened)
        {
             string reason;
             // If canOpen returns false the shop is left as it is, and the reason string is not
             // used.
             if (shop.canOpen(out reason))
             {
                 shop.open();
             }
        }
        else shop.close();
    }
}
