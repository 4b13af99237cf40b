/*
 * Builds one catalogue entry for a decoration in the builder panel. It shows theme and DLC badges,
 * and for each customization component on the prefab it shows a control for colors, size or
 * particle velocity. Controls are created on first need, parented under
 * customizationControlsPanel, and reused when the entry is given another object. User edits flow
 * to the enclosing BuilderTab, while Builder's change events flow back through the on...Changed
 * handlers, which setObject subscribes and unbind removes.
 */
using Parkitect.UI;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DecoBuilderEntry : UIItemEntry
{
	public Transform customizationControlsPanel;
	public Image dlcIcon;
	public Image themeIcon;
	private UIColorPickerPalettedButton colorPickerPalettedButton;
	private ColorPickerButton colorPickerButton;
	private UISizeChangerButton sizeChangerButton;
	private UISizeChangerButton particleVelocityChangerButton;
	
	/// <summary>
	/// Cache for the BuilderTab found among the parents; the lookup runs on first use, and again on
	/// later uses as long as none was found.
	/// </summary>
	private BuilderTab __builderTab;
	private BuilderTab builderTab
	{
		get
		{
			if (this.__builderTab == null)
			{
				this.__builderTab = GetComponentInParent<BuilderTab>();
			}

			return this.__builderTab;
		}
	}

	public override void setObject(SerializedMonoBehaviour itemPrefab)
	{
		base.setObject(itemPrefab);
		BuildableObject buildableObject = itemPrefab as BuildableObject;
		string themeTag = buildableObject.themeTag;
		// An empty or missing theme tag falls back to the "Generic" theme; if the asset manager
		// has no theme for the tag, the theme icon is hidden instead.
		if (string.IsNullOrEmpty(themeTag))
		{
			themeTag = "Generic";
		}
		ThemeContainer theme = ScriptableSingleton<AssetManager>.Instance.getTheme(themeTag);
		if (theme != null)
		{
			themeIcon.sprite = theme.sprite;
			themeIcon.gameObject.SetActive(true);
		}
		else
		{
			themeIcon.gameObject.SetActive(false);
		}
		// The DLC badge is visible only for objects tied to a DLC, and its sprite is looked up
		// only in that case.
		dlcIcon.gameObject.SetActive(buildableObject.dlcID != DLC_ID.NONE);
		if (buildableObject.dlcID != DLC_ID.NONE)
		{
			dlcIcon.sprite = ScriptableSingleton<AssetManager>.Instance.getDLC(buildableObject.dlcID).objectIcon;
		}
		// Every control is hidden before the components are scanned, so a control left over from
		// the previous object stays hidden unless this prefab has a matching customization; for
		// example, switching from a colorable object to one with only CustomSize leaves the color
		// button inactive.
		if (colorPickerPalettedButton != null)
		{
			colorPickerPalettedButton.gameObject.SetActive(false);
		}
		if (colorPickerButton != null)
		{
			colorPickerButton.gameObject.SetActive(false);
		}
		if (sizeChangerButton != null)
		{
			sizeChangerButton.gameObject.SetActive(false);
		}
		if (particleVelocityChangerButton != null)
		{
			particleVelocityChangerButton.gameObject.SetActive(false);
		}
		// Each component is matched in turn against CustomColors, CustomSize and
		// CustomParticleSystemSettings; a CustomColors with an empty color list gets no control.
		IObjectCustomization[] components = itemPrefab.GetComponents<IObjectCustomization>();
		foreach (IObjectCustomization customization in components)
		{
			CustomColors customColors = customization as CustomColors;
			if (customColors != null && customColors.getColors().Length > 0)
			{
				if (colorPickerButton == null)
				{
					// The color button is instantiated only the first time; its selection, open
					// and close handlers are attached here once, while the color-changed handler
					// below is added again on every setObject call.
					colorPickerButton = Instantiate<ColorPickerButton>(ScriptableSingleton<UIAssetManager>.Instance.colorPickerButton);
					colorPickerButton.transform.SetParent(customizationControlsPanel, false);
					colorPickerButton.OnColorSelected += delegate(int index)
					{
						// Picking a color also submits this entry's own button, as if the item had
						// been clicked.
						button.OnSubmit(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
					};
					
					// Each opened picker pushes on the tab and each close pops, keeping the tab's
					// count of open pickers paired; the pop is skipped when no BuilderTab is
					// found.
					colorPickerButton.OnColorPickerOpened += delegate() { builderTab.pushColorPickerOpened(); };
					colorPickerButton.OnColorPickerClosed += delegate()
					{
						if (builderTab != null)
						{
							builderTab.popColorPickerOpened();	
						}
					};
				}
				else
				{
					colorPickerButton.gameObject.SetActive(true);
				}
				colorPickerButton.resetOnColorChanged();
				colorPickerButton.OnColorChanged += delegate(int index)
				{
					// The Builder handler is detached around updateCustomColors, so if that call
					// raises OnCustomColorsChanged, this entry does not reload the palette it is
					// sending; the entry is then re-rendered.
					Builder.OnCustomColorsChanged -= onCustomColorsChanged;
					builderTab.updateCustomColors(itemPrefab, this.colorPickerButton.getColors());
					Builder.OnCustomColorsChanged += onCustomColorsChanged;
					renderItemEntry(false);
				};
				Color[] palette = customColors.getColors();
				Color[] storedColors;
				// Colors stored for this object in Builder take precedence over the prefab's
				// default palette.
				if (Builder.tryGetStoredCustomColors(buildableObject, out storedColors))
				{
					palette = storedColors;
				}
				colorPickerButton.setPalette(palette);
				Builder.OnCustomColorsChanged += onCustomColorsChanged;
			}
			else
			{
				CustomSize customSize = customization as CustomSize;
				if (customSize != null)
				{
					if (sizeChangerButton == null)
					{
						sizeChangerButton = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiSizeChangerButton);
						sizeChangerButton.transform.SetParent(customizationControlsPanel, false);
						// The size toggle joins this entry's ToggleGroup, which keeps at most one
						// toggle in that group on at a time.
						sizeChangerButton.GetComponent<Toggle>().group = GetComponent<ToggleGroup>();
					}
					else
					{
						sizeChangerButton.gameObject.SetActive(true);
					}
					sizeChangerButton.resetOnSizeChanged();
					float size = customSize.getValue();
					float storedSize;
					// A stored size overrides customSize.getValue(); the control is bounded by
					// customSize.minSize and customSize.maxSize.
					if (Builder.tryGetStoredCustomSize(buildableObject, out storedSize))
					{
						size = storedSize;
					}
					sizeChangerButton.setCustomSize(size, customSize.minSize, customSize.maxSize);
					sizeChangerButton.OnSizeChanged += delegate(float newSize)
					{
						builderTab.updateObjectSize(itemPrefab, newSize);
						// The price is refreshed after each size change; the velocity control
						// below does not refresh it.
						updatePrice();
					};
					Builder.OnCustomSizeChanged += onCustomSizeChanged;
				}
				else
				{
					CustomParticleSystemSettings customParticleSystemSettings = customization as CustomParticleSystemSettings;
					if (customParticleSystemSettings != null)
					{
						if (particleVelocityChangerButton == null)
						{
							// Particle velocity reuses the size-changer prefab with the multiplier
							// range as its bounds, and its changes are passed to
							// builderTab.updateObjectSize just as sizes are.
							particleVelocityChangerButton = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiSizeChangerButton);
							particleVelocityChangerButton.transform.SetParent(customizationControlsPanel, false);
							particleVelocityChangerButton.GetComponent<Toggle>().group = GetComponent<ToggleGroup>();
						}
						else
						{
							particleVelocityChangerButton.gameObject.SetActive(true);
						}
						particleVelocityChangerButton.resetOnSizeChanged();
						float velocity = customParticleSystemSettings.getValue();
						float storedVelocity;
						if (Builder.tryGetParticleSystemSettingValue(buildableObject, out storedVelocity))
						{
							velocity = storedVelocity;
						}
						particleVelocityChangerButton.setCustomSize(velocity, customParticleSystemSettings.multiplierMin, customParticleSystemSettings.multiplierMax);
						particleVelocityChangerButton.OnSizeChanged += delegate(float newSize)
						{
							builderTab.updateObjectSize(itemPrefab, newSize);
						};
						Builder.OnParticleSystemSettingValueChanged += onCustomParticleSystemSettingsChanged;
					}
				}
			}
		}
	}

	protected override void unbind()
	{
		// Detaches the three Builder handlers that setObject may have attached, so events for this
		// entry's earlier object stop reaching it.
		Builder.OnCustomColorsChanged -= onCustomColorsChanged;
		Builder.OnCustomSizeChanged -= onCustomSizeChanged;
		Builder.OnParticleSystemSettingValueChanged -= onCustomParticleSystemSettingsChanged;
	}

	private void onCustomColorsChanged(BuildableObject buildableObject)
	{
		// Builder raises these events for any object; each handler compares reference names,
		// reacts only to this entry's own object, and copies the stored value into its control.
		if (buildableObject.getReferenceName() != getObject().getReferenceName())
		{
			return;
		}
		Color[] storedColors;
		if (Builder.tryGetStoredCustomColors(buildableObject, out storedColors))
		{
			colorPickerButton.setPalette(storedColors);
			renderItemEntry(false);
		}
	}

	private void onCustomSizeChanged(BuildableObject buildableObject)
	{
		if (buildableObject.getReferenceName() != getObject().getReferenceName())
		{
			return;
		}
		float size;
		if (Builder.tryGetStoredCustomSize(buildableObject, out size))
		{
			sizeChangerButton.setCustomSize(size);
		}
	}

	private void onCustomParticleSystemSettingsChanged(BuildableObject buildableObject)
	{
		if (buildableObject.getReferenceName() != getObject().getReferenceName())
		{
			return;
		}
		float size;
		if (Builder.tryGetParticleSystemSettingValue(buildableObject, out size))
		{
			particleVelocityChangerButton.setCustomSize(size);
		}
	}

	private void OnEnable()
	{
		// Refreshes the price whenever the entry becomes active.
		updatePrice();
	}

	protected override float getDownscaleObjectRenderBelowSize()
	{
		return 1f;
	}
	
	
	protected override string getTooltip(SerializedMonoBehaviour item)
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Tooltip text is the item's description, followed by a "Mod: <name>" line when the asset
		// manager maps the item to a mod.
		stringBuilder.Append(item.getDescription());
		
		ModManager.ModEntry modEntry = ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(item);
		if (modEntry != null)
		{
			stringBuilder.Append("\n" + "Mod: " + modEntry.getName());
		}

		return stringBuilder.ToString();
	}
}
