/*
 * Finance window that hides the loans button in build challenge scenarios. The check runs in Awake
 * and can be repeated through setButtonsEnabledState.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkFinanceWindow : UIWindow
    {
        [SerializeField] 
        private RectTransform loansButton;

        protected override void Awake()
        {
            base.Awake();
            setButtonsEnabledState();
        }

        public void setButtonsEnabledState()
        {
            loansButton.gameObject.SetActive(!(GameController.Instance.park.scenario is BuildChallengeScenario));
        }
    }
}
