using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// Message window for errors, shown above the other windows.
	/// </summary>
	public class ErrorWindow : UIWindow
	{
		[SerializeField]
		protected TextMeshProUGUI textComponent;

		public void setText(string text)
		{
			textComponent.text = text;
		}

		public void close()
		{
			windowFrame.close();
		}

		/// <summary>
		/// Without a title the window is titled "Error".
		/// </summary>
		public static ErrorWindow launch(string text, string windowTitle = null)
		{
			ErrorWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<ErrorWindow>(ScriptableSingleton<UIAssetManager>.Instance.errorWindowGO, null);
			window.setText(text);
			window.windowFrame.setTitle(windowTitle ?? I18N.GetString("Error"));
			window.windowFrame.transform.SetParent(ErrorUIWindowsController.Instance.transform, true);
			return window;
		}
	}
}
