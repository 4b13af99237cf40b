/*
 * Shows a confirmation dialog. Each launch spawns a new window with the text and an optional title
 * and subscribes the given handlers. confirm and cancel play their sound, raise the matching event
 * if it has subscribers, and then close the window.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ConfirmationWindow : UIWindow
	{
		public delegate void OnConfirmedHandler();

		public delegate void OnCanceledHandler();

		public event OnConfirmedHandler OnConfirmed;

		public event OnCanceledHandler OnCanceled;

		[SerializeField] private TextMeshProUGUI textComponent;

		public void setText(string text)
		{
			textComponent.text = text;
		}

		private void close()
		{
			windowFrame.close();
		}

		public void confirm()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.confirmSound.play2D(-1);

			// The handler runs before the window closes.
			if (OnConfirmed != null) OnConfirmed();
			close();
		}

		public void cancel()
		{
			ScriptableSingleton<SoundAssetManager>.Instance.cancelSound.play2D(-1);

			if (OnCanceled != null) OnCanceled();
			close();
		}

		public static ConfirmationWindow launch(string text, OnConfirmedHandler onConfirmedHandler,
			OnCanceledHandler onCanceledHandler = null)
		{
			return launch(text, null, onConfirmedHandler, onCanceledHandler);
		}

		public static ConfirmationWindow launch(string text, string windowTitle, OnConfirmedHandler onConfirmedHandler,
			OnCanceledHandler onCanceledHandler = null)
		{
			ConfirmationWindow window =
				UIWindowsController.Instance.spawnWindowFromPrefab<ConfirmationWindow>(
					ScriptableSingleton<UIAssetManager>.Instance.confirmationWindowGO, null);
			window.setText(text);
			window.windowFrame.setTitle(windowTitle);

			window.OnConfirmed += onConfirmedHandler;
			// The cancel handler is optional. Without one, cancel only plays its sound and closes.
			if (onCanceledHandler != null) window.OnCanceled += onCanceledHandler;

			return window;
		}
	};
}
