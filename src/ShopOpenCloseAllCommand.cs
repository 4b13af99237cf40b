/*
 * Opens or closes every shop the park returns from getShops, according to a single flag.
 */
using UnityEngine;

public class ShopOpenCloseAllCommand : OrderedCommand {
    #region SERIALIZED
    [SerializeField]
    private bool opened = default;
    #endregion
    
    public ShopOpenCloseAllCommand() { }

    public ShopOpenCloseAllCommand(bool opened) {
        this.opened = opened;
    }

    public override void run()
    {
        foreach (var shop in GameController.Instance.park.getShops())
        {
            if (opened)
            {
                string reason;
                // When opening, a shop whose canOpen returns false stays as it is, and the reason
                // is discarded.
                if (shop.canOpen(out reason))
                {
                    shop.open();
                }
            }
            else
            {
                // Closing is applied to every shop without any check.
                shop.close();
            }
        }
    }
}
