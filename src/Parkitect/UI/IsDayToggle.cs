/*
 * Keeps a toggle in sync with day and night, with on meaning day, the inverse of
 * weatherController.IsNight. Changes made by the user go to the weather controller. Night-mode
 * events coming back from it are applied without notification.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI    {

public class IsDayToggle : MonoBehaviour
{
	public Toggle toggle;

	public void Start()
	{
		EventManager.Instance.OnStartPlayingPark += OnStartPlayingPark;
		EventManager.Instance.OnNightModeChanged += OnNightModeChanged;
	}

	public void OnDestroy()
	{
		// The event manager may already be gone during teardown, so unsubscribing is skipped then.
		if(EventManager.Exists)
		{
			EventManager.Instance.OnStartPlayingPark -= OnStartPlayingPark;
			EventManager.Instance.OnNightModeChanged -= OnNightModeChanged;
		}
	}

	private void OnStartPlayingPark()
	{
		toggle.isOn = !GameController.Instance.park.weatherController.IsNight;
	}
	
	private void OnNightModeChanged(bool nightMode)
	{
		// Without notification, so the toggle's listeners don't react to a change that came from
		// the weather controller itself.
		toggle.SetIsOnWithoutNotify(!nightMode);
	}

	public void onValueChanged(bool enabled)
	{
		GameController.Instance.park.weatherController.IsNight = !enabled;
	}
}

}
