/*
 * Edits the terrain-type part of a terrain generator: primary and secondary terrain types, how
 * much secondary terrain appears, beach amount and size, and diversity. load reads the generator's
 * values into two toggle groups of terrain entries and four sliders. The toggles update the
 * selected types and preview images as the user clicks. save writes everything back to the
 * generator and reports whether anything changed, while setInteractive locks or unlocks all of
 * these controls together.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TerrainTypeGeneratorStep : TerrainGeneratorStep
	{
		[SerializeField]
		private ToggleGroup primaryTerrainToggleGroup;

		[SerializeField]
		private ToggleGroup secondaryTerrainToggleGroup;

		[SerializeField]
		private RectTransform primaryTerrainPanel;

		[SerializeField]
		private RectTransform secondaryTerrainPanel;

		[SerializeField]
		private TerrainTypeEntry terrainTypeEntryGO;

		[SerializeField]
		private Slider secondaryTerrainAmountSlider;

		[SerializeField]
		private Slider beachesSlider;

		[SerializeField]
		private Slider beachSizeSlider;

		[SerializeField]
		private Slider terrainTypeDiversitySlider;

		[SerializeField]
		private RawImage lowImage;

		[SerializeField]
		private RawImage highImage;

		private int primaryTerrainType;

		private int secondaryTerrainType;

		private void loadTerrain(ToggleGroup toggleGroup, RawImage image, RectTransform panel, int defaultTerrain)
		{
			// terrainIndex is the position in AssetManager's terrainTypes, and that position is
			// what terrainType holds and what the generator stores.
			int terrainIndex = 0;
			foreach (TerrainType current in ScriptableSingleton<AssetManager>.Instance.terrainTypes)
			{
				TerrainTypeEntry terrainTypeEntry = UnityEngine.Object.Instantiate<TerrainTypeEntry>(this.terrainTypeEntryGO);
				terrainTypeEntry.toggle.group = toggleGroup;
				terrainTypeEntry.toggle.isOn = (terrainIndex == defaultTerrain);
				terrainTypeEntry.terrainType = terrainIndex;
				// Only the default type's preview is copied to the large image, so the image
				// matches the toggle that is set on.
				if (terrainIndex == defaultTerrain)
				{
					image.texture = current.previewTexture;
					image.uvRect = current.previewTextureRect;
				}
				terrainTypeEntry.transform.SetParent(panel, false);
				// The listener fires for every entry turning on or off. terrainTypeSelected
				// ignores the flag and rereads both groups.
				terrainTypeEntry.GetComponent<Toggle>().onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>(this.terrainTypeSelected));
				terrainIndex++;
			}
		}

		private void terrainTypeSelected(bool on)
		{
			// Reads the active toggle of each group, so a change in either group refreshes both
			// selections and both preview images.
			TerrainTypeEntry primaryEntry = this.primaryTerrainToggleGroup.GetActive().GetComponent<TerrainTypeEntry>();
			TerrainTypeEntry secondaryEntry = this.secondaryTerrainToggleGroup.GetActive().GetComponent<TerrainTypeEntry>();
			this.primaryTerrainType = primaryEntry.terrainType;
			this.secondaryTerrainType = secondaryEntry.terrainType;
			this.lowImage.texture = primaryEntry.image.texture;
			this.lowImage.uvRect = primaryEntry.image.uvRect;
			this.highImage.texture = secondaryEntry.image.texture;
			this.highImage.uvRect = secondaryEntry.image.uvRect;
		}

		protected override void load()
		{
			this.primaryTerrainType = this.generator.primaryTerrainType;
			this.secondaryTerrainType = this.generator.secondaryTerrainType;
			this.loadTerrain(this.primaryTerrainToggleGroup, this.lowImage, this.primaryTerrainPanel, this.generator.primaryTerrainType);
			this.loadTerrain(this.secondaryTerrainToggleGroup, this.highImage, this.secondaryTerrainPanel, this.generator.secondaryTerrainType);
			// The slider shows the amount of secondary terrain, the inverse of the stored
			// threshold. A threshold of 0.7 shows as 0.3, and save converts back with the same
			// 1-minus step.
			this.secondaryTerrainAmountSlider.value = 1f - this.generator.secondaryTerrainTypeThreshold;
			this.beachesSlider.value = this.generator.beachesValue;
			this.beachSizeSlider.value = this.generator.beachSize;
			this.terrainTypeDiversitySlider.value = this.generator.terrainTypeScale;
		}

		public override bool save()
		{
			float secondaryThreshold = 1f - this.secondaryTerrainAmountSlider.value;
			float beachesValue = this.beachesSlider.value;
			float beachSize = this.beachSizeSlider.value;
			float terrainTypeScale = this.terrainTypeDiversitySlider.value;
			// The result is true when any type or slider value differs from the generator's,
			// compared with exact float equality. It is computed before the writes below overwrite
			// the old values.
			bool result = this.primaryTerrainType != this.generator.primaryTerrainType || this.secondaryTerrainType != this.generator.secondaryTerrainType || !secondaryThreshold.Equals(this.generator.secondaryTerrainTypeThreshold) || !beachesValue.Equals(this.generator.beachesValue) || !beachSize.Equals(this.generator.beachSize) || !terrainTypeScale.Equals(this.generator.terrainTypeScale);
			this.generator.primaryTerrainType = this.primaryTerrainType;
			this.generator.secondaryTerrainType = this.secondaryTerrainType;
			this.generator.secondaryTerrainTypeThreshold = secondaryThreshold;
			this.generator.beachesValue = beachesValue;
			this.generator.beachSize = beachSize;
			this.generator.terrainTypeScale = terrainTypeScale;
			return result;
		}

		/// <summary>
		/// Covers the toggles of both panels, however many load created, plus the four sliders.
		/// </summary>
		public override void setInteractive(bool value)
		{
			Toggle[] primaryToggles = this.primaryTerrainPanel.GetComponentsInChildren<Toggle>();
			Toggle[] secondaryToggles = this.secondaryTerrainPanel.GetComponentsInChildren<Toggle>();
			for (int i = 0; i < primaryToggles.Length; i++)
			{
				Toggle toggle = primaryToggles[i];
				toggle.interactable = value;
			}
			for (int j = 0; j < secondaryToggles.Length; j++)
			{
				Toggle secondaryToggle = secondaryToggles[j];
				secondaryToggle.interactable = value;
			}
			this.secondaryTerrainAmountSlider.interactable = value;
			this.beachesSlider.interactable = value;
			this.beachSizeSlider.interactable = value;
			this.terrainTypeDiversitySlider.interactable = value;
		}
	}
}
