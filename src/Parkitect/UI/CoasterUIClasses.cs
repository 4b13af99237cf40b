/*
 * Unity UI components: a pulsing marker that follows a world transform on screen, a base for
 * input-field validators, a canvas scaler with a user-set multiplier, and widgets that edit
 * attraction settings. Each setting widget binds to a setting object, redraws on its
 * OnValueChanged and unsubscribes in OnDestroy. User edits are never written to the setting
 * directly; they go to CommandController as commands. Each handler first compares with the
 * setting's current value, so redraws caused by the setting itself issue no new command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI;

public class InfoPip : MonoBehaviour
{
    public delegate bool OnClickedHandler();

    [NonSerialized]
    public Vector3 worldOffset = Vector3.up;

    public RectTransform ring;

    [NonSerialized]
    public Transform target;

    [NonSerialized]
    public Vector3 targetLocalOffset;

    /// <summary>
    /// Ring pulse progress in 0..1. It rises by half the unscaled frame time, so one pulse lasts
    /// two seconds.
    /// </summary>
    private float pulse;

    private Image ringImage;

    public bool killed { get; private set; }

    public event OnClickedHandler OnClicked;

    private void Awake()
    {
        ringImage = ring.GetComponent<Image>();
    }

    private void Start()
    {
        StartCoroutine(animateSpawn());

        // Passing false keeps local rather than world position, so the screen coordinates written
        // later apply within the overlay.
        transform.SetParent(UIWorldOverlayController.Instance.transform, false);
    }

    private void LateUpdate()
    {
        // Nothing moves or pulses until target is assigned.
        if (target == null)
            return;

        transform
            .position = getCurrentPosition();

        pulse = Mathf.Clamp01(pulse + Time.unscaledDeltaTime * 0.5f);

        // The ring fades as it grows. After one second pulse is 0.5, so alpha is 0.5 and each edge
        // extends 2 units past the ring's anchors; at 1 it is invisible and restarts.
        var c = ringImage.color;
        c.a = 1f - pulse;
        ringImage.color = c;

        var p = new Vector2(pulse * 4f, pulse * 4f);
        ring.offsetMin = -p;
        ring.offsetMax = p;

        if (pulse >= 1f)
            pulse = 0f;
    }

    /// <summary>
    /// Projects the target point to screen coordinates: the offset in the target's local space,
    /// then the world offset, plus a sine bob of 0.1 units. Returns zero when there is no main
    /// camera.
    /// </summary>
    private Vector3 getCurrentPosition()
    {
        var camera = Camera.main;
        if (camera == null)
            return Vector3.zero;

        var p = camera.WorldToScreenPoint(target.position +
                                          target.TransformVector(targetLocalOffset) +
                                          worldOffset +
                                          Vector3.up * Mathf.Sin(Time.unscaledTime) * 0.1f);

        // Scales view depth down by 100, e.g. 250 units away becomes z 2.5.
        p.z /= 100f;

        return p;
    }

    /// <summary>
    /// Reads target.position without a null check, so target must be set before Start runs. Scale
    /// grows from zero over two seconds, since lerp gains half the frame time, while position eases
    /// toward the moving screen point.
    /// </summary>
    private IEnumerator animateSpawn()
    {
        var camera = Camera.main;
        if (camera == null)
            yield break;

        var targetScale = transform.localScale;
        transform.localScale = Vector3.zero;
        transform.position = camera.WorldToScreenPoint(target.position);

        float lerp = 0f;
        while (lerp < 1f)
        {
            lerp = Mathf.Clamp01(lerp + Time.unscaledDeltaTime / 2.0f);
            transform.position = Vector3.Lerp(transform.position, getCurrentPosition(), lerp);
            transform.localScale = Mathfx.Berp(transform.localScale, targetScale, lerp);
            yield return null;
        }

        transform.localScale = targetScale;
    }

    /// <summary>
    /// Repeated calls do nothing after the first. Stopping all coroutines cancels an unfinished
    /// spawn animation so it cannot run alongside the kill animation.
    /// </summary>
    public void Kill()
    {
        if (killed)
            return;

        killed = true;

        StopAllCoroutines();
        StartCoroutine(animateKill());
    }

    /// <summary>
    /// Over about one second, shrinks toward zero and slides to the target's screen point, then
    /// destroys the object. With no main camera it is destroyed at once; the target check lets it
    /// finish if the target is gone.
    /// </summary>
    private IEnumerator animateKill()
    {
        var camera = Camera.main;
        if (camera != null)
        {
            float lerp = 0f;
            while (lerp < 1f)
            {
                lerp = Mathf.Clamp01(lerp + Time.unscaledDeltaTime);
                if (target != null)
                    transform.position = Vector3.Lerp(transform.position,
                        camera.WorldToScreenPoint(target.position), lerp);
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, lerp);
                yield return null;
            }
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Ignored while the active mouse tool disallows picking. The bool that handlers return is
    /// discarded.
    /// </summary>
    public void onClicked()
    {
        var mouseTool = GameController.Instance.getActiveMouseTool();
        if (mouseTool != null && (mouseTool.getDisallowedFeatures() & GameController.GameFeature.Picking) != 0)
            return;

        OnClicked?.Invoke();
    }

    /// <summary>
    /// Disabling the component stops LateUpdate, so position and pulse freeze while not visible;
    /// coroutines already running are not stopped by this.
    /// </summary>
    private void OnBecameVisible()
    {
        enabled = true;
    }

    private void OnBecameInvisible()
    {
        enabled = false;
    }
}

public abstract class AbstractInputFieldValidator : MonoBehaviour
{
    private TMP_InputField _inputField;

    /// <summary>
    /// Looks up the TMP_InputField on first access and hooks validate(string) to onEndEdit at that
    /// moment, so the GameObject needs a TMP_InputField.
    /// </summary>
    protected TMP_InputField inputField
    {
        get
        {
            if (_inputField == null)
            {
                _inputField = GetComponent<TMP_InputField>();
                _inputField.onEndEdit.AddListener(validate);
            }

            return _inputField;
        }
    }

    /// <summary>
    /// Touches the property so the listener exists from Awake even if a subclass never reads
    /// inputField. Overrides should call base.Awake.
    /// </summary>
    protected virtual void Awake()
    {
        _ = inputField;
    }

    public abstract void validate(string text);

    public abstract void validate(float value);
}

public class AdvancedCanvasScaler : CanvasScaler
{
    private readonly float maxScale = 4f;

    private float scaleMultiplier = 1f;

    /// <summary>
    /// Subscribes to scale changes and reads the setting only in play mode; outside it the
    /// multiplier stays at its initial 1.
    /// </summary>
    protected override void OnEnable()
    {
        if (Application.isPlaying)
        {
            InternalEventManager.Instance.OnUIScaleChanged += setScaleMultiplierFromSettings;
            setScaleMultiplierFromSettings();
        }

        base.OnEnable();
    }

    /// <summary>
    /// Replaces the base physical-size calculation in order to apply the multiplier. A DPI of 0
    /// falls back to m_FallbackScreenDPI, and the units convert per inch: 2.54 cm, 25.4 mm, 72
    /// points, 6 picas.
    /// </summary>
    protected override void HandleConstantPhysicalSize()
    {
        var dpi = Screen.dpi;
        var effectiveDpi = dpi == 0f ? m_FallbackScreenDPI : dpi;
        var unitsPerInch = 1f;
        switch (m_PhysicalUnit)
        {
            case Unit.Centimeters:
                unitsPerInch = 2.54f;
                break;
            case Unit.Millimeters:
                unitsPerInch = 25.4f;
                break;
            case Unit.Inches:
                unitsPerInch = 1f;
                break;
            case Unit.Points:
                unitsPerInch = 72f;
                break;
            case Unit.Picas:
                unitsPerInch = 6f;
                break;
        }

        var scaleFactorMultiplier = 1f;
        // If this environment variable exists with any value, the factor becomes 1.5.
        if (Environment.GetEnvironmentVariable("SteamTenfoot") != null)
            scaleFactorMultiplier = 1.5f;

        // The combined multiplier is capped at maxScale. A UI scale of 3 with the 1.5 factor gives
        // 4.5, clamped to 4, while 2 gives 3.
        SetScaleFactor(DPIHelper.scaleDPI(effectiveDpi / unitsPerInch) * Mathf.Min(scaleMultiplier * scaleFactorMultiplier, maxScale));
        SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit * unitsPerInch / m_DefaultSpriteDPI);
    }

    private void setScaleMultiplierFromSettings()
    {
        scaleMultiplier = Settings.Instance.uiScale;
    }

    /// <summary>
    /// Sets the multiplier without touching Settings; the next OnUIScaleChanged replaces it with
    /// the setting value.
    /// </summary>
    public void setScaleMultiplier(float scaleMultiplier)
    {
        this.scaleMultiplier = scaleMultiplier;
    }
}

public class AttractionSettingDropdownUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI labelText;

    [SerializeField]
    private TMP_Dropdown dropdown;

    private AttractionSettingDropdown attractionSettingDropdown;

    /// <summary>
    /// Options are appended to any already present, so this expects a fresh dropdown. Its event is
    /// swapped for an empty one while filling and selecting, so the initial value issues no
    /// command; the original listeners are restored afterwards.
    /// </summary>
    public void setAttractionSettingDropdown(AttractionSettingDropdown attractionSettingDropdown)
    {
        this.attractionSettingDropdown = attractionSettingDropdown;
        attractionSettingDropdown.OnValueChanged += updateValueUI;

        var value = attractionSettingDropdown.value;
        var dropdownEvent = dropdown.onValueChanged;

        dropdown.onValueChanged = new TMP_Dropdown.DropdownEvent();

        foreach (var t in attractionSettingDropdown.optionTexts)
        {
            var optionData = new TMP_Dropdown.OptionData();
            optionData.text = t;
            dropdown.options.Add(optionData);
        }

        dropdown.RefreshShownValue();
        dropdown.value = value;

        dropdown.onValueChanged = dropdownEvent;
    }

    private void OnDestroy()
    {
        attractionSettingDropdown.OnValueChanged -= updateValueUI;
    }

    private void updateValueUI()
    {
        // Assigning value fires the dropdown's listeners, but onValueChanged then sees the
        // setting's own value and returns.
        dropdown.value = attractionSettingDropdown.value;
    }

    public void setLabelText(string labelTextString)
    {
        labelText.text = labelTextString;
    }

    /// <summary>
    /// Only a different value becomes an AttractionChangeSettingDropdownCommand; the setting itself
    /// is not written here.
    /// </summary>
    public void onValueChanged(int value)
    {
        if (value == attractionSettingDropdown.value)
            return;

        CommandController.Instance.addCommand(
            new AttractionChangeSettingDropdownCommand(attractionSettingDropdown.attraction, attractionSettingDropdown.settingIndex,
                value));
    }
}

public class AttractionSettingDurationUI : MonoBehaviour
{
    /// <summary>
    /// Slider positions count steps of this many duration units: duration 90 shows as slider 6, and
    /// slider 6 means 90.
    /// </summary>
    private const int durationStepSize = 15;

    [SerializeField]
    private TextMeshProUGUI labelText;

    [SerializeField]
    private TextMeshProUGUI durationText;

    [SerializeField]
    private Slider durationSlider;

    private AttractionSettingDuration attractionSettingDuration;

    /// <summary>
    /// Slider bounds are the setting's minimum and maximum step counts, and whole numbers keep it
    /// on steps. Listeners are detached while bounds and value are set, so setup sends no command.
    /// </summary>
    public void setAttractionSettingDuration(AttractionSettingDuration attractionSettingDuration)
    {
        this.attractionSettingDuration = attractionSettingDuration;
        attractionSettingDuration.OnValueChanged += updateValueUI;

        var duration = attractionSettingDuration.duration;
        var onValueChanged = durationSlider.onValueChanged;

        durationSlider.onValueChanged = new Slider.SliderEvent();
        durationSlider.minValue = attractionSettingDuration.minimumDurationSteps;
        durationSlider.maxValue = attractionSettingDuration.maximumDurationSteps;
        durationSlider.wholeNumbers = true;
        durationSlider.value = duration / (float)durationStepSize;

        durationSlider.onValueChanged = onValueChanged;

        updateDurationLabel();
    }

    private void OnDestroy()
    {
        attractionSettingDuration.OnValueChanged -= updateValueUI;
    }

    public void setLabelText(string labelTextString)
    {
        labelText.text = labelTextString;
    }

    private int convertSliderValueToDuration(float value)
    {
        // Rounds to the nearest step before scaling, e.g. 6.4 becomes 6, giving 90.
        return Mathf.RoundToInt(value) * durationStepSize;
    }

    public void onDurationChanged(float value)
    {
        var valueConverted = convertSliderValueToDuration(value);
        if (valueConverted == attractionSettingDuration.duration)
            return;

        CommandController.Instance.addCommand(
            new AttractionChangeSettingDurationCommand(attractionSettingDuration.attraction, attractionSettingDuration.settingIndex,
                valueConverted));
        // The label is refreshed from the slider right away, without waiting for the setting to
        // report the change.
        updateDurationLabel();
    }

    private void updateValueUI()
    {
        durationSlider.value = attractionSettingDuration.duration / (float)durationStepSize;
        updateDurationLabel();
    }

    private void updateDurationLabel()
    {
        durationText.text = TextUtility.formatTimeMinutes(convertSliderValueToDuration(durationSlider.value));
    }
}

public class AttractionSettingNumberSliderUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI labelText;

    [SerializeField]
    private TextMeshProUGUI numberText;

    [SerializeField]
    private Slider numberSlider;

    private AttractionSettingNumberSlider attractionSettingNumberSlider;

    /// <summary>
    /// Same detach, configure and restore order as the other setting widgets. This method does not
    /// set wholeNumbers.
    /// </summary>
    public void setAttractionSettingRounds(AttractionSettingNumberSlider attractionSettingNumberSlider)
    {
        this.attractionSettingNumberSlider = attractionSettingNumberSlider;
        attractionSettingNumberSlider.OnValueChanged += updateValueUI;

        var value = attractionSettingNumberSlider.value;
        var onValueChanged = numberSlider.onValueChanged;

        numberSlider.onValueChanged = new Slider.SliderEvent();
        numberSlider.minValue = attractionSettingNumberSlider.minimumValue;
        numberSlider.maxValue = attractionSettingNumberSlider.maximumValue;
        numberSlider.value = value;

        numberSlider.onValueChanged = onValueChanged;

        updateValueLabelUI();
    }

    private void OnDestroy()
    {
        attractionSettingNumberSlider.OnValueChanged -= updateValueUI;
    }

    public void setLabelText(string labelTextString)
    {
        labelText.text = labelTextString;
    }

    public void onValueChanged(float value)
    {
        // Rounds to the nearest integer before comparing. 3.6 becomes 4, and moving within the
        // same rounded value sends no new command.
        var valueRound = Mathf.RoundToInt(value);
        if (valueRound == attractionSettingNumberSlider.value)
            return;

        CommandController.Instance.addCommand(
            new AttractionChangeSettingNumberSliderCommand(attractionSettingNumberSlider.attraction, attractionSettingNumberSlider.settingIndex,
                valueRound));
        updateValueLabelUI();
    }

    private void updateValueUI()
    {
        numberSlider.value = attractionSettingNumberSlider.value;
        updateValueLabelUI();
    }

    private void updateValueLabelUI()
    {
        // The cast truncates toward zero, e.g. 4.9 displays as 4.
        numberText.text = ((int)numberSlider.value).ToString();
    }
}

public class AttractionSettingToggleUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI labelText;

    [SerializeField]
    private Toggle toggle;

    private AttractionSettingToggle attractionSettingToggle;

    /// <summary>
    /// No listener swap here. Setting isOn may fire the toggle's listeners, but onValueChanged
    /// returns because the value already matches.
    /// </summary>
    public void setAttractionSettingToggle(AttractionSettingToggle attractionSettingToggle)
    {
        this.attractionSettingToggle = attractionSettingToggle;
        attractionSettingToggle.OnValueChanged += updateValueUI;
        updateValueUI();
    }

    private void OnDestroy()
    {
        attractionSettingToggle.OnValueChanged -= updateValueUI;
    }

    public void setLabelText(string labelTextString)
    {
        labelText.text = labelTextString;
    }

    public void onValueChanged(bool value)
    {
        if (value == attractionSettingToggle.value)
            return;

        CommandController.Instance.addCommand(
            new AttractionChangeSettingToggleCommand(attractionSettingToggle.attraction, attractionSettingToggle.settingIndex,
                value));
    }

    public void updateValueUI()
    {
        toggle.isOn = attractionSettingToggle.value;
    }
}
