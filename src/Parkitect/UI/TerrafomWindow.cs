/*
 * On Awake, hides tabs of the terraform window by mode. The buy-land tab is hidden in the scenario
 * editor. The terraforming and water-tools tabs are hidden when park settings disallow
 * terraforming, except in the scenario editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TerrafomWindow : MonoBehaviour
    {
        [SerializeField]
        private UITabbedButtons tabButtons;

        [SerializeField]
        private Button terraformingTabButton;

        [SerializeField]
        private Button waterToolsTabButton;

        [SerializeField]
        private Button buyLandTabButton;

        private void Awake()
        {
            if (GameController.Instance.isInScenarioEditor)
            {
                tabButtons.hideTab(buyLandTabButton);
            }

            if (GameController.Instance.park.settings.disallowTerraforming && !GameController.Instance.isInScenarioEditor)
            {
                tabButtons.hideTab(terraformingTabButton);
                tabButtons.hideTab(waterToolsTabButton);
            }
        }
    }
}
