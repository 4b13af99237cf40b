/*
 * Registers itself as the static Instance on Awake and caches its RectTransform. If an instance
 * already exists it logs an error and still replaces it.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UIWorldOverlayController : MonoBehaviour
	{
		public static UIWorldOverlayController Instance;

		public RectTransform rectTransform { get; private set; }

		void Awake()
		{
            if (Instance != null)
                Debug.LogError("There already is an existing UIWorldOverlayController instance!");
			Instance = this;
			rectTransform = GetComponent<RectTransform>();
		}
	}
}
