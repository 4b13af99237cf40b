/*
 * Stats tab that shows when a utility building was constructed plus any extra stats text the
 * building supplies, rebuilt in setObject and each time the tab is shown.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class UtilityBuildingStatsPanel : ObjectInfoTab<UtilityBuilding>
    {
        [SerializeField] private TextMeshProUGUI statsText;
        
        public override void setObject(UtilityBuilding utilityBuilding)
        {
            base.setObject(utilityBuilding);
            updateStats();
        }
        
        protected override void onShow()
        {
            base.onShow();
            
            // Skipped until setObject has stored a building, because updateStats reads it.
            if (getObject() != null) {
                updateStats();
            }
        }
        
        void updateStats()
        {	
            StringBuilder statsBuilder = new StringBuilder();
            
            statsBuilder.AppendLine(I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(getObject().spawnedAtTime)));

            string additionalStatsString = getObject().getAdditionalStatsString();
            // Null or empty extra stats add no line, so the text then holds only the construction
            // date.
            if (!string.IsNullOrEmpty(additionalStatsString))
            {
	            statsBuilder.AppendLine(additionalStatsString);
            }

            statsText.text = statsBuilder.ToString();
        }
    }
}
