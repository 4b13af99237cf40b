/*
 * Shows a text summary of one attraction's finances: revenue, maintenance, profit, construction
 * cost and remaining value. It refreshes when an object is set, when the tab is shown, and on
 * every month change, until the window closes.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	class AttractionFinancePanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		private TextMeshProUGUI statsText;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			this.updateStats();

			// The month handler is added each time an object is set and removed only when the
			// window closes.
			EventManager.Instance.OnMonthChanged += updateStats;
		}
		
		protected override void onShow()
		{
			base.onShow();
			// The check guards against the tab being shown before any attraction has been set.
			if (this.getObject() != null)
				this.updateStats();
		}
		
		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);
			EventManager.Instance.OnMonthChanged -= updateStats;
		}

		/// <summary>
		/// Rebuilds the whole text each time from the current attraction; every line is localized
		/// and money-formatted.
		/// </summary>
		private void updateStats()
		{
			var text = new StringBuilder();
			
			text.AppendLine(I18N.GetString("<b>Max revenue per month:</b> {0}", TextUtility.formatMoney(getObject().getMaxRevenuePerMonth())));
			text.AppendLine(I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(getObject().getMaintenanceCost())));
			text.AppendLine(I18N.GetString("<b>Max profit per month:</b> {0}", TextUtility.formatMoney(getObject().getMaxProfitPerMonth(false))));
			text.AppendLine(I18N.GetString("<b>Revenue last month:</b> {0}", TextUtility.formatMoney(getObject().getRevenueLastMonth())));
			text.AppendLine(I18N.GetString("<b>Profit last month:</b> {0}", TextUtility.formatMoney(getObject().getProfitLastMonth())));
			text.AppendLine(I18N.GetString("<b>Total revenue:</b> {0}", TextUtility.formatMoney(getObject().getTotalRevenue())));
			text.AppendLine(I18N.GetString("<b>Total profit:</b> {0}", TextUtility.formatMoney(getObject().getTotalProfit())));
			text.AppendLine(I18N.GetString("<b>Construction costs:</b> {0}", TextUtility.formatMoney(getObject().getTotalRealPrice())));
			text.AppendLine(I18N.GetString("<b>Remaining value:</b> {0}", TextUtility.formatMoney(getObject().getTotalRemainingValue())));
			
			statsText.text = text.ToString();
		}	
	}
}
