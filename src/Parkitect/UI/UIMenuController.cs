/*
 * Publishes a single scene-wide menu controller through Instance, giving other code its
 * RectTransform and references to the goals message, bankruptcy warning and clock bar background,
 * and fills the version label on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UIMenuController : MonoBehaviour
	{
		[SerializeField] private TMPro.TextMeshProUGUI versionText;

		public static UIMenuController Instance { get; private set; }

		public RectTransform rectTransform { get; private set; }

		public HoldGoalsMessage holdGoalsMessage;
		public BankruptcyWarning bankruptcyWarning;
		public RectTransform clockBarBG;

		private void Awake()
		{
			// A second instance only logs an error; it still replaces the static reference.
			if (UIMenuController.Instance != null)
				Debug.LogError("There already is an existing UIMenuController instance!");

			UIMenuController.Instance = this;

			this.rectTransform = this.GetComponent<RectTransform>();

			this.versionText.text = "Version 1.9d";
		}

		private void OnDestroy()
		{
			UIMenuController.Instance = null;
		}
	}
}
