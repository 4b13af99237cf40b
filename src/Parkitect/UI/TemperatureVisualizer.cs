/*
 * Shows the weather controller's current temperature, refreshed on each temperature change and
 * when play starts; the handlers are removed on destroy while an event manager still exists.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class TemperatureVisualizer : MonoBehaviour
    {
        private TextMeshProUGUI temperatureText;
        
        private void Awake()
        {
            temperatureText = GetComponent<TextMeshProUGUI>();
            EventManager.Instance.OnTemperatureChanged += onTemperatureChanged;
            EventManager.Instance.OnStartPlayingPark += onTemperatureChanged; // show tempeature on load immediately
        }

        private void OnDestroy()
        {
            if (EventManager.Exists)
            {
                EventManager.Instance.OnTemperatureChanged -= onTemperatureChanged;
                EventManager.Instance.OnStartPlayingPark -= onTemperatureChanged;
            }
        }

        private void onTemperatureChanged()
        {
            temperatureText.text = TextUtility.formatTemperature(GameController.Instance.park.weatherController.Temperature);
        }
    }
}
