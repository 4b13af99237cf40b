/*
 * Runs global keyboard shortcuts every frame from a singleton GameObject that creates itself on
 * first access. The debug-console chord and the cancel action are handled first, then registered
 * hotkeys fire unless game input is locked or a text field has focus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HotkeyManager : MonoBehaviour
{
	private static HotkeyManager __instance;
	public static HotkeyManager Instance
	{
		get 
		{
			setup();
			return __instance;
		}
	}
	
	public static void setup() 
	{
		if (__instance == null)
		{
			GameObject go = new GameObject("HotkeyManager");
			__instance = go.AddComponent<HotkeyManager>();
		}
	}

	private List<Hotkey> hotkeys = new List<Hotkey>();

	void Update () 
	{
		if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.D))
		{
			DebugConsole.Instance.toggleVisibility();
		}

		// Cancel runs the escape hierarchy's current action; failing that, it closes the foremost
		// UI window, and only if no window was open does it run the fallback action.
		if (InputManager.getKeyDown("GeneralCancelAction"))
		{
			var current = EscapeHierarchy.Instance.getCurrent();
			if (current != null)
			{
				current();
			}
			else if (!Parkitect.UI.UIWindowsController.Instance.closeForemostWindow())
            {
                if (EscapeHierarchy.Instance.fallbackAction != null)
                {
                    EscapeHierarchy.Instance.fallbackAction();
                }
            }
		}

        //Ignore hotkeys if input is locked on the game e.g. placement mode is active	
		if(GameController.Instance != null && GameController.Instance.isGameInputLocked())
		{
			return;
		}

		//Ignore hotkeys if an InputField is focused
		if (UIUtility.isInputFieldFocused())
		{
			return;
		}

		// Walking backwards lets RemoveAt drop hotkeys whose callback was cleared without skipping
		// the next entry.
		for (int i = hotkeys.Count - 1; i >= 0; i--)
		{
			var hotkey = hotkeys[i];

			if (hotkey.onKeyDown == null)
			{
				hotkeys.RemoveAt(i);
				continue;
			}

			if (InputManager.getKeyDown(hotkey.keyMapping.keyIdentifier))
			{
				hotkey.onKeyDown();
			}
		}
	}

	void OnDestroy()
	{
		// Clearing the static lets the next Instance access build a fresh manager.
		__instance = null;
	}

	public void registerHotkey(Hotkey hotkey)
	{
		if (hotkey == null || hotkeys.Contains(hotkey))
		{
			return;
		}

		hotkeys.Add(hotkey);
	}

	public void unregisterHotkey(Hotkey hotkey)
	{
		hotkeys.Remove(hotkey);
	}
}
