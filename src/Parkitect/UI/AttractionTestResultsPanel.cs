/*
 * Shows an attraction's test results as rich text: duration, three ratings and a decoration tier,
 * headed by a red warning while statsAreOutdated is set. setObject draws once and subscribes to
 * OnStatsForUIChanged for the window's life. onShow redraws, and onWindowClose unsubscribes.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	class AttractionTestResultsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private TextMeshProUGUI statsText;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			updateStats();

			attraction.OnStatsForUIChanged.mainThreadEvent += updateStats;
		}

		protected override void onShow()
		{
			base.onShow();

			if (getObject() != null)
			{
				updateStats();
			}
		}

		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);

			getObject().OnStatsForUIChanged.mainThreadEvent -= updateStats;
		}

		private void updateStats()
		{
			string s = "";

			if (getObject().statsAreOutdated)
			{
				s += "<color=#ff0000ff>" + "<b>" + I18N.GetString("Outdated values. Awaiting new test results...") + "</b>" + "</color>" + "\n";
			}

			// The duration is rounded to the nearest whole number before formatting.
			s += I18N.GetString("<b>Duration:</b> {0}", TextUtility.formatTime(Mathf.RoundToInt(getObject().getDurationForUI())));
			// Each rating line is wrapped in a TextMeshPro link whose ID starts with "tooltip:"
			// and names a description key. This lets a pointer over that line be matched to its
			// tooltip.
			s += "\n" + "<link=\"tooltip:DESCRIPTION_EXCITEMENT\">" + I18N.GetString("<b>Excitement:</b> {0}", TextUtility.formatExcitementRating(getObject().getExcitementRatingForUI())) + "</link>";
			s += "\n" + "<link=\"tooltip:DESCRIPTION_INTENSITY\">" + I18N.GetString("<b>Intensity:</b> {0}", TextUtility.formatIntensityRating(getObject().getIntensityRatingForUI(), true))+ "</link>";
			s += "\n" + "<link=\"tooltip:DESCRIPTION_NAUSEA\">" +I18N.GetString("<b>Nausea:</b> {0}", TextUtility.formatNauseaRating(getObject().getNauseaRatingForUI(), true))+ "</link>";
			s += "\n" + "<link=\"tooltip:DESCRIPTION_DECORATION\">" +I18N.GetString("<b>Decoration:</b> {0}", TextUtility.getSceneryRatingTier(getObject().getDecoResultScore())) + "</link>";

			statsText.text = s;
		}
	}
}
