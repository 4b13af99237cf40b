/*
 * Shows a tracked ride's summary statistics as rich text and places world-space tooltips on the
 * track at the maximum-velocity point and, when there is a drop, at the start of the biggest drop.
 * onShow subscribes updateStats to the ride's main-thread stats event and draws once. Every update
 * destroys and recreates the tooltips so they match the latest values. onHide and OnDestroy remove
 * the tooltips, except while the game is quitting.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI {
    public class TrackedRideStatsPanel : ObjectInfoTab<Attraction> {
        [SerializeField] private TextMeshProUGUI statsText;

        private TrackedRide trackedRide;
        private List<WorldTooltip> tooltips = new List<WorldTooltip>();

        public override void setObject(Attraction attraction) {
            base.setObject(attraction);
            trackedRide = attraction as TrackedRide;
        }

        protected override void onShow() {
            base.onShow();

            // For a non-tracked attraction nothing is subscribed or drawn.
            if (trackedRide == null) {
                return;
            }

            trackedRide.OnStatsForUIChanged.mainThreadEvent += updateStats;

            updateStats();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            if (GameController.Instance.isQuittingGame) {
                return;
            }

            cleanUpWorldTooltips();
        }

        protected override void onHide() {
            base.onHide();
            if (GameController.Instance.isQuittingGame) {
                return;
            }

            cleanUpWorldTooltips();
            if (trackedRide != null) {
                trackedRide.OnStatsForUIChanged.mainThreadEvent -= updateStats;
            }
        }

        private void updateStats() {
            var statsTextBuilder = new StringBuilder();
            
            // When the stats are outdated a bold red warning line comes first, and the older
            // values are still listed below it.
            if (trackedRide.statsAreOutdated) {
                statsTextBuilder.AppendLine("<color=#ff0000ff><b>" + I18N.GetString("Outdated values. Awaiting new test results...") + "</b></color>");
            }
            
            statsTextBuilder.AppendLine(I18N.GetString("<b>Velocity (max):</b> {0}", TextUtility.formatVelocity(trackedRide.statsForUI.maxVelocity)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Velocity (avg):</b> {0}", TextUtility.formatVelocity(trackedRide.statsForUI.averageVelocity)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Vertical G (min):</b> {0}", TextUtility.formatGs(trackedRide.statsForUI.minVertG)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Vertical G (max):</b> {0}", TextUtility.formatGs(trackedRide.statsForUI.maxVertG)));

            // Lateral G lines appear only when the ride tracks lateral G.
            if (trackedRide.statsTrackLatG) {
                statsTextBuilder.AppendLine(I18N.GetString("<b>Lateral G (min):</b> {0}", TextUtility.formatGs(trackedRide.statsForUI.minLatG)));
                statsTextBuilder.AppendLine(I18N.GetString("<b>Lateral G (max):</b> {0}", TextUtility.formatGs(trackedRide.statsForUI.maxLatG)));
            }   
            
            statsTextBuilder.AppendLine(I18N.GetString("<b>Longitudinal G (min):</b> {0}", TextUtility.formatGs(trackedRide.statsForUI.minLongG)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Longitudinal G (max):</b> {0}", TextUtility.formatGs(trackedRide.statsForUI.maxLongG)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Drops:</b> {0}", trackedRide.statsForUI.drops));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Biggest Drop:</b> {0}", TextUtility.formatDistance(trackedRide.statsForUI.biggestDrop)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Inversions:</b> {0}", trackedRide.statsForUI.inversions));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Air Time:</b> {0}", TextUtility.formatTimeSeconds(trackedRide.statsForUI.airTime)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Length:</b> {0}", TextUtility.formatDistance(trackedRide.statsForUI.rideLengthDistance)));
            statsTextBuilder.AppendLine(I18N.GetString("<b>Length (underground):</b> {0}", TextUtility.formatDistance(trackedRide.statsForUI.rideLengthDistanceUnderground)));

            statsText.text = statsTextBuilder.ToString();

            // Old tooltips go before new ones are added, so repeated updates never leave more than
            // this update's tooltips.
            cleanUpWorldTooltips();
            // The position comes from the track point and normal at the max-velocity track
            // parameter, passed through the mesh generator's getTrackPivot.
            addWorldTooltip(
                trackedRide.meshGenerator.getTrackPivot(trackedRide.Track.getPoint(trackedRide.statsForUI.maxVelocityT),
                    trackedRide.Track.getNormalPoint(trackedRide.statsForUI.maxVelocityT)), I18N.GetString("Maximum Velocity"), TextUtility.formatVelocity(trackedRide.statsForUI.maxVelocity));
            // Skipped when the ride has no drops.
            if (trackedRide.statsForUI.drops > 0) {
                addWorldTooltip(
                    trackedRide.meshGenerator.getTrackPivot(trackedRide.Track.getPoint(trackedRide.statsForUI.biggestDropStartT),
                        trackedRide.Track.getNormalPoint(trackedRide.statsForUI.biggestDropStartT)), I18N.GetString("Biggest Drop"), TextUtility.formatDistance(trackedRide.statsForUI.biggestDrop));
            }
        }

        /// <summary>
        /// Destroys each tooltip's GameObject, then empties the list so the next update starts
        /// fresh.
        /// </summary>
        private void cleanUpWorldTooltips() {
            foreach (var tooltip in tooltips) {
                Destroy(tooltip.gameObject);
            }

            tooltips.Clear();
        }

        /// <summary>
        /// Spawns the two-line world tooltip prefab; an empty secondaryText hides the second line
        /// instead of leaving it blank. Each tooltip is recorded for cleanUpWorldTooltips.
        /// </summary>
        private void addWorldTooltip(Vector3 position, string primaryText, string secondaryText) {
            var tooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.twoLineWorldTooltipGO);
            tooltip.setData(position, primaryText);
            if (secondaryText.Length > 0) {
                tooltip.secondaryTooltipText.text = secondaryText;
            }
            else {
                tooltip.secondaryTooltipText.gameObject.SetActive(false);
            }

            tooltip.showInstantly();
            tooltips.Add(tooltip);
        }
    }
}
