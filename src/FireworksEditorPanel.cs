/*
 * Edits the settings of one fireworks effect entry through dropdowns, a color picker, a size
 * slider, a duration field and a 3D target-selection area, and shows a rendered preview. User
 * input never writes the settings directly. Each input handler submits an EffectBox command to
 * CommandController, and the panel updates its widgets only when the settings object raises its
 * change events, setting values without re-notifying and then refreshing the preview and control
 * visibility. Fireworks and launch visualizers are indexed once into static, name-sorted lookup
 * tables shared by every panel instance. setEffectEntry must run before initialize, because
 * initialize reads the settings and the entry's target.
 */
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FireworksEditorPanel : AbstractEditorPanel
{
    [Header("Type fields")] 
    [SerializeField] private TMP_Dropdown typeDropdown;

    [Header("Visualizer fields")] 
    [SerializeField] private RectTransform visualizerTransform;
    [SerializeField] private TMP_Dropdown visualizerTypeDropdown;

    [Header("Color fields")] 
    [SerializeField] private ColorPickerButton colorPickerButton;
    
    [Header("Size fields")] 
    [SerializeField] private GameObject sizeSliderObject;
    [SerializeField] private Slider sizeSlider;
    [SerializeField] private TextMeshProUGUI sizeSliderValueText;
    
    [Header("Duration fields")] 
    [SerializeField] private GameObject durationObject;
    [SerializeField] private UIUnitInputField durationInputField;
    [SerializeField] private InputFieldValidatorFloat durationInputFieldValidator;
    
    [Header("Preview settings")]
    [SerializeField] private RawImage previewImage;

    /// <summary>
    /// Guards the static tables below so they are filled only on the first initialize of any panel.
    /// </summary>
    private static bool fireworksInitialized;
    /// <summary>
    /// Maps fireworks assets to dropdown indices. An id equals the asset's position in
    /// fireworksNames, so dropdown value i refers to idToFireworksAssoc[i].
    /// </summary>
    private static Dictionary<Fireworks, int> fireworksToIdAssoc = new Dictionary<Fireworks, int>();
    private static Dictionary<int, Fireworks> idToFireworksAssoc = new Dictionary<int, Fireworks>();
    private static List<string> fireworksNames = new List<string>();

    /// <summary>
    /// Same mapping for launch visualizers, limited to the selectable ones.
    /// </summary>
    private static Dictionary<FireworksLaunchVisualizer, int> visualizerToIdAssoc = new Dictionary<FireworksLaunchVisualizer, int>();
    private static Dictionary<int, FireworksLaunchVisualizer> idToVisualizerAssoc = new Dictionary<int, FireworksLaunchVisualizer>();
    private static List<string> visualizerNames = new List<string>();

    /// <summary>
    /// Per-asset default colors stored as {channel 1, channel 2}, filled lazily by getDefaultColor.
    /// </summary>
    private static Dictionary<Fireworks, Color[]> fireworksDefaultColorsCache = new Dictionary<Fireworks, Color[]>();

    /// <summary>
    /// The settings object whose events this panel is subscribed to; it is swapped when the entry's
    /// settings object changes.
    /// </summary>
    private Fireworks.Settings settings;
    private EffectEntry effectEntry;
    private EffectsTargetSelectionArea effectsTargetSelectionArea;
    /// <summary>
    /// Set while the panel itself writes into the duration field, so onDurationChanged ignores that
    /// write instead of issuing a command.
    /// </summary>
    private bool updatingDurationValue;
    /// <summary>
    /// Records that kill already unloaded the preview, so OnDestroy does not unload it a second
    /// time.
    /// </summary>
    private bool fireworksUnloaded;

    private static void InitializeFireworks()
    {
        if (fireworksInitialized)
        {
            return;
        }

        fireworksInitialized = true;

        // find all fireworks objects and connect names with their entries
        var fireworksEntriesSorted = ScriptableSingleton<AssetManager>.Instance.getFireworksObjects().OrderBy((entry) => entry.getName());

        int i = 0;
        foreach (var fireworksEntry in fireworksEntriesSorted)
        {
            fireworksToIdAssoc.Add(fireworksEntry, i);
            idToFireworksAssoc.Add(i, fireworksEntry);
            fireworksNames.Add(fireworksEntry.getName());
            i++;
        }

        var fireworksEntriesVisualizerSorted = ScriptableSingleton<AssetManager>.Instance.getFireworksLaunchVisualizerObjects().OrderBy((entry) => entry.getName());

        // The counter restarts and advances only for selectable visualizers, so skipped entries
        // leave no gaps in the ids.
        i = 0;
        foreach (var visualizerEntry in fireworksEntriesVisualizerSorted)
        {
            if (visualizerEntry.selectableAsVisualizer)
            {
                visualizerToIdAssoc.Add(visualizerEntry, i);
                idToVisualizerAssoc.Add(i, visualizerEntry);
                visualizerNames.Add(visualizerEntry.getName());
                i++;
            }
        }
    }

    /// <summary>
    /// Needs to be called before Initialize(). Generally immediately after GameObject instantiation.
    /// </summary>
    public void setEffectEntry(EffectEntry effectEntry)
    {
        // Detach from the previous settings object before the field is replaced.
        unregisterSettingsEvents();

        if (effectEntry != null)
        {
            effectEntry.onDurationChanged -= onEffectEntryDurationChanged;
            effectEntry.onSettingsChanged -= onEffectEntrySettingsChanged;
        }

        this.effectEntry = effectEntry;
        
        if (effectEntry != null)
        {
            effectEntry.onDurationChanged += onEffectEntryDurationChanged;
            effectEntry.onSettingsChanged += onEffectEntrySettingsChanged;
        }

        // If the entry carries no fireworks settings, a fresh Settings object is used so the panel
        // still has something to bind to.
        if (effectEntry.settings is Fireworks.Settings fireworksSettings)
        {
            settings = fireworksSettings;
        }
        else
        {
            settings = new Fireworks.Settings();
        }

        registerSettingsEvents();
    }

    public override void initialize()
    {
        base.initialize();

        InitializeFireworks();
        
        // add fireworks types to dropdown and initialize it to the desired fireworks
        typeDropdown.AddOptions(fireworksNames);

        // Passing the current fireworks hits the equality early return in onFireworksChanged, so
        // no commands are issued and only the dropdown index is set silently.
        if (settings.fireworks != null && fireworksToIdAssoc.ContainsKey(settings.fireworks))
        {
            onFireworksChanged(settings.fireworks);
            typeDropdown.SetValueWithoutNotify(fireworksToIdAssoc[settings.fireworks]);
        }
        else
        {
            // Otherwise the first name-sorted fireworks is chosen through the normal command path.
            onFireworksChanged(0);
        }

        typeDropdown.RefreshShownValue();
        // The listener is attached only after the initial value is set, so setup does not trigger
        // a change.
        typeDropdown.onValueChanged.AddListener(onFireworksChanged);

        // add launch visualizers to its dropdown and initialize it to the desired visualizer
        visualizerTypeDropdown.AddOptions(visualizerNames);

        // Same pattern for the visualizer: a known visualizer is shown silently, and anything else
        // falls back to id 0 through a command.
        if (settings.launchVisualizer != null && visualizerToIdAssoc.ContainsKey(settings.launchVisualizer))
        {
            if (settings.launchVisualizer != null)
            {
                onVisualizerChanged(settings.launchVisualizer);
            }
            
            if (settings.launchVisualizer != null)
            {
                visualizerTypeDropdown.SetValueWithoutNotify(visualizerToIdAssoc[settings.launchVisualizer]);
            }
        }
        else
        {
            onVisualizerChanged(0);
        }

        visualizerTypeDropdown.RefreshShownValue();
        visualizerTypeDropdown.onValueChanged.AddListener(onVisualizerChanged);

        // initialize target selection area
        effectsTargetSelectionArea = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.effectsTargetSelectionArea);
        effectsTargetSelectionArea.setHeight(settings.launchHeight);
        effectsTargetSelectionArea.setHorizontalOffset(settings.launchOffset);
        effectsTargetSelectionArea.transform.position = effectEntry.getTarget().transform.position;
        effectsTargetSelectionArea.onHeightChanged += onHeightChanged;
        effectsTargetSelectionArea.onHorizontalOffsetChanged += onHorizontalOffsetChanged;
        // Shown only for fireworks with a fixed duration; fireworks with an adjustable duration
        // hide it, matching updateSettingsVisibility.
        effectsTargetSelectionArea.gameObject.SetActive(settings.fireworks != null && !settings.fireworks.canChangeDuration);

        // initialize color buttons
        if (settings.fireworks == null || settings.fireworks.canChangeColor2)
        {
            colorPickerButton.setPalette(new Color[] {settings.color1, settings.color2}, 2);
        }
        else
        {
            colorPickerButton.setPalette(new Color[] {settings.color1}, 1);
        }

        colorPickerButton.OnColorChanged += onColorChanged;

        // initialize size controls
        if (settings.fireworks != null)
        {
            // The range is set before the value because the Slider clamps its value to
            // minValue..maxValue.
            sizeSlider.minValue = settings.fireworks.sizeMin;
            sizeSlider.maxValue = settings.fireworks.sizeMax;
        }

        // Assigned before the listener is added, so the initial value does not issue a size
        // command.
        sizeSlider.value = settings.sizeScale;
        sizeSlider.onValueChanged.AddListener(onSizeScaleChanged);

        sizeSliderValueText.text = TextUtility.formatPercentage(settings.sizeScale);

        // initialize duration controls
        if (settings.fireworks != null && settings.fireworks.canChangeDuration)
        {
            // The flag keeps the programmatic setValue below from reaching onDurationChanged.
            updatingDurationValue = true;
            
            durationInputFieldValidator.minValue = settings.fireworks.durationMin;
            durationInputFieldValidator.maxValue = settings.fireworks.durationMax;
            
            durationInputField.setValue(effectEntry.duration);
            
            updatingDurationValue = false;
        }
        
        updatePreview();
        
        updateSettingsVisibility();
    }

    /// <summary>
    /// Returns the default color for channel 1 or 2 (1-based) by inspecting an inactive copy of the
    /// fireworks' prefabs, and caches both channels per asset.
    /// </summary>
    private Color getDefaultColor(Fireworks fireworksGO, int channel)
    {
        // The cache array is 0-based, so channel 2 reads element 1.
        if (fireworksDefaultColorsCache.TryGetValue(fireworksGO, out var resultColors))
        {
            return resultColors[channel - 1];
        }
        
        var fireworksExplosion = fireworksGO.getExplosion();

        bool givenColor1 = false;
        bool givenColor2 = false;
        
        var result1 = Color.white;
        var result2 = Color.white;

        if (fireworksExplosion != null)
        {
            // A deactivated copy of the explosion is inspected, and the start color of the first
            // particle system is read for each channel it allows.
            var fireworksExplosionInstance = Object.Instantiate(fireworksExplosion);
            fireworksExplosionInstance.gameObject.SetActive(false);

            if (fireworksExplosionInstance.explosionEffect != null)
            {
                if (fireworksExplosionInstance.canChangeColor1 && fireworksExplosionInstance.explosionEffect.color1.Length > 0)
                {
                    result1 = fireworksExplosionInstance.explosionEffect.color1[0].main.startColor.color;
                    givenColor1 = true;
                }

                if (fireworksExplosionInstance.canChangeColor2 && fireworksExplosionInstance.explosionEffect.color2.Length > 0)
                {
                    result2 = fireworksExplosionInstance.explosionEffect.color2[0].main.startColor.color;
                    givenColor2 = true;
                }
            }

            Object.Destroy(fireworksExplosionInstance);
        }

        // Used only when the explosion gave neither color. In that case only channel 1 can come
        // from the launch's static visualizer, and channel 2 stays white.
        if (!givenColor1 && !givenColor2)
        {
            // use launch visualizer as fallback
            var launch = fireworksGO.getLaunch();

            if (launch.staticVisualizerGO != null)
            {
                var visualizerInstance = Object.Instantiate(launch.staticVisualizerGO);
                visualizerInstance.gameObject.SetActive(false);
                
                if (!givenColor1)
                {
                    if (visualizerInstance.canChangeColor1)
                    {
                        result1 = visualizerInstance.particlesMain.main.startColor.color;
                    }
                }
                
                Object.Destroy(visualizerInstance);
            }
        }

        // White results are cached too, so later lookups for the same asset never instantiate
        // anything again.
        fireworksDefaultColorsCache[fireworksGO] = new Color[] {result1, result2};

        return fireworksDefaultColorsCache[fireworksGO][channel - 1];
    }

    private void onFireworksChanged(int index)
    {
        // Converts a dropdown index into the asset through the id table.
        var selectedFireworks = idToFireworksAssoc[index];
        onFireworksChanged(selectedFireworks);
    }

    private void onFireworksChanged(Fireworks fireworks)
    {
        // Reselecting the same fireworks does nothing, so no commands are issued.
        if (settings.fireworks == fireworks)
        {
            return;
        }

        if (fireworks.canChangeColor1)
        {
            var color1 = settings.color1;
            var color2 = settings.color2;

            // A white color counts as unset and is replaced by the new fireworks' default,
            // submitted as its own color command.
            if (settings.color1 == Color.white)
            {
                color1 = getDefaultColor(fireworks, 1);
                
                CommandController.Instance.addCommand(
                    new EffectBoxChangeFireworksColorCommand(effectTimelineEditor.effectBox, effectEntry, 1, color1)
                ).setTimedOut();
            }

            // The palette shows two swatches only when the new fireworks supports a second color.
            if (fireworks.canChangeColor2)
            {
                if (settings.color2 == Color.white)
                {
                    color2 = getDefaultColor(fireworks, 2);
                    
                    CommandController.Instance.addCommand(
                        new EffectBoxChangeFireworksColorCommand(effectTimelineEditor.effectBox, effectEntry, 2, color2)
                    ).setTimedOut();
                }

                colorPickerButton.setPalette(new Color[] {color1, color2}, 2);
            }
            else
            {
                colorPickerButton.setPalette(new Color[] {color1});
            }
        }
        
        // Switching to a resizable fireworks resets its scale to 1.0, which is 100%.
        if (fireworks.canChangeSize)
        {
            CommandController.Instance.addCommand(
                new EffectBoxChangeFireworksSizeScaleCommand(effectTimelineEditor.effectBox, effectEntry, 1.0f)
            ).setTimedOut();
            
            sizeSliderValueText.text = TextUtility.formatPercentage(1.0f);
        }

        if (fireworks.canChangeDuration)
        {
            var originalDuration = effectEntry.duration;
            // The current duration is clamped into the new fireworks' range. For example, 12 with
            // a range of 2 to 8 becomes 8.
            var duration = Mathf.Clamp(originalDuration, fireworks.durationMin, fireworks.durationMax);

            updatingDurationValue = true;
            
            durationInputFieldValidator.minValue = fireworks.durationMin;
            durationInputFieldValidator.maxValue = fireworks.durationMax;
            
            // Written with the flag set, so the field update does not echo back as a user edit.
            durationInputField.setValue(duration);
            
            updatingDurationValue = false;

            // A duration command is issued only when clamping actually changed the value.
            if (originalDuration != duration)
            {
                CommandController.Instance.addCommand(
                    new EffectBoxChangeEntryDurationCommand(effectTimelineEditor.effectBox, effectEntry, duration)
                ).setTimedOut();
            }
        }
        
        // The type change itself is submitted last. The panel's widgets then follow through
        // onSettingsFireworksChanged when the settings raise their event.
        CommandController.Instance.addCommand(
            new EffectBoxChangeFireworksCommand(effectTimelineEditor.effectBox, effectEntry, fireworks)
        );
    }

    private void onSettingsFireworksChanged()
    {
        // Syncs the dropdown without notifying, so no new command is issued, and updates the
        // duration limits for the new asset.
        if (settings.fireworks != null && fireworksToIdAssoc.TryGetValue(settings.fireworks, out var index))
        {
            typeDropdown.SetValueWithoutNotify(index);
            
            if (settings.fireworks.canChangeDuration)
            {
                durationInputFieldValidator.minValue = settings.fireworks.durationMin;
                durationInputFieldValidator.maxValue = settings.fireworks.durationMax;
            }
        }

        updatePreview();
        updateSettingsVisibility();
    }

    private void onVisualizerChanged(int index)
    {
        var selectedVisualizer = idToVisualizerAssoc[index];
        onVisualizerChanged(selectedVisualizer);
    }

    private void onVisualizerChanged(FireworksLaunchVisualizer visualizer)
    {
        // Reselecting the current visualizer issues no command.
        if (settings.launchVisualizer == visualizer)
        {
            return;
        }

        CommandController.Instance.addCommand(
            new EffectBoxChangeFireworksLaunchVisualizerCommand(effectTimelineEditor.effectBox, effectEntry, visualizer)
        );
    }

    private void onSettingsLaunchVisualizerChanged()
    {
        if (settings.launchVisualizer != null && visualizerToIdAssoc.TryGetValue(settings.launchVisualizer, out var index))
        {
            visualizerTypeDropdown.SetValueWithoutNotify(index);
        }
        
        updatePreview();
        updateSettingsVisibility();
    }

    private void onHeightChanged(float height)
    {
        // Launch height edits are ignored for duration-adjustable fireworks, for which the
        // selection area is hidden.
        if (settings.fireworks.canChangeDuration)
        {
            return;
        }
        
        CommandController.Instance.addCommand(
            new EffectBoxChangeFireworksLaunchHeightCommand(effectTimelineEditor.effectBox, effectEntry, height)
        );	
    }

    private void onSettingsLaunchHeightChanged()
    {
        // Null-conditional because settings events are subscribed in setEffectEntry, before
        // initialize creates the area.
        effectsTargetSelectionArea?.setHeight(settings.launchHeight);
        updatePreview();
    }

    private void onHorizontalOffsetChanged(Vector2 offset)
    {
        // Offset edits are ignored for duration-adjustable fireworks, the same rule as for height.
        if (settings.fireworks.canChangeDuration)
        {
            return;
        }
        
        CommandController.Instance.addCommand(
            new EffectBoxChangeFireworksLaunchOffsetCommand(effectTimelineEditor.effectBox, effectEntry, offset)
        );
    }

    private void onSettingsLaunchOffsetChanged()
    {
        effectsTargetSelectionArea?.setHorizontalOffset(settings.launchOffset);
        updatePreview();
    }

    private void onColorChanged(int index)
    {
        // The picker index is 0-based and maps to channel index + 1, so only indices 0 and 1
        // (channels 1 and 2) are accepted.
        if (index > 1)
        {
            // invalid channel
            return;
        }

        var color = colorPickerButton.getColors()[index];

        CommandController.Instance.addCommand(
            new EffectBoxChangeFireworksColorCommand(effectTimelineEditor.effectBox, effectEntry, index + 1, color)
        );
    }

    private void onSettingsColorChanged(int channel)
    {
        // The palette is rebuilt from the settings. It shows one swatch when only color 1 is
        // editable, and two when the fireworks is unknown or supports both colors. If neither case
        // applies, the palette is left as it is.
        if (settings.fireworks != null && settings.fireworks.canChangeColor1 && !settings.fireworks.canChangeColor2)
        {
            colorPickerButton.setPalette(new Color[] {settings.color1}, 1);
        }
        
        if (settings.fireworks == null || settings.fireworks.canChangeColor1 && settings.fireworks.canChangeColor2)
        {
            colorPickerButton.setPalette(new Color[] { settings.color1, settings.color2 }, 2);
        }
        
        updatePreview();
    }

    private void onSizeScaleChanged(float size)
    {
        // Rounds to two decimals before submitting; for example, 1.237 becomes 1.24.
        size = Mathf.Round(size * 100.0f) / 100.0f;
        
        CommandController.Instance.addCommand(
            new EffectBoxChangeFireworksSizeScaleCommand(effectTimelineEditor.effectBox, effectEntry, size)
        );
        
        sizeSliderValueText.text = TextUtility.formatPercentage(size);
    }

    private void onSettingsSizeScaleChanged()
    {
        // The range is updated before the silent set, so the Slider clamps against the current
        // fireworks' limits.
        if (settings.fireworks != null)
        {
            sizeSlider.minValue = settings.fireworks.sizeMin;
            sizeSlider.maxValue = settings.fireworks.sizeMax;
        }
        
        sizeSlider.SetValueWithoutNotify(settings.sizeScale);
        sizeSliderValueText.text = TextUtility.formatPercentage(settings.sizeScale);
        
        updatePreview();
    }

    /// <summary>
    /// Handles edits to the duration field; it is public and is not wired up anywhere in this
    /// class.
    /// </summary>
    public void onDurationChanged(float duration)
    {
        if (updatingDurationValue)
        {
            return;
        }
        
        CommandController.Instance.addCommand(
            new EffectBoxChangeEntryDurationCommand(effectTimelineEditor.effectBox, effectEntry, duration)
        );

        // The accepted value is written back with the flag set so this method is not re-entered.
        updatingDurationValue = true;
        
        durationInputField.setValue(duration);
        
        updatingDurationValue = false;
    }

    private void onEffectEntryDurationChanged(EffectEntry effectEntry, float duration)
    {
        // Mirrors the entry's duration into the field. It reads the entry's property rather than
        // the event argument.
        updatingDurationValue = true;
        
        durationInputField.setValue(effectEntry.duration);
        
        updatingDurationValue = false;
    }

    /// <summary>
    /// Paired with registerSettingsEvents. Any replacement of the settings reference must
    /// unsubscribe first, or handlers would stay on the old object.
    /// </summary>
    private void unregisterSettingsEvents()
    {
        if (settings != null)
        {
            settings.onFireworksChanged -= onSettingsFireworksChanged;
            settings.onLaunchVisualizerChanged -= onSettingsLaunchVisualizerChanged;
            settings.onLaunchHeightChanged -= onSettingsLaunchHeightChanged;
            settings.onLaunchOffsetChanged -= onSettingsLaunchOffsetChanged;
            settings.onColorChanged -= onSettingsColorChanged;
            settings.onSizeScaleChanged -= onSettingsSizeScaleChanged;
        }
    }
    
    private void registerSettingsEvents()
    {
        if (settings != null)
        {
            settings.onFireworksChanged += onSettingsFireworksChanged;
            settings.onLaunchVisualizerChanged += onSettingsLaunchVisualizerChanged;
            settings.onLaunchHeightChanged += onSettingsLaunchHeightChanged;
            settings.onLaunchOffsetChanged += onSettingsLaunchOffsetChanged;
            settings.onColorChanged += onSettingsColorChanged;
            settings.onSizeScaleChanged += onSettingsSizeScaleChanged;
        }
    }

    /// <summary>
    /// The entry swapped its settings object, so the subscriptions move to the new one.
    /// </summary>
    private void onEffectEntrySettingsChanged()
    {
        unregisterSettingsEvents();
			
        settings = (Fireworks.Settings)effectEntry.settings;
			
        registerSettingsEvents();
    }
    
    /// <summary>
    /// Shows only the controls the selected fireworks supports. With no fireworks selected it
    /// changes nothing.
    /// </summary>
    private void updateSettingsVisibility()
    {
        if (settings.fireworks == null)
        {
            return;
        }
			
        colorPickerButton.gameObject.SetActive(settings.fireworks.canChangeColor1);
			
        sizeSliderObject.SetActive(settings.fireworks.canChangeSize);
			
        durationObject.SetActive(settings.fireworks.canChangeDuration);
			
        if (effectsTargetSelectionArea != null)
        {
            effectsTargetSelectionArea.gameObject.SetActive(!settings.fireworks.canChangeDuration);
        }
			
        visualizerTransform.gameObject.SetActive(settings.fireworks.canChangeLaunchVisualizer);
    }

    /// <summary>
    /// The preview renderer is a shared singleton: it loads the current settings and the panel
    /// displays its render texture.
    /// </summary>
    private void updatePreview()
    {
        if (settings.fireworks == null)
        {
            return;
        }
        
        FireworksPreviewRenderer.Instance.loadFireworks(settings);
        previewImage.texture = FireworksPreviewRenderer.Instance.renderTexture;
    }

    /// <summary>
    /// Unloads the preview here and records that it did, so OnDestroy skips unloading again.
    /// </summary>
    public override void kill()
    {
        FireworksPreviewRenderer.Instance.unloadFireworks();
        fireworksUnloaded = true;
        
        base.kill();
    }

    /// <summary>
    /// Detaches from the settings, the entry, the selection area and the widgets, and destroys the
    /// selection area's game object.
    /// </summary>
    private void OnDestroy()
    {
        unregisterSettingsEvents();

        if (effectEntry != null)
        {
            effectEntry.onDurationChanged -= onEffectEntryDurationChanged;
            effectEntry.onSettingsChanged -= onEffectEntrySettingsChanged;
        }

        if (effectsTargetSelectionArea != null)
        {
            effectsTargetSelectionArea.onHeightChanged -= onHeightChanged;
            effectsTargetSelectionArea.onHorizontalOffsetChanged -= onHorizontalOffsetChanged;
            Object.Destroy(effectsTargetSelectionArea.gameObject);
        }

        colorPickerButton.OnColorChanged -= onColorChanged;

        sizeSlider.onValueChanged.RemoveListener(onSizeScaleChanged);

        typeDropdown.onValueChanged.RemoveListener(onFireworksChanged);

        if (!fireworksUnloaded)
        {
            FireworksPreviewRenderer.Instance.unloadFireworks();
        }
    }
}
