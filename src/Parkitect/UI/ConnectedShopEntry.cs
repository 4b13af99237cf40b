/*
 * One row in the connected-shops list. setShop stores the shop and its owning panel and shows the
 * shop's customized name. It must run before onDelete, which calls the panel's removeShop only
 * after the confirmation bubble is accepted, and before onFocus, which pans the camera to the
 * shop.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ConnectedShopEntry : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI shopNameText;

        [SerializeField]
        private Button deleteButton;

        private ProductShop shop;
        private ConnectedShopsPanel connectedShopsPanel;

        public void setShop(ProductShop shop, ConnectedShopsPanel connectedShopsPanel)
        {
            this.shop = shop;
            this.connectedShopsPanel = connectedShopsPanel;

            shopNameText.text = shop.getCustomizedName();
        }

        public void onDelete()
        {
            ConfirmationBubble.launch(deleteButton.GetComponent<RectTransform>(), () =>
            {
                connectedShopsPanel.removeShop(shop);
            });
        }

        public void onFocus()
        {
            GameController.Instance.cameraController.panTo(shop.transform.position);
        }
    }
}
