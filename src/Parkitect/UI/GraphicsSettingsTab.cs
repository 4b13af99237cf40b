/*
 * Builds the graphics options tab: Awake fills the dropdowns, resolution entries and sliders from
 * the current screen, the displays and the stored Settings, and OnEnable refreshes the toggles and
 * the color correction list each time the tab is shown. Each on... handler takes a widget's new
 * value, converts it into the form Settings or the Screen API expects and applies it. Awake's
 * conversions and the handlers' conversions must stay inverse to each other: the dropdown index
 * offset, the 0.25 LOD factor and the normalized slider values. Changing monitors runs as a
 * coroutine over several frames and then rebuilds the resolution list.
 */
using Parkitect.UI;
using System;
using System.Collections; 
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using TMPro;

namespace Parkitect.UI
{
	public class GraphicsSettingsTab : MonoBehaviour
	{
		public ResolutionEntry resolutionEntryGO;
		
		[SerializeField] TMP_Dropdown screenModeSelectionDropdown;
		[SerializeField] TMP_Dropdown monitorSelectionDropdown;
		[SerializeField] TextMeshProUGUI graphicsCardName;
		[SerializeField] TMP_Dropdown framerateCapDropdown;
		[SerializeField] TMP_Dropdown antiAliasingDropdown;
		[SerializeField] Toggle vsyncToggle;
		[SerializeField] Slider tiltShiftIntensitySlider;
		[SerializeField] Toggle bloomToggle;
		[SerializeField] Toggle screenSpaceReflectionsToggle;
        [SerializeField] Toggle rainEffectToggle;
		[SerializeField] TMP_Dropdown qualityLevelSelectionDropdown;
		[SerializeField] TMP_Dropdown colorCorrectionFilterDropdown;
		[SerializeField] RectTransform resolutionsContent;
		[SerializeField] ToggleGroup resolutionsToggleGroup;
		[SerializeField] Slider shadowFadeoutDistanceSlider;
		[SerializeField] Slider lodBiasSlider;
		[SerializeField] Slider peopleAnimationQualitySlider;
		[SerializeField] Slider ambientOcclusionSlider;

		/// <summary>
		/// While false, dropdown index 0 is the full refresh rate and the vsync count is index + 1;
		/// Awake and onFramerateCapChanged both apply this same offset.
		/// </summary>
		private bool offerUncappedOption = false;

