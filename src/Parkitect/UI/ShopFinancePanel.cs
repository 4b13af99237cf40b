/*
 * Shows a shop's monthly and lifetime financial figures in one text block. setObject fills it and
 * subscribes to month changes, onShow refreshes it when an object is already set, and
 * onWindowClose removes the month handler.
 */
using System.Text;
using UnityEngine;

namespace Parkitect.UI
{
    class ShopFinancePanel : ObjectInfoTab<Shop>
    {
        [SerializeField] TMPro.TextMeshProUGUI statsText;

        
        public override void setObject(Shop shop)
        {
            base.setObject(shop);

            this.updateStats();
            
            // Monthly figures change only at month boundaries, so refreshing then keeps "last
            // month" values current while the panel is open.
            EventManager.Instance.OnMonthChanged += this.updateStats;
        }

        protected override void onShow()
        {
            base.onShow();

            // onShow can run before setObject, and updateStats would then have no shop to read.
            if (getObject() != null)
                updateStats();
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            
            EventManager.Instance.OnMonthChanged -= this.updateStats;
        }

        /// <summary>
        /// Each figure is one localized line, and the whole block replaces the text in a single
        /// assignment.
        /// </summary>
        private void updateStats()
        {
            var builder = new StringBuilder();
            builder.AppendLine(I18N.GetString("<b>Maintenance cost per month:</b> {0}",
                TextUtility.formatMoney(getObject().getMaintenanceCost())));
            
            builder.AppendLine(I18N.GetString("<b>Revenue last month:</b> {0}",
                TextUtility.formatMoney(getObject().getRevenueLastMonth())));
            builder.AppendLine(I18N.GetString("<b>Profit last month:</b> {0}", 
                TextUtility.formatMoney(getObject().getProfitLastMonth())));

            builder.AppendLine(I18N.GetString("<b>Total revenue:</b> {0}", TextUtility.formatMoney(getObject().getTotalRevenue())));
            builder.AppendLine(I18N.GetString("<b>Total profit:</b> {0}", TextUtility.formatMoney(getObject().getTotalProfit())));
            builder.AppendLine(I18N.GetString("<b>Construction costs:</b> {0}", TextUtility.formatMoney(getObject().getTotalRealPrice())));
            builder.AppendLine(I18N.GetString("<b>Remaining value:</b> {0}", TextUtility.formatMoney(getObject().getTotalRemainingValue())));
            
            this.statsText.text = builder.ToString();
        }
    }
}
