/*
 * Hides its object on Awake and, each time a park starts playing, shows it only when the game is
 * in the scenario editor.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ScenarioEditorRestricted : MonoBehaviour
	{
		private void Awake()
		{
			base.gameObject.SetActive(false);
			EventManager.Instance.OnStartPlayingPark += new EventManager.OnStartPlayingParkHandler(this.OnStartPlaying);
		}

		private void OnDestroy()
		{
			// Skips the unsubscribe when the event manager no longer exists.
			if (EventManager.Exists)
			{
				EventManager.Instance.OnStartPlayingPark -= new EventManager.OnStartPlayingParkHandler(this.OnStartPlaying);
			}
		}

		private void OnStartPlaying()
		{
			base.gameObject.SetActive(GameController.Instance.isInScenarioEditor);
		}
	}
}
