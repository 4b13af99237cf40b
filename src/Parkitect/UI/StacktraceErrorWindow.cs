/*
 * Builds an error report from a message, a stack trace and optional extra information, shows it in
 * an error window, copies it to the clipboard and logs it. launch spawns the window, fills it
 * through initialize, and moves its frame under the error windows controller.
 */
using System;
using UnityEngine;
using TMPro;
namespace Parkitect.UI
{
	public class StacktraceErrorWindow : ErrorWindow
	{
		[SerializeField]
		protected TMP_InputField stacktraceInputComponent;

		public void setStacktraceText(string stacktraceText)
		{
			stacktraceInputComponent.text = stacktraceText;
		}

		public void initialize(string text, string stacktraceText, string additionalInfo = null)
		{
			// The report is built in this order: stack trace, optional additional info, error
			// message, operating system, game version with the store platform, the scenario-editor
			// flag, then one line per mod with its name, identifier and enabled state.
			if (!String.IsNullOrEmpty(additionalInfo))
				stacktraceText += Environment.NewLine + Environment.NewLine + "Additional Info:" + Environment.NewLine + additionalInfo;

			stacktraceText += Environment.NewLine + Environment.NewLine + "Error Message: " + text;
			stacktraceText += Environment.NewLine + Environment.NewLine + "Operating System: " + SystemInfo.operatingSystem;
			stacktraceText += Environment.NewLine + "Game Version: Version 1.9d (" + StorePlatform.Instance.current.ToString() + ")";

			// This line is skipped when no GameController instance exists.
			if (GameController.Instance != null)
				stacktraceText += Environment.NewLine + "Scenario Editor: " + GameController.Instance.isInScenarioEditor.ToString();

			stacktraceText += Environment.NewLine + Environment.NewLine + "Mods:";
			foreach (ModManager.ModEntry e in ModManager.Instance.getModEntries())
			{
				stacktraceText += Environment.NewLine + e.mod.getName() + " (" + e.mod.getIdentifier() + "), " + (e.isEnabled ? "enabled" : "disabled");
			}

			// The short text gets the clipboard notice, while the full report goes into the input
			// field, the clipboard and the error log.
			textComponent.text = text + Environment.NewLine + I18N.GetString("The error message has been copied to your clipboard.");

			stacktraceInputComponent.text = stacktraceText;

			GUIUtility.systemCopyBuffer = stacktraceText;

			Debug.LogError(text + Environment.NewLine + stacktraceText);
		}

		public static StacktraceErrorWindow launch(string text, string stacktraceText, string additionalInfo = null)
		{
			StacktraceErrorWindow instance = UIWindowsController.Instance.spawnWindowFromPrefab<StacktraceErrorWindow>(ScriptableSingleton<UIAssetManager>.Instance.stacktraceErrorWindowGO, null);

			instance.initialize(text, stacktraceText, additionalInfo);

			// true keeps the frame's world position while it is reparented.
			instance.windowFrame.transform.SetParent(ErrorUIWindowsController.Instance.transform, true);

			return instance;
		}
	}
}
