/*
 * One selectable item in the devlog window's list, labelled with its scenario's name. Switching it
 * on makes the window display its entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DevlogDateEntry : MonoBehaviour
    {
        public Toggle toggle;
        [SerializeField] private TextMeshProUGUI nameText;

        private DevlogWindow devlogWindow;
        private DevlogEntry devlogEntry;

        public void setDevlogEntry( DevlogWindow devlogWindow, DevlogEntry devlogEntry )
        {
            this.devlogWindow = devlogWindow;
            this.devlogEntry = devlogEntry;
            nameText.text = CampaignProgress.Instance.getScenarioFile(devlogEntry.scenarioGUID).getName();

            // Entries for scenarios that aren't fully completed stay listed but can't be selected.
            if(!CampaignProgress.Instance.isScenarioFullyCompleted( devlogEntry.scenarioGUID ))
                toggle.interactable = false;
        }

        public void onToggleChanged( bool enabled )
        {
            // Switching off is ignored; the toggle group's newly selected entry reports itself.
            if ( enabled )
                devlogWindow.setActiveEntry( devlogEntry );
        }
    }
}
