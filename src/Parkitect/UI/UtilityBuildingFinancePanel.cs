/*
 * Finance tab that shows a utility building's monthly maintenance cost. The text is built in
 * setObject, then rebuilt on each month change and whenever the tab is shown again. The month
 * subscription made in setObject is dropped when the window closes.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    class UtilityBuildingFinancePanel : ObjectInfoTab<UtilityBuilding>
    {
        [SerializeField] private TextMeshProUGUI statsText;
        
        public override void setObject(UtilityBuilding shop)
        {
            base.setObject(shop);
            updateStats();
            
            EventManager.Instance.OnMonthChanged += updateStats;
        }
        
        protected override void onShow()
        {
            base.onShow();
            
            // onShow can run before any object is set, and updateStats dereferences it.
            if (getObject() != null) {
                updateStats();
            }
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            EventManager.Instance.OnMonthChanged -= updateStats;
        }
        
        void updateStats()
        {	
            StringBuilder statsBuilder = new StringBuilder();
            
            statsBuilder.AppendLine(I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(getObject().getMaintenanceCost())));
            
            statsText.text = statsBuilder.ToString();
        }
    }
}
