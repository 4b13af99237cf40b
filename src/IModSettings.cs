/*
 * Hooks for a mod to draw its settings UI and react to opening and closing.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public interface IModSettings
{
	void onDrawSettingsUI();

	void onSettingsOpened();

	void onSettingsClosed();
}
