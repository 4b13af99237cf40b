/*
 * Mirrors the park's guest-behaviour settings onto a set of sliders and writes changes back. Awake
 * copies the current values from GameController.Instance.park.settings into each slider. Each
 * public setter stores one slider's new value straight into that same settings object. The
 * settings object stays the single shared state, and the panel keeps no copy of its own.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkSettingsPanel : MonoBehaviour
	{
		public Slider maxGuestModifierSlider;

		public RangeSlider moneyRangeSlider;

		public Slider intensitySlider;

		public Slider happinessSlider;

		public Slider hungerSlider;

		public Slider thirstSlider;

		public Slider tirednessSlider;

		public Slider nauseaSlider;

		/// <summary>
		/// Assigning Slider.value clamps it to that slider's own min and max. When the value
		/// changes, it also raises onValueChanged, so any setter wired to a slider can run here and
		/// write the clamped value back.
		/// </summary>
		private void Awake()
		{
			this.maxGuestModifierSlider.value = GameController.Instance.park.settings.maxGuestMultiplicator;
			this.moneyRangeSlider.set(GameController.Instance.park.settings.moneyRangeMin, GameController.Instance.park.settings.moneyRangeMax);
			this.intensitySlider.value = GameController.Instance.park.settings.intensityMean;
			this.happinessSlider.value = GameController.Instance.park.settings.happinessMultiplicator;
			this.hungerSlider.value = GameController.Instance.park.settings.hungerMultiplicator;
			this.thirstSlider.value = GameController.Instance.park.settings.thirstMultiplicator;
			this.tirednessSlider.value = GameController.Instance.park.settings.tirednessMultiplicator;
			this.nauseaSlider.value = GameController.Instance.park.settings.nauseaMultiplicator;
		}

		public void setSpawnRate(float rate)
		{
			GameController.Instance.park.settings.maxGuestMultiplicator = rate;
		}

		/// <summary>
		/// Stores both ends of the range slider's pair as received, which is the same pair Awake
		/// passes to set.
		/// </summary>
		public void setMoneyRange(float min, float max)
		{
			GameController.Instance.park.settings.moneyRangeMin = min;
			GameController.Instance.park.settings.moneyRangeMax = max;
		}

		public void setIntensityMean(float value)
		{
			GameController.Instance.park.settings.intensityMean = value;
		}

		public void setHappinessMultiplicator(float value)
		{
			GameController.Instance.park.settings.happinessMultiplicator = value;
		}

		public void setHungerMultiplicator(float value)
		{
			GameController.Instance.park.settings.hungerMultiplicator = value;
		}

		public void setThirstMultiplicator(float value)
		{
			GameController.Instance.park.settings.thirstMultiplicator = value;
		}

		public void setTirednessMultiplicator(float value)
		{
			GameController.Instance.park.settings.tirednessMultiplicator = value;
		}

		public void setNauseaMultiplicator(float value)
		{
			GameController.Instance.park.settings.nauseaMultiplicator = value;
		}
	}
}
