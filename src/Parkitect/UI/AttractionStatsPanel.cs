/*
 * Shows an attraction's running statistics as one rich-text block that is rebuilt from scratch on
 * every update. setObject draws the text once and subscribes the rebuild to three customer-count
 * events for the life of the window. onShow adds the broader OnStatsForUIChanged subscription only
 * while the tab is visible, and onHide removes it. onWindowClose drops the three count
 * subscriptions. Every rebuild reads the attraction through getObject, so setObject must have run
 * before any update.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class AttractionStatsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private TextMeshProUGUI statsText;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			updateStats();

			// These three subscriptions stay active while the tab is hidden, so customer counts
			// keep the text current; they are removed only in onWindowClose.
			attraction.OnCustomersCountChanged.mainThreadEvent += updateStats;
			attraction.OnMissedCustomersLastMonthCountChanged.mainThreadEvent += updateStats;
			attraction.OnCustomersLastMonthCountChanged.mainThreadEvent += updateStats;
		}

		protected override void onShow()
		{
			base.onShow();

			// The guard covers a tab shown before any attraction is set. Redrawing here catches
			// changes missed while hidden, because OnStatsForUIChanged is only subscribed between
			// onShow and onHide.
			if (getObject() != null)
			{
				updateStats();
				getObject().OnStatsForUIChanged.mainThreadEvent += updateStats;
			}
		}

		protected override void onHide()
		{
			base.onHide();

			if (getObject() != null)
			{
				getObject().OnStatsForUIChanged.mainThreadEvent -= updateStats;
			}
		}

		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);

			getObject().OnCustomersCountChanged.mainThreadEvent -= updateStats;
			getObject().OnMissedCustomersLastMonthCountChanged.mainThreadEvent -= updateStats;
			getObject().OnCustomersLastMonthCountChanged.mainThreadEvent -= updateStats;
		}

		private void updateStats()
		{
			StringBuilder sb = new StringBuilder();

			TrackedRide trackedRide = getObject() as TrackedRide;

			sb.AppendLine(I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(getObject().spawnedAtTime)));
			sb.AppendLine(I18N.GetString("<b>Capacity:</b> {0}", TextUtility.formatNumber(getObject().getSeatCount())));
			sb.AppendLine(I18N.GetString("<b>Customers:</b> {0}", TextUtility.formatNumber(getObject().customersCount)));
			sb.AppendLine(I18N.GetString("<b>Theoretical amount of customers per month:</b> {0}", TextUtility.formatNumber(getObject().getMaxCustomersPerMonth())));
			sb.AppendLine(I18N.GetString("<b>Customers last month:</b> {0}", TextUtility.formatNumber(getObject().customersLastMonthCount)));
			sb.AppendLine(I18N.GetString("<b>Missed customers last month:</b> {0}", TextUtility.formatNumber(getObject().missedCustomersLastMonthCount)));
			sb.AppendLine(I18N.GetString("<b>Favorite of:</b> {0}", TextUtility.formatNumber(getObject().getFavoritesCount())));
			// The waiting time is rounded to the nearest multiple of 15 before formatting: 37
			// gives round(2.47)=2, times 15 = 30, while 38 gives round(2.53)=3, times 15 = 45.
			sb.AppendLine(I18N.GetString("<b>Average queue time:</b> {0}", TextUtility.formatTime(Mathf.RoundToInt(getObject().getAverageWaitingTime() / 15f) * 15)));
			sb.AppendLine(I18N.GetString("<b>Redeemed vouchers:</b> {0}", TextUtility.formatNumber(getObject().vouchersRedeemed)));

			// The as-cast leaves trackedRide null for non-tracked attractions, so the photo line
			// appears only for tracked rides that can build a ride camera.
			if (trackedRide != null && trackedRide.canBuildRideCamera)
			{
				sb.AppendLine(I18N.GetString("<b>On-Ride photos sold:</b> {0}", TextUtility.formatNumber(trackedRide.ridePhotosSold)));
			}

			// The rain line needs a protection value of at least 0.8. At most one temperature line
			// follows, and neither appears for any other preference.
			if (getObject().getRainProtection() >= 0.8f)
			{
				sb.AppendLine(GlobalStrings.POPULARITY_ICON_RAIN + " " + GlobalStrings.POPULARITY_INCREASE_RAIN);
			}

			if (getObject().temperaturePreference == TemperaturePreference.HOT)
			{
				sb.AppendLine(GlobalStrings.POPULARITY_ICON_HIGH_TEMPERATURE + " " + GlobalStrings.POPULARITY_INCREASE_HIGH_TEMPERATURES);
			}
			else if (getObject().temperaturePreference == TemperaturePreference.COLD)
			{
				sb.AppendLine(GlobalStrings.POPULARITY_ICON_LOW_TEMPERATURE + " " + GlobalStrings.POPULARITY_INCREASE_LOW_TEMPERATURES);
			}

			statsText.text = sb.ToString();
		}
	}
}
