/*
 * Fills a shop's stats text with construction date, customer count, customers missed last month,
 * vouchers redeemed (product shops only) and any extra stats the shop supplies. setObject builds
 * the text, then rebuilds it whenever either customer count changes. onShow refreshes it if a shop
 * is set, and onWindowClose removes both handlers.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopStatsPanel : ObjectInfoTab<Shop>
	{
		[SerializeField]
		private TextMeshProUGUI statsText;

		public override void setObject(Shop shop)
		{
			base.setObject(shop);
			updateStats();
			shop.OnCustomersCountChanged += updateStats;
			shop.OnMissedCustomersLastMonthCountChanged += updateStats;
		}

		protected override void onShow()
		{
			base.onShow();
			// The tab can be shown before setObject has run, when no shop is set yet.
			if (getObject() != null)
			{
				updateStats();
			}
		}

		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);
			getObject().OnCustomersCountChanged -= updateStats;
			getObject().OnMissedCustomersLastMonthCountChanged -= updateStats;
		}

		private void updateStats()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(I18N.GetString("<b>Constructed:</b> {0}", new object[]
			{
				TextUtility.formatDate(getObject().spawnedAtTime)
			}));
			stringBuilder.AppendLine(I18N.GetString("<b>Customers:</b> {0}", new object[]
			{
				TextUtility.formatNumber((long)getObject().customersCount)
			}));
			stringBuilder.AppendLine(I18N.GetString("<b>Missed customers last month:</b> {0}", new object[]
			{
				TextUtility.formatNumber((long)getObject().missedCustomersLastMonthCount)
			}));
			if (getObject() is ProductShop)
			{
				stringBuilder.AppendLine(I18N.GetString("<b>Redeemed vouchers:</b> {0}", new object[]
				{
					TextUtility.formatNumber((long)(getObject() as ProductShop).vouchersRedeemed)
				}));
			}
			string additionalStatsString = getObject().getAdditionalStatsString();
			// Extra stats are appended only when the shop returns a non-empty string.
			if (!string.IsNullOrEmpty(additionalStatsString))
			{
				stringBuilder.AppendLine(additionalStatsString);
			}
			statsText.text = stringBuilder.ToString();
		}
	}
}
