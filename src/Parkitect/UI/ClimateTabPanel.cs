/*
 * Edits the park's twelve-month climate held by the weather controller: for each month, a rate per
 * weather kind and a temperature range. Awake fills the preset dropdown with the preset names plus
 * a trailing "Custom" entry, finds which preset equals the current climate, and shows the first
 * month. Picking a preset applies it through the weather controller. Picking "Custom" shows the
 * advanced panel, where the month dropdown and sliders edit months in place. Every slider handler
 * writes into the month currently selected in the month dropdown.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
  public class ClimateTabPanel : MonoBehaviour
  {
    [SerializeField]
    private TMP_Dropdown monthsDropdown;
    [SerializeField]
    private Slider sunnySlider;
    [SerializeField]
    private Slider cloudySlider;
    [SerializeField]
    private Slider rainySlider;
    [SerializeField]
    private Slider stormySlider;
    [SerializeField]
    private RangeSlider temperatureSlider;
    [SerializeField]
    private TextMeshProUGUI temperatureText;
    [SerializeField]
    private RectTransform advancedRectTransform;
    [SerializeField]
    private TMP_Dropdown presetsDrowdown;
    private WeatherController weatherController;

    private void Awake()
    {
      weatherController = GameController.Instance.park.weatherController;
      // Options are the preset keys in dictionary order followed by "Custom", so option i maps to
      // the i-th key and index presets.Count means Custom.
      presetsDrowdown.AddOptions(new System.Collections.Generic.List<string>(weatherController.presets.Keys)
      {
        I18N.GetString("Custom")
      });
      presetsDrowdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(updatedPreset));
      monthsDropdown.AddOptions(Calendar.getMonthNames());
      monthsDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(loadMonth));
      sunnySlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(updatedSunny));
      cloudySlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(updatedCloudy));
      rainySlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(updatedRainy));
      stormySlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(updatedStormy));
      temperatureSlider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float, float>(updatedTemperature));
      advancedRectTransform.gameObject.SetActive(false);
      // Listeners are already attached here, so assigning the preset dropdown value can run
      // updatedPreset, and loadMonth's slider assignments can run the weather handlers.
      selectPreset();
      loadMonth(0);
    }

    private void updatedPreset(int presetIndex)
    {
      // One past the last preset is the "Custom" option: the view resets to the first month and
      // the advanced editors appear, and the climate is left as it is.
      if (presetIndex == weatherController.presets.Count)
      {
        monthsDropdown.value = 0;
        loadMonth(0);
        advancedRectTransform.gameObject.SetActive(true);
      }
      else
      {
        advancedRectTransform.gameObject.SetActive(false);
        string key = Enumerable.ElementAt(weatherController.presets.Keys, presetIndex);
        weatherController.setPreset(key);
      }
    }

    private void selectPreset()
    {
      // Compares each preset with the current climate month by month and stops at the first full
      // match. With no match the index ends at presets.Count, the "Custom" option; for example,
      // three presets and no match give 3.
      int presetIndex = 0;
      foreach (WeatherController.WeatherMonth[] climate in weatherController.presets.Values)
      {
        bool isMatch = true;
        for (int index = 0; index < 12; ++index)
        {
          WeatherController.WeatherMonth presetMonth = climate[index];
          WeatherController.WeatherMonth currentMonth = weatherController.Climate[index];
          if (!presetMonth.Equals(currentMonth))
          {
            isMatch = false;
            break;
          }
        }
        if (isMatch)
          break;
        ++presetIndex;
      }
      presetsDrowdown.value = presetIndex;
      advancedRectTransform.gameObject.SetActive(presetIndex == weatherController.presets.Count);
    }

    private void loadMonth(int month)
    {
      WeatherController.WeatherMonth climateMonth = weatherController.Climate[month];
      // Only weather kinds present in this month move their slider, and a slider whose kind is
      // absent keeps its previous value.
      foreach (WeatherController.WeatherType weather in climateMonth.Weathers)
      {
        if (weather is WeatherController.Sunny)
          sunnySlider.value = weather.Rate;
        else if (weather is WeatherController.Cloudy)
          cloudySlider.value = weather.Rate;
        else if (weather is WeatherController.Rainy)
          rainySlider.value = weather.Rate;
        else if (weather is WeatherController.Stormy)
          stormySlider.value = weather.Rate;
      }
      temperatureSlider.set(climateMonth.MinTemperature, climateMonth.MaxTemperature);
      temperatureText.text = I18N.GetString("{0} - {1}", TextUtility.formatTemperature(climateMonth.MinTemperature), TextUtility.formatTemperature(climateMonth.MaxTemperature));
    }

    private void updateWeather(float newValue, Type weatherType)
    {
      WeatherController.WeatherMonth climateMonth = weatherController.Climate[monthsDropdown.value];
      foreach (WeatherController.WeatherType weather in climateMonth.Weathers)
      {
        // Matches on the exact runtime type, so a subclass of the requested kind does not count.
        if (weather.GetType() == weatherType)
        {
          weather.Rate = newValue;
          return;
        }
      }
      // A kind missing from the month is created with its parameterless constructor and appended,
      // so moving a slider can add a weather kind.
      WeatherController.WeatherType instance = Activator.CreateInstance(weatherType) as WeatherController.WeatherType;
      instance.Rate = newValue;
      climateMonth.Weathers.Add(instance);
    }

    private void updatedSunny(float newValue) => updateWeather(newValue, typeof (WeatherController.Sunny));

    private void updatedRainy(float newValue) => updateWeather(newValue, typeof (WeatherController.Rainy));

    private void updatedCloudy(float newValue) => updateWeather(newValue, typeof (WeatherController.Cloudy));

    private void updatedStormy(float newValue) => updateWeather(newValue, typeof (WeatherController.Stormy));

    private void updatedTemperature(float min, float max)
    {
      WeatherController.WeatherMonth climateMonth = weatherController.Climate[monthsDropdown.value];
      climateMonth.MinTemperature = min;
      climateMonth.MaxTemperature = max;
      temperatureText.text = I18N.GetString("{0} - {1}", TextUtility.formatTemperature(min), TextUtility.formatTemperature(max));
    }
  }
}
