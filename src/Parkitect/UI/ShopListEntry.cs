/*
 * Shows one shop as a row in the shop list: name, open state toggles, and one status figure picked
 * by the list's sort mode. setObject binds the shop and subscribes to satisfaction changes, and
 * unbind removes that handler. setSort changes which figure is shown.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ShopListEntry : UIListPanelEntry<Shop>
    {
        [SerializeField] private TMPro.TextMeshProUGUI shopNameText;
        [SerializeField] private ShopStatusToggles shopStatusToggles;
        [SerializeField] private TMPro.TextMeshProUGUI statusText;

        public enum Sort
        {
            ALPHABETICAL,
            PROFIT_LAST_MONTH,
            PROFIT_TOTAL,
            SATISFACTION
        }

        /// <summary>
        /// The default, ALPHABETICAL, hides the status text, since the name already shows the
        /// order.
        /// </summary>
        Sort sort;


        public override void setObject(Shop listObject)
        {
            base.setObject(listObject);

            this.shopStatusToggles.setShop(listObject);
            
            updateStatusUI();

            // Only satisfaction changes trigger a refresh here, and profit figures update when
            // updateStatusUI runs again through setSort.
            listObject.OnSatisfactionRateChanged.mainThreadEvent += this.updateStatusUI;

            this.shopNameText.text = getObject().getCustomizedName();
        }

        protected override void unbind()
        {
            base.unbind();
            entryObject.OnSatisfactionRateChanged.mainThreadEvent -= this.updateStatusUI;
        }

        public void onClicked()
        {
            getObject().onOpenInfoWindow();
        }

        public void onFocusCameraClicked()
        {
            GameController.Instance.cameraController.panTo(getObject().transform.position, false);
        }

        /// <summary>
        /// PROFIT_LAST_MONTH, PROFIT_TOTAL and SATISFACTION each show their own figure, with
        /// satisfaction at zero decimals, and any other mode hides the text.
        /// </summary>
        private void updateStatusUI()
        {
            statusText.gameObject.SetActive(true);
            if (sort == Sort.PROFIT_LAST_MONTH)
            {
                statusText.text = I18N.GetString("Profit last month: {0}",
                    TextUtility.formatMoney(getObject().getProfitLastMonth()));
            }
            else if (sort == Sort.PROFIT_TOTAL)
            {
                statusText.text = I18N.GetString("Total Profit: {0}",
                    TextUtility.formatMoney(getObject().getTotalProfit()));
            }
            else if (sort == Sort.SATISFACTION)
            {
                statusText.text = I18N.GetString("Satisfaction: {0}",
                    TextUtility.formatPercentage(getObject().getSatisfactionRate(), 0));
            }
            else {
                statusText.gameObject.SetActive(false);
            }
        }

        public void setSort(Sort sort)
        {
            // Re-setting the current sort mode skips a redundant refresh.
            if (this.sort == sort)
                return;

            this.sort = sort;
            updateStatusUI();
        }
    }
}
