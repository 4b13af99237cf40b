/*
 * Utility building window that shows its transport system builder button only when the park has a
 * deliveries building or the scenario editor is open. The check runs in Awake and again whenever
 * it is called.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class UtilityBuildingBuilderWindow : UIWindow
    {
        [SerializeField]
        private RectTransform transportSystemBuilderButton;

        protected override void Awake()
        {
            base.Awake();

            setTransportSystemBuilderEnabledState();
        }

        public void setTransportSystemBuilderEnabledState()
        {
            transportSystemBuilderButton.gameObject.SetActive(GameController.Instance.park.deliveriesBuildings.Count > 0 || GameController.Instance.isInScenarioEditor);
        }
    }
}
