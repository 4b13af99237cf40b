/*
 * Binds the general options panel to the shared Settings instance, covering tutorial, unit system,
 * UI scale, grid lines, autosave, sandbox money, colour-blind mode and eight audio volumes. Awake
 * fills the two dropdowns once. Every OnEnable copies the current settings into the controls, and
 * the public handlers write each change back to Settings, some of them also raising an event so
 * other code can react. Volume sliders are loaded without firing their handlers, and their
 * percentage labels are all refreshed together from Settings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class GameSettingsTab : MonoBehaviour
	{
		[SerializeField]
		private Toggle showTutorialToggle;
		[SerializeField]
		private Toggle runInBackgroundToggle;
		[SerializeField]
		private TMP_Dropdown unitSystemDropdown;
		[SerializeField]
		private Slider uiScaleSlider;
		[SerializeField]
		private TextMeshProUGUI uiScaleLabel;
		[SerializeField]
		private Slider gridLineIntensitySlider;
		[SerializeField]
		private TextMeshProUGUI gridLineIntensityValueLabel;
		[SerializeField]
		private TMP_Dropdown autosaveIntervalDropdown;
		[SerializeField]
		private Toggle sandboxMoney;
		[SerializeField]
		private Slider masterVolumeSlider;
		[SerializeField]
		private TextMeshProUGUI masterVolumeValueLabel;
		[SerializeField]
		private Slider worldSfxSlider;
		[SerializeField]
		private TextMeshProUGUI worldSfxValueLabel;
		[SerializeField]
		private Slider voicesSlider;
		[SerializeField]
		private TextMeshProUGUI voicesValueLabel;
		[SerializeField]
		private Slider globalSfxSlider;
		[SerializeField]
		private TextMeshProUGUI globalSfxValueLabel;
		[SerializeField]
		private Slider ambianceSlider;
		[SerializeField]
		private TextMeshProUGUI ambianceValueLabel;
		[SerializeField]
		private Slider uiSlider;
		[SerializeField]
		private TextMeshProUGUI uiValueLabel;
		[SerializeField]
		private Slider backgroundMusicSlider;
		[SerializeField]
		private TextMeshProUGUI backgroundMusicValueLabel;
		[SerializeField]
		private Slider rideMusicSlider;
		[SerializeField]
		private TextMeshProUGUI rideMusicValueLabel;
		[SerializeField]
		private Toggle colorBlindnessModeToggle;

		/// <summary>
		/// Holds the grid visibility saved when the intensity slider is pressed, so it can be
		/// restored when the slider is released.
		/// </summary>
		private bool shouldGridLinesBeEnabled;

		private void Awake()
		{
			// Option order fixes indices 0 to 4 (Off, 5, 15, 30 minutes, 1 hour), which OnEnable
			// and onAutosaveIntervalChanged map to 0, 300, 900, 1800 and 3600 seconds; reordering
			// these options means changing both switches.
			autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Off")));
			autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 5)));
			autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 15)));
			autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 30)));
			autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 hour", "{0} hours", 1)));
			autosaveIntervalDropdown.RefreshShownValue();
			// The option index is cast directly to Settings.UnitSystem, so this order must follow
			// that enum's values.
			unitSystemDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Metric")));
			unitSystemDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Imperial")));
			unitSystemDropdown.RefreshShownValue();
		}

		private void OnEnable()
		{
			showTutorialToggle.isOn = Settings.Instance.tutorialEnabled;
			runInBackgroundToggle.isOn = Settings.Instance.runInBackground;
			unitSystemDropdown.value = (int)Settings.Instance.unitSystem;
			// These sliders hold ten times the setting, and onUIScaleChanged and
			// onGridLineIntensityChanged divide by 10, so a scale of 1.2 shows as 12.
			uiScaleSlider.value = Settings.Instance.uiScale * 10f;
			gridLineIntensitySlider.value = Settings.Instance.gridLineIntensity * 10f;
			sandboxMoney.isOn = Settings.Instance.sandboxMoney;
			colorBlindnessModeToggle.isOn = Settings.Instance.colorBlindnessMode;
			int autosaveOptionIndex;
			// Any stored interval other than the four listed, 0 included, selects the Off option
			// at index 0.
			switch (Settings.Instance.autosaveInterval)
			{
			case 300:
				autosaveOptionIndex = 1;
				break;
			case 900:
				autosaveOptionIndex = 2;
				break;
			case 1800:
				autosaveOptionIndex = 3;
				break;
			case 3600:
				autosaveOptionIndex = 4;
				break;
			default:
				autosaveOptionIndex = 0;
				break;
			}
			autosaveIntervalDropdown.value = autosaveOptionIndex;
			// SetValueWithoutNotify keeps the volume handlers from calling the change methods
			// again with the values just read; the labels are refreshed once afterwards instead.
			masterVolumeSlider.SetValueWithoutNotify(Settings.Instance.audioMasterVolume);
			globalSfxSlider.SetValueWithoutNotify(Settings.Instance.audioGlobalSfxVolume);
			ambianceSlider.SetValueWithoutNotify(Settings.Instance.audioAmbianceVolume);
			uiSlider.SetValueWithoutNotify(Settings.Instance.audioUIVolume);
			backgroundMusicSlider.SetValueWithoutNotify(Settings.Instance.audioBackgroundMusicVolume);
			worldSfxSlider.SetValueWithoutNotify(Settings.Instance.audioWorldSfxVolume);
			voicesSlider.SetValueWithoutNotify(Settings.Instance.audioVoicesVolume);
			rideMusicSlider.SetValueWithoutNotify(Settings.Instance.audioRideMusicVolume);
			updateVolumeSliderLabels();
		}

		public void onShowTutorialChanged(bool value)
		{
			Settings.Instance.changeTutorialEnabled(value);
		}

		public void onRunInBackgroundChanged(bool value)
		{
			Settings.Instance.changeRunInBackground(value);
		}

		public void onUnitSystemChanged(int index)
		{
			// After storing the new system, raises the temperature-changed event, the only
			// notification this handler sends.
			Settings.Instance.unitSystem = (Settings.UnitSystem)index;
			EventManager.Instance.RaiseOnTemperatureChanged();
		}

		public void onUIScaleChanged(float value)
		{
			value /= 10f;
			Settings.Instance.uiScale = value;
			uiScaleLabel.text = TextUtility.formatNumber(value, 2);
			InternalEventManager.Instance.RaiseOnUIScaleChanged();
		}

		public void onGridLineIntensityChanged(float value)
		{
			value /= 10f;
			Settings.Instance.gridLineIntensity = value;
			gridLineIntensityValueLabel.text = TextUtility.formatNumber(value, 2);
			InternalEventManager.Instance.RaiseOnGridLinesIntensityChanged();
		}

		/// <summary>
		/// A slider value of 10 is an intensity of 1.0 under the divide-by-ten mapping; assigning
		/// value instead of using SetValueWithoutNotify lets the slider's change event fire.
		/// </summary>
		public void resetGridLineIntensity()
		{
			gridLineIntensitySlider.value = 10f;
		}

		/// <summary>
		/// Saves the current showGrid state and forces the terrain grid on while the slider is
		/// held; the pointer-up handler restores the saved state. Both steps are skipped when
		/// GameController.Instance is null.
		/// </summary>
		public void onGridLineSliderPointerDown()
		{
			shouldGridLinesBeEnabled = Settings.Instance.showGrid;
			if (GameController.Instance != null)
			{
				GameController.Instance.enableTerrainGrid(enabled: true);
			}
		}

		public void onGridLineSliderPointerUp()
		{
			if (GameController.Instance != null)
			{
				GameController.Instance.enableTerrainGrid(shouldGridLinesBeEnabled);
			}
		}

		public void onAutosaveIntervalChanged()
		{
			int autosaveInterval;
			// Inverse of the switch in OnEnable, turning a dropdown index into seconds; index 0 or
			// any unknown index stores 0.
			switch (autosaveIntervalDropdown.value)
			{
			case 1:
				autosaveInterval = 300;
				break;
			case 2:
				autosaveInterval = 900;
				break;
			case 3:
				autosaveInterval = 1800;
				break;
			case 4:
				autosaveInterval = 3600;
				break;
			default:
				autosaveInterval = 0;
				break;
			}
			Settings.Instance.autosaveInterval = autosaveInterval;
			InternalEventManager.Instance.RaiseOnAutoSaveIntervalChanged();
		}

		public void onSandboxMoneyChanged(bool value)
		{
			Settings.Instance.changeSandboxMoney(value);
		}

		public void onColorBlindnessModeChanged(bool value)
		{
			Settings.Instance.colorBlindnessMode = value;
		}

		/// <summary>
		/// Each volume handler passes the raw slider value to its Settings change method, then
		/// redraws all eight labels, not just its own.
		/// </summary>
		public void onMasterVolumeValueChanged(float value)
		{
			Settings.Instance.changeMasterVolume(value);
			updateVolumeSliderLabels();
		}

		public void onWorldSfxValueChanged(float value)
		{
			Settings.Instance.changeAudioWorldSfxVolume(value);
			updateVolumeSliderLabels();
		}

		public void onVoicesValueChanged(float value)
		{
			Settings.Instance.changeAudioVoicesVolume(value);
			updateVolumeSliderLabels();
		}

		public void onGlobalSfxValueChanged(float value)
		{
			Settings.Instance.changeAudioGlobalSfxVolume(value);
			updateVolumeSliderLabels();
		}

		public void onAmbianceValueChanged(float value)
		{
			Settings.Instance.changeAudioAmbianceVolume(value);
			updateVolumeSliderLabels();
		}

		public void onUIValueChanged(float value)
		{
			Settings.Instance.changeAudioUIVolume(value);
			updateVolumeSliderLabels();
		}

		public void onBackgroundMusicValueChanged(float value)
		{
			Settings.Instance.changeAudioBackgroundMusicVolume(value);
			updateVolumeSliderLabels();
		}

		public void onRideMusicValueChanged(float value)
		{
			Settings.Instance.changeAudioRideMusicVolume(value);
			updateVolumeSliderLabels();
		}

		/// <summary>
		/// Labels read the stored values back from Settings, not from the sliders, and show them as
		/// whole percentages, so 0.25 becomes 25%.
		/// </summary>
		private void updateVolumeSliderLabels()
		{
			masterVolumeValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioMasterVolume * 100f) + "%";
			worldSfxValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioWorldSfxVolume * 100f) + "%";
			voicesValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioVoicesVolume * 100f) + "%";
			rideMusicValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioRideMusicVolume * 100f) + "%";
			globalSfxValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioGlobalSfxVolume * 100f) + "%";
			ambianceValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioAmbianceVolume * 100f) + "%";
			uiValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioUIVolume * 100f) + "%";
			backgroundMusicValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioBackgroundMusicVolume * 100f) + "%";
		}
	}
}
