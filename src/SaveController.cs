/*
 * Runs timed autosaves and the quicksave hotkey. Setting AutosaveInterval restarts the autosave
 * coroutine, which after each interval writes a rotating autosave to the scenario or savegame
 * folder unless the game is over. Quicksave overwrites the loaded savegame, or opens the save
 * window when nothing is loaded or the loaded file is an autosave. Awake registers the hotkey and
 * the settings event; OnDestroy removes them unless the game is quitting.
 */
using System.Collections;
using System.IO;
using Parkitect.UI;
using UnityEngine;

public class SaveController : MonoBehaviour
{
	private const string fileName = "autosave";

	public static SaveController Instance;

	private bool running;

	/// <summary>
	/// Seconds; zero or less means startAutoSave starts no coroutine.
	/// </summary>
	private int __autosaveInterval;

	private Hotkey quicksaveHotkey;

	public int AutosaveInterval
	{
		get
		{
			return __autosaveInterval;
		}
		set
		{
			__autosaveInterval = value;
			// Every assignment restarts the coroutine, so the timer starts over even when the
			// value is unchanged.
			resetAutoSave();
		}
	}

	public void Awake()
	{
		if (Instance != null)
		{
			Debug.LogError("There already is an existing SaveController instance!");
		}
		KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping("Quicksave");
		if (keyMapping != null)
		{
			quicksaveHotkey = new Hotkey(keyMapping);
			quicksaveHotkey.onKeyDown = delegate
			{
				// Autosave files are excluded so a quicksave never overwrites a rotating autosave
				// slot.
				if (GameController.Instance.loadedSavegamePath != null && !isAutoSaveFile(GameController.Instance.loadedSavegamePath))
				{
					GameController.Instance.saveGame(GameController.Instance.loadedSavegamePath, true, true, SerializationContext.Context.Save, false, null);
				}
				else
				{
					UIWindowsController.Instance.spawnWindowFromPrefab<SaveGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.saveGameWindowGO, null).windowFrame.centerToScreen();
				}
			};
			HotkeyManager.Instance.registerHotkey(quicksaveHotkey);
		}
		// Assigned after the duplicate check, so a second instance still replaces the first as
		// Instance.
		Instance = this;
		InternalEventManager.Instance.OnAutoSaveIntervalChanged += onAutoSaveIntervalChanged;
	}

	public void Start()
	{
		AutosaveInterval = Settings.Instance.autosaveInterval;
		// Does nothing here, because the setter above already started autosaving and running is
		// true.
		startAutoSave();
	}

	public void OnDestroy()
	{
		if (!GameController.Instance.isQuittingGame)
		{
			HotkeyManager.Instance.unregisterHotkey(quicksaveHotkey);
			InternalEventManager.Instance.OnAutoSaveIntervalChanged -= onAutoSaveIntervalChanged;
		}
	}

	private void onAutoSaveIntervalChanged()
	{
		AutosaveInterval = Settings.Instance.autosaveInterval;
	}

	private IEnumerator autosave()
	{
		while (true)
		{
			// Realtime wait, so pausing or time scale does not delay autosaves; an interval change
			// restarts the coroutine rather than altering this wait.
			yield return new WaitForSecondsRealtime(AutosaveInterval);
			if (!GameController.Instance.park.isGameOver)
			{
				if (GameController.Instance.isInScenarioEditor)
				{
					triggerAutosave(GameController.scenariosPath, "autosave", "scenario");
				}
				else
				{
					triggerAutosave(GameController.savegamesPath, "autosave", "park");
				}
			}
		}
	}

	private void triggerAutosave(string path, string filename, string extension, int historyCount = 3)
	{
		// With the default 3: autosave.2.park is deleted, autosave.1.park moves to
		// autosave.2.park, autosave.park moves to autosave.1.park, then a new autosave.park is
		// written.
		if (historyCount > 1)
		{
			string oldestFilePath = buildAutosaveFilePath(path, filename, extension, historyCount);
			if (File.Exists(oldestFilePath))
			{
				Debug.Log("Deleting oldest autosave file: " + oldestFilePath);
				File.Delete(oldestFilePath);
			}
			// Descending order so each move targets a slot that was just emptied.
			for (int history = historyCount - 1; history >= 1; history--)
			{
				string sourcePath = buildAutosaveFilePath(path, filename, extension, history);
				if (File.Exists(sourcePath))
				{
					string targetPath = buildAutosaveFilePath(path, filename, extension, history + 1);
					Debug.Log("Moving autosave file: " + sourcePath + " to " + targetPath);
					File.Move(sourcePath, targetPath);
				}
			}
		}
		string filePath = buildAutosaveFilePath(path, filename, extension);
		Debug.Log("Autosaving to: " + filePath);
		GameController.Instance.saveGame(filePath, true, false, SerializationContext.Context.Save, false, null);
	}

	private string buildAutosaveFilePath(string path, string filename, string extension, int history = 1)
	{
		if (history > 1)
		{
			// History 1 gets no number; history n above 1 inserts n-1 before the extension.
			extension = (history - 1) + "." + extension;
		}
		// The folder is concatenated directly, so path must end with a separator.
		return path + filename + "." + extension;
	}

	private void resetAutoSave()
	{
		stopAutoSave();
		startAutoSave();
	}

	public void startAutoSave()
	{
		if (!running)
		{
			// Set even when the interval is zero, so a later startAutoSave does nothing until
			// stopAutoSave clears it.
			running = true;
			if (__autosaveInterval > 0)
			{
				// Started by name so stopAutoSave can stop it by the same name.
				StartCoroutine("autosave");
			}
		}
	}

	public void stopAutoSave()
	{
		if (running)
		{
			running = false;
			StopCoroutine("autosave");
		}
	}

	public static bool isAutoSaveFile(string filePath)
	{
		// Matches any path containing "autosave.", covering both autosave.park and numbered slots
		// such as autosave.1.park.
		return filePath != null && filePath.Contains("autosave.");
	}
}