		void Awake()
		{
            updateResolutions();


            screenModeSelectionDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("Windowed")));
			screenModeSelectionDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("Borderless Window")));
			screenModeSelectionDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("Exclusive Fullscreen")));

			// Any other full screen mode leaves the dropdown at its default value.
			if (Screen.fullScreenMode == FullScreenMode.Windowed)
			{
				screenModeSelectionDropdown.value = 0;
			}
			else if (Screen.fullScreenMode == FullScreenMode.FullScreenWindow)
			{
				screenModeSelectionDropdown.value = 1;
			}
			else if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
			{
				screenModeSelectionDropdown.value = 2;
			}
			screenModeSelectionDropdown.RefreshShownValue();

            #region Monitor
            // With a single display no options are added, and the dropdown is hidden below and
            // again in OnEnable.
            if (Display.displays.Length > 1)
			{
				for (int i = 0; i < Display.displays.Length; i++)
				{
					monitorSelectionDropdown.options.Add(new TMP_Dropdown.OptionData( I18N.GetString("Monitor {0}", i + 1) ));
				}
                monitorSelectionDropdown.RefreshShownValue();
                // GetInt returns 0 when the key was never stored, so the first monitor is shown in
                // that case.
                monitorSelectionDropdown.value = PlayerPrefs.GetInt("UnitySelectMonitor");
            }
			monitorSelectionDropdown.gameObject.SetActive(Display.displays.Length > 1);

			#endregion
			
			graphicsCardName.text = SystemInfo.graphicsDeviceName;
			
			if(offerUncappedOption)
				framerateCapDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("Uncapped")));

			// Options are the refresh rate divided by 1..n using integer division: at 60 Hz that
			// gives 60 and 30, at 75 Hz 75, 37 and 25, and at 144 Hz 144, 72, 48 and 36.
			int additionalOptions = 2;
			if (Screen.currentResolution.refreshRate >= 75)
				additionalOptions = 3;
			if (Screen.currentResolution.refreshRate >= 100)
				additionalOptions = 4;

			for(int i=1;i <= additionalOptions;i++)
			{
				framerateCapDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("{0} FPS", Screen.currentResolution.refreshRate/i)));
			}

			framerateCapDropdown.RefreshShownValue();
			// A vsync count of 0 or less maps to the first option; otherwise a count of 2, for
			// example, becomes index 1, the half-rate entry.
			if (Settings.Instance.graphicsVSyncCount <= 0)
			{
				framerateCapDropdown.value = 0;
			}
			else
			{
				int value = Settings.Instance.graphicsVSyncCount;
				if (!offerUncappedOption)
					value--;
				framerateCapDropdown.value = value;
			}


			// The option order has to match the Settings.AntiAliasing values, because the index is
			// cast to and from that enum here and in onAntiAliasingChanged.
			antiAliasingDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("None")));
			antiAliasingDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("Fast Approximate Anti-aliasing (FXAA)")));
			antiAliasingDropdown.options.Add( new TMP_Dropdown.OptionData(I18N.GetString("Temporal Anti-aliasing (TAA)")));
			antiAliasingDropdown.RefreshShownValue();
			antiAliasingDropdown.value = (int)Settings.Instance.antiAliasing;

			// These settings are stored as 0..1 fractions, so they go through normalizedValue
			// rather than through the slider's own range.
			shadowFadeoutDistanceSlider.normalizedValue = Settings.Instance.graphicsShadowFadeoutDistance;
			ambientOcclusionSlider.normalizedValue = Settings.Instance.graphicsAmbientOcclusionIntensity;
			// The slider counts steps of 0.25 LOD bias, so a stored bias of 2 shows as 8, the
			// value resetLODBias sets.
			lodBiasSlider.value = Settings.Instance.graphicsLODBias / 0.25f;
			peopleAnimationQualitySlider.value = Settings.Instance.graphicsPeopleAnimationQuality;
		}

		void OnEnable()
		{
			// Read on every enable, so values changed while the tab was hidden are shown again.
			vsyncToggle.isOn = Settings.Instance.graphicsVSync;
			tiltShiftIntensitySlider.normalizedValue = Settings.Instance.graphicsTiltShiftIntensity;
			bloomToggle.isOn = Settings.Instance.graphicsBloom;
			screenSpaceReflectionsToggle.isOn = Settings.Instance.graphicsScreenSpaceReflections;
            rainEffectToggle.isOn = Settings.Instance.graphicsRainEffect;

            if(Display.displays.Length == 1)
            {
                monitorSelectionDropdown.gameObject.SetActive(false);
            }
            
			
			// The list is cleared and rebuilt from the asset manager each time, so any filters
			// added since the last enable appear.
			colorCorrectionFilterDropdown.ClearOptions();

			// Stays 0 when the stored identifier matches no filter; if several filters match, the
			// last one wins.
			int index = 0;
			var colorCorrectionFilters = ScriptableSingleton<AssetManager>.Instance.getColorCorrectionFilters();
			for (var i = 0; i < colorCorrectionFilters.Count; i++)
			{
				var cc = colorCorrectionFilters[i];
				colorCorrectionFilterDropdown.options.Add(new TMP_Dropdown.OptionData( I18N.GetString(cc.name) ) );
				if (cc.identifier == Settings.Instance.graphicsColorCorrectionFilterIdentifier)
				{
					index = i;
				}
			}
			colorCorrectionFilterDropdown.RefreshShownValue();
			colorCorrectionFilterDropdown.value = index;
		}

		/// <summary>
		/// Rebuilds the resolution toggles from Screen.resolutions; called from Awake and at the
		/// end of a monitor switch.
		/// </summary>
		void updateResolutions()
		{
			// Old entries are destroyed first; Destroy takes effect at the end of the frame.
			foreach (Transform child in resolutionsContent)
			{
				GameObject.Destroy(child.gameObject);
			}

			// Keeping only width and height drops the refresh rate, so Distinct merges modes such
			// as 1920x1080 at 60 Hz and at 144 Hz into one entry; the result is sorted by width
			// descending, with ties broken by height.
			var distinctResolutions = Screen.resolutions
				.Select(resolution => new Resolution { width = resolution.width, height = resolution.height })
				.Distinct()
				.OrderByDescending(resolution => resolution.width)
				.ThenByDescending(resolution => resolution.height);

			foreach (Resolution resolution in distinctResolutions)
			{
				var resolutionEntry = GameObject.Instantiate(resolutionEntryGO, resolutionsContent, false);
				resolutionEntry.toggle.group = resolutionsToggleGroup;
				resolutionEntry.setResolution(resolution);
				resolutionEntry.OnSelected += onSelectedResolutionChanged;
			}

			// A window whose size matches no listed mode leaves every toggle off, so the group is
			// allowed to have none selected.
			if (Screen.fullScreenMode == FullScreenMode.Windowed && !resolutionsToggleGroup.AnyTogglesOn())
			{
				resolutionsToggleGroup.allowSwitchOff = true;
			}
		}

		public void onSelectedResolutionChanged(ResolutionEntry resolutionEntry)
		{
			// Selecting the entry that already matches the screen size does nothing; otherwise the
			// current full screen mode is kept.
			if (resolutionEntry.resolution.height != Screen.height || resolutionEntry.resolution.width != Screen.width)
			{
				Screen.SetResolution(resolutionEntry.resolution.width, resolutionEntry.resolution.height, Screen.fullScreenMode);	
			}
		}

		public void onScreenModeChanged(int index)
		{
			FullScreenMode screenMode = Screen.fullScreenMode;
			// Indices follow the order in which Awake added the options; any other index leaves
			// the mode unchanged.
			if (index == 0)
			{
				screenMode = FullScreenMode.Windowed;
			}
			else if (index == 1)
			{
				screenMode = FullScreenMode.FullScreenWindow;
			}
			else if (index == 2)
			{
				screenMode = FullScreenMode.ExclusiveFullScreen;
			}

			if (screenMode != Screen.fullScreenMode)
			{
				Screen.fullScreenMode = screenMode;
			}
		}
		
		public void onQualityLevelChanged(int qualityLevelIndex)
		{
			// Indices outside the configured quality levels are ignored.
			if (qualityLevelIndex < 0 || qualityLevelIndex >= QualitySettings.names.Length)
				return;

			QualitySettings.SetQualityLevel(qualityLevelIndex);
		}

		public void onAntiAliasingChanged(int index)
		{
			Settings.Instance.changeAntiAliasing((Settings.AntiAliasing)index);
		}

		public void onFramerateCapChanged(int index)
		{
			// Reverses Awake's offset, so index 0 becomes a vsync count of 1.
			if (!offerUncappedOption)
				index++;
			Settings.Instance.changeGraphicsVSyncCount(index);
		}
        
		public void onVSyncChanged(bool value)
		{
			Settings.Instance.changeGraphicsVSync(value);
		}

		public void onTiltShiftIntensityChanged(float value)
		{
			// Passes the normalized 0..1 value rather than the raw slider value, matching how
			// OnEnable reads it back.
			Settings.Instance.changeGraphicsTiltShiftIntensity(tiltShiftIntensitySlider.normalizedValue);
		}

		/// <summary>
		/// Only moves the slider; nothing here writes Settings directly.
		/// </summary>
		public void resetTiltShiftIntensity()
		{
			tiltShiftIntensitySlider.normalizedValue = 0.4f;
		}

		public void onBloomChanged(bool value)
		{
			Settings.Instance.changeGraphicsBloom(value);
		}

		public void onScreenSpaceReflectionsChanged(bool value)
		{
			Settings.Instance.changeGraphicsScreenSpaceReflections(value);
		}

		public void onRainEffectChanged(bool value)
		{
			Settings.Instance.changeRainEffect(value);
		}

        public void onMonitorChanged(int monitorIndex)
		{
            // Choosing the monitor already stored in PlayerPrefs does nothing.
            if (monitorIndex != PlayerPrefs.GetInt("UnitySelectMonitor"))
            {
                StartCoroutine(switchMonitor(monitorIndex));
            }
        }

        /// <summary>
        /// Stores the chosen monitor, then sets the window one pixel smaller and next one pixel
        /// larger than that display's system size, keeping the current mode. A 1920x1080 display,
        /// for example, gets 1919x1079 and then 1921x1081. Each yield lets the previous step apply
        /// before the next one, and the resolution list is rebuilt at the end.
        /// </summary>
        private IEnumerator switchMonitor(int monitorIndex)
        {
            PlayerPrefs.SetInt("UnitySelectMonitor", monitorIndex);
            yield return null;

            Screen.SetResolution(Display.displays[monitorIndex].systemWidth-1, Display.displays[monitorIndex].systemHeight-1, Screen.fullScreenMode);
            yield return null;

            Screen.SetResolution(Display.displays[monitorIndex].systemWidth + 1, Display.displays[monitorIndex].systemHeight + 1, Screen.fullScreenMode);
            yield return null;

            updateResolutions();
        }

		public void onColorCorrectionFilterChanged(int index)
		{
			var filters = ScriptableSingleton<AssetManager>.Instance.getColorCorrectionFilters();
			// Out-of-range indices and reselecting the active filter are ignored.
			if (index < 0 || index >= filters.Count)
				return;

			var filter = filters[index];
			if (Settings.Instance.graphicsColorCorrectionFilterIdentifier == filter.identifier)
				return;

			Settings.Instance.changeGraphicsColorCorrectionFilter(filter.identifier);
		}

		public void onShadowFadeoutDistanceChanged(float value)
		{
			Settings.Instance.changeShadowFadeoutDistance(shadowFadeoutDistanceSlider.normalizedValue);
		}

		public void resetShadowFadeoutDistance()
		{
			shadowFadeoutDistanceSlider.normalizedValue = 0.7f;
		}

		public void onLODBiasChanged(float value)
		{
			// Reverses Awake's division, so a slider value of 8 stores a bias of 2.
			Settings.Instance.changeLODBios(value * 0.25f);
		}

		public void onPeopleAnimationQualityChanged(float value)
		{
			Settings.Instance.changePeopleAnimationQuality(value);
		}
		public void resetLODBias()
		{
			lodBiasSlider.value = 8f;
		}

		public void onAmbientOcclusionIntensityChanged(float value)
		{
			Settings.Instance.changeGraphicsAmbientOcclusionIntensity(ambientOcclusionSlider.normalizedValue);
		}

		public void resetAmbientOcclusionIntensity()
		{
			ambientOcclusionSlider.normalizedValue = 0.8f;
		}
	}
}
