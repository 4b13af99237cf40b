/*
 * Draws the mods tab with immediate-mode GUI over two uGUI rectangles: the mod list fills this
 * object's RectTransform, and the settings of the one opened mod fill settingsPanelContent.
 * OnEnable takes a copy of the mod entries sorted by name; each OnGUI pass draws them, applies
 * toggle changes and records any Settings button press. When openedModSettings differs from its
 * value at the start of the pass, the old mod's onSettingsClosed and the new mod's
 * onSettingsOpened are called, and OnDisable closes whichever is open. Exceptions from mod code
 * are caught and logged, so a failing mod does not abort the GUI pass.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Parkitect.UI;
using UnityEngine.SceneManagement;

namespace Parkitect.UI
{
	public class ModsSettingsTab : MonoBehaviour
	{
		[SerializeField] private RectTransform openedSettingsPanel;
		[SerializeField] private RectTransform settingsPanelContent;

		[SerializeField] private Toggle disableAllMods;

		private RectTransform rectTransform;

		private Vector2 modListScrollPosition;
		private Vector2 modSettingsScrollPosition;

		private AbstractMod openedMod;
		private IModSettings openedModSettings;

		private List<ModManager.ModEntry> modEntries = new List<ModManager.ModEntry>();

		private Texture2D rectTexture;
		private GUIStyle rectStyle;
		
		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			
			// A 1x1 white texture gives renderLine a plain box that GUI.color can tint.
			rectTexture = new Texture2D(1, 1);
			rectTexture.SetPixel(0, 0, Color.white);
			rectTexture.Apply();
			
			rectStyle = new GUIStyle();
			rectStyle.normal.background = rectTexture;
		}

		private void OnEnable()
		{
			openedSettingsPanel.gameObject.SetActive(false);

			disableAllMods.gameObject.SetActive(!CommandController.Instance.isInMultiplayerMode());
			disableAllMods.isOn = Settings.Instance.disableAllMods;
			
			modEntries = new List<ModManager.ModEntry>(ModManager.Instance.getModEntries());
			// Compares mod names ordinally, ignoring case.
			modEntries.Sort((entry, modEntry) => string.Compare(entry.getName(), modEntry.getName(), StringComparison.OrdinalIgnoreCase));
		}

		private void OnGUI()
		{
			GUI.skin = ScriptableSingleton<UIAssetManager>.Instance.guiSkin;
			
			// Screen.dpi is 0 when unknown; falling back to 72 makes the ratio 1, while 144 dpi,
			// for example, gives 2 before DPIHelper adjusts it.
			float dpi = Screen.dpi;
			if (Mathf.Approximately(dpi, 0))
				dpi = 72;
			
			float scaleDpi = DPIHelper.scaleDPI(dpi / 72);
			GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(scaleDpi, scaleDpi, 1.0f));

			// Kept so that a Settings button press during this pass can be detected afterwards.
			var prevOpenedModSettings = openedModSettings;

			var modListCorners = new Vector3[4];
			rectTransform.GetWorldCorners(modListCorners);

			// GetWorldCorners returns bottom-left, top-left, top-right and bottom-right corners.
			// The top-left y is flipped because GUI coordinates grow downward from the top of the
			// screen, and dividing by scaleDpi undoes the GUI.matrix scale.
			var modListTopLeftCorner = modListCorners[1];
			modListTopLeftCorner.y = Screen.height - modListTopLeftCorner.y;

			GUILayout.BeginArea(new Rect(modListTopLeftCorner / scaleDpi, (modListCorners[2] - modListCorners[0]) / scaleDpi));
			modListScrollPosition = GUILayout.BeginScrollView(modListScrollPosition);
			GUILayout.BeginVertical();
			{
				for (int i = 0; i < modEntries.Count; i++)
				{
					AbstractMod mod = modEntries[i].mod;

					// In multiplayer, incompatible mods are hidden, and mods required by all
					// players are hidden when the park settings have them disabled.
					if (CommandController.Instance.isInMultiplayerMode())
					{
						if (!mod.isMultiplayerModeCompatible())
						{
							continue;
						}
						
						if (mod.isRequiredByAllPlayersInMultiplayerMode())
						{
							if (GameController.Instance?.park?.settings != null)
							{
								if (!GameController.Instance.park.settings.isModEnabled(mod.getIdentifier()))
								{
									continue;
								}
							}
						}
					}
                    
					bool enabled = false;
					bool newEnabled = false;
					GUILayout.BeginHorizontal();
					{
						// Mods required by all players get no toggle in multiplayer; enabled and
						// newEnabled both stay false, so their state is never changed here.
						if (!CommandController.Instance.isInMultiplayerMode() || !mod.isRequiredByAllPlayersInMultiplayerMode())
						{
							enabled = modEntries[i].isActive();
							newEnabled = GUILayout.Toggle(enabled, GUIContent.none, GUILayout.ExpandWidth(false));
						}
                        
						string modName = mod.getName();
						
						if (!string.IsNullOrEmpty(mod.getVersionNumber()))
						{
							modName += " (" + mod.getVersionNumber() + ")";
						}
						
						GUILayout.Label(modName);

						var modSettings = mod.getModSettings();
						if (modSettings != null)
						{
							if(GUILayout.Button(I18N.GetString("Settings"), GUILayout.ExpandWidth(false)))
							{
								openedMod = mod;
								openedModSettings = modSettings;
							}
						}
					}
					GUILayout.EndHorizontal();

					GUILayout.Space(4f);

					if (mod.isMultiplayerModeCompatible())
					{
						GUILayout.Label(I18N.GetString("Can be used in multiplayer mode"));
					}

					GUILayout.Label(mod.getDescription());

					renderLine(1, Color.white);

					// Applied only after the whole row has been drawn.
					if (newEnabled != enabled)
					{
						modEntries[i].setActive(newEnabled);
					}
				}

				if (modEntries.Count == 0)
				{
					GUILayout.Label(I18N.GetString("No mods installed."));
				}
			}
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUILayout.EndArea();

			var corners = new Vector3[4];
			this.settingsPanelContent.GetWorldCorners(corners);

			var topLeftCorner = corners[1];
			topLeftCorner.y = Screen.height - topLeftCorner.y;
			GUILayout.BeginArea(new Rect(topLeftCorner / scaleDpi, (corners[2] - corners[0]) / scaleDpi));

			{
				// Runs once per change of selection; the scroll position is reset so the new panel
				// starts at the top.
				if (openedModSettings != prevOpenedModSettings)
				{
					modSettingsScrollPosition = Vector2.zero;
					if (prevOpenedModSettings != null)
					{
						try
						{
							prevOpenedModSettings.onSettingsClosed();
						}
						catch (Exception e)
						{
							Debug.LogError("Couldn't close mod settings - " + e);
						}
					}
					
					try
					{
						openedModSettings.onSettingsOpened();
					}
					catch (Exception e)
					{
						Debug.LogError("Couldn't open settings for mod " + openedMod.getName() + " - " + e);
					}
				}

				openedSettingsPanel.gameObject.SetActive(openedModSettings != null);
				if (openedModSettings != null)
				{
					modSettingsScrollPosition = GUILayout.BeginScrollView(modSettingsScrollPosition);
					GUILayout.BeginVertical();
					try
					{
						openedModSettings.onDrawSettingsUI();
					}
					catch (Exception e)
					{
						Debug.LogError("Couldn't render settings for mod " + openedMod.getName() + " - " + e);
					}

					GUILayout.EndVertical();
					GUILayout.EndScrollView();
				}
			}
			GUILayout.EndArea();
		}
		
		private void OnDisable()
		{
			if (openedModSettings != null)
			{
				try
				{
					openedModSettings.onSettingsClosed();
				}
				catch (Exception e)
				{
					Debug.LogError("Couldn't close mod settings - " + e);
				}
			}
			// Clearing the reference means the first OnGUI pass after re-enabling sees no change
			// and calls neither hook.
			openedModSettings = null;
			openedMod = null;
		}

		private void renderLine(float height,Color color)
		{
			// GUI.color is restored so the tint applies only to this line.
			Color color2 = GUI.color;
			GUI.color = color;
			GUILayout.Box(GUIContent.none, rectStyle, GUILayout.Height(height));
			GUI.color = color2;
		}

		public void onDisableAllModsChanged(bool enabled)
		{
			// Ignored in multiplayer and when the value is unchanged, such as when OnEnable
			// assigns the stored value.
			if (CommandController.Instance.isInMultiplayerMode() || Settings.Instance.disableAllMods == enabled)
			{
				return;
			}

			Settings.Instance.disableAllMods = enabled;
			if (enabled)
			{
				ModManager.Instance.triggerDisable();
			}
			else
			{
				ModManager.Instance.triggerEnable();
			}
		}
	}
}
