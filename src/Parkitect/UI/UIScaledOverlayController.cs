/*
 * Publishes the single overlay controller and its RectTransform through a static Instance; a
 * duplicate logs an error and still takes over Instance.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UIScaledOverlayController : MonoBehaviour
	{
		public RectTransform rectTransform { get; private set; }
		
		public static UIScaledOverlayController Instance;
		
		private void Awake()
		{
			if (UIScaledOverlayController.Instance != null)
				Debug.LogError("There already is an existing UIScaledOverlayController instance!");

			UIScaledOverlayController.Instance = this;

			this.rectTransform = this.GetComponent<RectTransform>();
		}
	}
}
