/*
 * Shows the hold-goals text and a countdown slider, refreshed when enabled and then every 0.25
 * seconds of scaled time. The slider fills as goals.timeLeft falls against timeRestraint, e.g. 30
 * left of 120 gives 0.75.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class HoldGoalsMessage : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI messageText;

        [SerializeField] private Slider countdownSlider;

        /// <summary>
        /// Starts at 0, so the first Update refreshes again right after OnEnable.
        /// </summary>
        private float nextUpdateTimer = 0;
        
        private void OnEnable()
        {
            updateUI();
        }
        
        private void Update()
        {
            nextUpdateTimer -= Time.deltaTime;
            if (nextUpdateTimer < 0)
            {
                nextUpdateTimer = 0.25f;
                updateUI();
            }
        }
        
        private void updateUI() {
            messageText.text = GlobalStrings.getHoldGoalsToWinString();
            countdownSlider.normalizedValue =
                1 - (float) GameController.Instance.park.scenario.goals.timeLeft /
                (float) GameController.Instance.park.scenario.goals.timeRestraint;
        }
    }
}
