/*
 * Runs the park's weather from a climate of per-month entries, which setPreset deep-copies out of
 * named presets. Each fixed update first applies the automatic day/night cycle, then re-rolls the
 * weather whenever the quarter of the current month changes. The chosen weather type is started:
 * it sets up rain and lightning and the ambient sound, and then a coroutine fades the cloud
 * shadows toward a new random cloudiness. Each frame, wind strength and direction ease toward the
 * active type's values and are pushed, with two running timers, to global shader properties.
 * Setting Temperature, IsNight or IsDayNightAuto raises EventManager events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

public class WeatherController : SerializedMonoBehaviour, IUpdateEvent, IEventedObject, IFixedStartEvent, IFixedUpdateEvent
{
    /// <summary>
    /// The quarter index of the month used by the last weather roll. Starting at -1 lets the first
    /// computed index differ from it, though a null Weather forces the first roll anyway.
    /// </summary>
    private int lastWeatherCalculationIndex = -1;

    /// <summary>
    /// Month progress times this value is floored into a slot index. Progress in [0,1) gives slots
    /// 0–3, so the weather is re-rolled up to four times per month.
    /// </summary>
    public const float weatherChangesPerMonth = 4.0f;
    /// <summary>
    /// Keyed by localized display text. setPreset is called with I18N.GetString of the same words,
    /// so the keys and the lookups must be localized the same way.
    /// </summary>
    public Dictionary<string, WeatherMonth[]> presets;

    /// <summary>
    /// Created from the asset prefab in Initialize when it is missing or the object was not
    /// deserialized. Rainy and Stormy configure it, and onRainEffectSettingChanged uses it to add
    /// or remove particles.
    /// </summary>
    [NonSerialized, SerializedReference]
    public RainController rainController;
    /// <summary>
    /// Replaced as a whole by setPreset with cloned months, so changing it never touches the
    /// entries in presets.
    /// </summary>
    [Serialized]
    private List<WeatherMonth> climate;
    [Serialized]
    public WeatherType Weather { get; private set; }
    public List<WeatherMonth> Climate => climate;
    /// <summary>
    /// Calendar.getMonth() is treated as 1-based: month 1 reads index 0. The list is read by
    /// position only, so the first entry of any preset serves calendar month 1 whatever label sits
    /// beside it.
    /// </summary>
    public WeatherMonth Month => Climate[Calendar.getMonth() - 1]; //hopefully similar enough to C# month convention :)

    /// <summary>
    /// Backing field for Temperature. startWeather reads it directly as the starting point of its
    /// temperature blend.
    /// </summary>
    private float __temperature;

    [Serialized]
    public Vector3 windDirection { get; private set; }
    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    public bool IsRaining => IsStorming || Weather is Rainy;
    public bool IsStorming => Weather is Stormy;

    /// <summary>
    /// The setter raises OnTemperatureChanged on every assignment, including one that repeats the
    /// current value.
    /// </summary>
    [Serialized]
    public float Temperature {
        get => __temperature;
        set {
            __temperature = value;
            EventManager.Instance.RaiseOnTemperatureChanged();
        }
    }

    private bool __isDayNightAuto;
    private bool __isNight;

    [Serialized]
    public bool IsNight {
        get => __isNight;
        set {
            __isNight = value;
            EventManager.Instance.RaiseOnNightModeChanged(value);
        }
    }
    
    /// <summary>
    /// Setting this marks dayNightAutoDirty, so the next fixed update applies the night state for
    /// the current week at once instead of waiting for a cycle boundary.
    /// </summary>
    [Serialized]
    public bool IsDayNightAuto {
        get => __isDayNightAuto;
        set {
            __isDayNightAuto = value;
            dayNightAutoDirty = true;
            EventManager.Instance.RaiseOnDayNightAutoChanged(value);
        }
    }

    /// <summary>
    /// The target cloudiness picked for the current weather. fadeClouds moves
    /// cloudShadows.cloudiness toward it over time.
    /// </summary>
    [Serialized]
    private float cloudiness;
    public ScreenSpaceCloudShadow cloudShadows;
    public Sprite cloudySprite;
    public Sprite rainSprite;
    public Sprite sunnySprite;
    public Sprite stormySprite;

    /// <summary>
    /// Last event passed to changeAmbient, so the same sound is not restarted. Sunny and Cloudy
    /// both use ambientSun, which therefore keeps playing when switching between them.
    /// </summary>
    private CaldavoEvent currentAmbientSound;
    private MHandle currentAmbientSoundHandle;

    /// <summary>
    /// Kept so that a new weather can stop the fade still running from the previous weather before
    /// starting its own.
    /// </summary>
    private Coroutine fadeCloudsCoroutine;

    /// <summary>
    /// Shader property IDs, resolved once in Awake and used on every frame in eventUpdate.
    /// </summary>
    private int windStrengthID;
    private int windDirectionID;
    private int windTimeID;
    private int windSwayTimeID;

    /// <summary>
    /// Week number modulo 6 (0–5) seen on the previous fixed update. Comparing against it detects a
    /// week change.
    /// </summary>
    private int previousFixedUpdateAbsoluteWeek;
    private bool dayNightAutoDirty;

    /// <summary>
    /// Looks up the named preset (a missing name throws from the dictionary indexer) and clones
    /// every month, and with it every weather type. Later edits to the climate, and wind directions
    /// written by started weather types, therefore never reach the preset arrays.
    /// </summary>
    public void setPreset(string name)
    {
        List<WeatherMonth> list = new List<WeatherMonth>();
        foreach (WeatherMonth weatherMonth in presets[name])
        {
            list.Add((weatherMonth.Clone()) as WeatherMonth);
        }
        climate = list;
    }

    /// <summary>
    /// Caches the shader IDs, then builds the three presets and applies the default one, so a
    /// freshly created controller always has a climate.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.windStrengthID = Shader.PropertyToID("_WeatherWindStrength");
        this.windDirectionID = Shader.PropertyToID("_WeatherWindDirection");
        this.windTimeID = Shader.PropertyToID("_WeatherWindTime");
        this.windSwayTimeID = Shader.PropertyToID("_WeatherWindSwayTime");
        
        // Each WeatherMonth takes a minimum temperature, a maximum temperature and weighted
        // weather types. The weights are relative and need not add up to 1. In the default January
        // they sum to 0.995, and randomWeather draws from [0, 0.995): a draw of 0.12 passes Rainy
        // (0.10) and stops at Stormy (0.145).
        presets = new Dictionary<string, WeatherMonth[]>
        {
            {
                I18N.GetString("Default"), new[]
                {
                    new WeatherMonth(-8, 5,
                        new List<WeatherType>
                        {
                            new Rainy(0.10f),
                            new Stormy(0.045f),
                            new Cloudy(0.40f),
                            new Sunny(0.45f)
                        }), //January
                    new WeatherMonth(-9, 6,
                        new List<WeatherType>
                        {
                            new Rainy(0.1f),
                            new Stormy(0.045f),
                            new Cloudy(0.3f),
                            new Sunny(0.55f)
                        }), //February
                    new WeatherMonth(-3, 10,
                        new List<WeatherType>
                        {
                            new Rainy(0.07f),
                            new Stormy(0.045f),
                            new Cloudy(0.25f),
                            new Sunny(0.625f)
                        }), //March
                    new WeatherMonth(5, 18,
                        new List<WeatherType>
                        {
                            new Rainy(0.045f),
                            new Stormy(0.025f),
                            new Cloudy(0.25f),
                            new Sunny(0.67f)
                        }), //April
                    new WeatherMonth(7, 22,
                         new List<WeatherType>
                         {
                             new Rainy(0.02f),
                             new Stormy(0.015f),
                             new Cloudy(0.25f),
                             new Sunny(0.705f)
                         }), //May
                    new WeatherMonth(15, 30,
                        new List<WeatherType>
                        {
                            new Rainy(0.02f),
                            new Stormy(0.015f),
                            new Cloudy(0.2f),
                            new Sunny(0.755f)
                        }), //June
                    new WeatherMonth(18, 36,
                        new List<WeatherType>
                        {
                            new Rainy(0.025f),
                            new Stormy(0.015f),
                            new Cloudy(0.2f),
                            new Sunny(0.755f)
                        }), //July
                    new WeatherMonth(16, 34,
                        new List<WeatherType>
                        {
                            new Rainy(0.035f),
                            new Stormy(0.025f),
                            new Cloudy(0.2f),
                            new Sunny(0.72f)
                        }), //August
                    new WeatherMonth(12, 30,
                        new List<WeatherType>
                        {
                            new Rainy(0.045f),
                            new Stormy(0.025f),
                            new Cloudy(0.25f),
                            new Sunny(0.67f)
                        }), //September
                    new WeatherMonth(6, 18,
                        new List<WeatherType>
                        {
                            new Rainy(0.075f),
                            new Stormy(0.025f),
                            new Cloudy(0.3f),
                            new Sunny(0.595f)
                        }), //October
                    new WeatherMonth(-1, 10,
                        new List<WeatherType>
                        {
                            new Rainy(0.075f),
                            new Stormy(0.045f),
                            new Cloudy(0.35f),
                            new Sunny(0.525f)
                        }), //November
                    new WeatherMonth(-3, 6,
                        new List<WeatherType>
                        {
                            new Rainy(0.10f),
                            new Stormy(0.045f),
                            new Cloudy(0.40f),
                            new Sunny(0.45f)
                        }), //December
                }
            },
            {
                I18N.GetString("High temperatures"), new[]
                {
                    new WeatherMonth(20,30,
                        new List<WeatherType>
                        {
                            new Rainy(0.02f),
                            new Stormy(0.05f),
                            new Cloudy(0.20f),
                            new Sunny(0.7f)
                        }), //May
                    new WeatherMonth(21,32,
                        new List<WeatherType>
                        {
                            new Rainy(0.01f),
                            new Stormy(0.05f),
                            new Cloudy(0.2f),
                            new Sunny(0.7f)
                        }), //June
                    new WeatherMonth(22,34,
                        new List<WeatherType>
                        {
                            new Rainy(0.00f),
                            new Stormy(0.05f),
                            new Cloudy(0.2f),
                            new Sunny(0.8f)
                        }), //July
                    new WeatherMonth(23,36,
                        new List<WeatherType>
                        {
                            new Rainy(0.00f),
                            new Stormy(0.03f),
                            new Cloudy(0.2f),
                            new Sunny(0.8f)
                        }), //August
                    new WeatherMonth(24,36,
                        new List<WeatherType>
                        {
                            new Rainy(0.00f),
                            new Stormy(0.02f),
                            new Cloudy(0.15f),
                            new Sunny(0.9f)
                        }), //September
                    new WeatherMonth(25,38,
                        new List<WeatherType>
                        {
                            new Rainy(0.00f),
                            new Stormy(0.02f),
                            new Cloudy(0.15f),
                            new Sunny(0.9f)
                        }), //October
                    new WeatherMonth(26,40,
                        new List<WeatherType>
                        {
                            new Rainy(0.00f),
                            new Stormy(0.02f),
                            new Cloudy(0.1f),
                            new Sunny(0.9f)
                        }), //November
                    new WeatherMonth(27,38,
                        new List<WeatherType>
                        {
                            new Rainy(0.00f),
                            new Stormy(0.03f),
                            new Cloudy(0.1f),
                            new Sunny(0.9f)
                        }), //December
                    new WeatherMonth(24,36,
                        new List<WeatherType>
                        {
                            new Rainy(0.02f),
                            new Stormy(0.03f),
                            new Cloudy(0.15f),
                            new Sunny(0.9f)
                        }), //January
                    new WeatherMonth(23,34,
                        new List<WeatherType>
                        {
                            new Rainy(0.01f),
                            new Stormy(0.03f),
                            new Cloudy(0.15f),
                            new Sunny(0.8f)
                        }), //February
                    new WeatherMonth(22,33,
                        new List<WeatherType>
                        {
                            new Rainy(0.02f),
                            new Stormy(0.05f),
                            new Cloudy(0.15f),
                            new Sunny(0.8f)
                        }), //March
                    new WeatherMonth(21,31,
                        new List<WeatherType>
                        {
                            new Rainy(0.03f),
                            new Stormy(0.05f),
                            new Cloudy(0.2f),
                            new Sunny(0.7f)
                        }), //April
                }
            },
            {
                I18N.GetString("Rainy"), new[]
                {
                    new WeatherMonth(-8, 5,
                        new List<WeatherType>
                        {
                            new Rainy(0.1f),
                            new Stormy(0.05f),
                            new Cloudy(0.40f),
                            new Sunny(0.5f)
                        }), //January
                    new WeatherMonth(-3, 10,
                        new List<WeatherType>
                        {
                            new Rainy(0.1f),
                            new Stormy(0.05f),
                            new Cloudy(0.35f),
                            new Sunny(0.6f)
                        }), //February
                    new WeatherMonth(4, 13,
                        new List<WeatherType>
                        {
                            new Rainy(0.1f),
                            new Stormy(0.05f),
                            new Cloudy(0.35f),
                            new Sunny(0.6f)
                        }), //March
                    new WeatherMonth(8, 17,
                        new List<WeatherType>
                        {
                            new Rainy(0.08f),
                            new Stormy(0.03f),
                            new Cloudy(0.35f),
                            new Sunny(0.6f)
                        }), //April
                    new WeatherMonth(14, 19,
                         new List<WeatherType>
                         {
                             new Rainy(0.07f),
                             new Stormy(0.02f),
                             new Cloudy(0.3f),
                             new Sunny(0.7f)
                         }), //May
                    new WeatherMonth(15, 24,
                                    new List<WeatherType>
                                    {
                                        new Rainy(0.05f),
                                        new Stormy(0.02f),
                                        new Cloudy(0.3f),
                                        new Sunny(0.7f)
                                    }), //June
                    new WeatherMonth(16, 26,
                        new List<WeatherType>
                        {
                            new Rainy(0.05f),
                            new Stormy(0.02f),
                            new Cloudy(0.25f),
                            new Sunny(0.7f)
                        }), //July
                    new WeatherMonth(17,25,
                         new List<WeatherType>
                         {
                             new Rainy(0.05f),
                             new Stormy(0.03f),
                             new Cloudy(0.25f),
                             new Sunny(0.6f)
                         }), //August
                    new WeatherMonth(10,23,
                        new List<WeatherType>
                        {
                            new Rainy(0.07f),
                            new Stormy(0.03f),
                            new Cloudy(0.30f),
                            new Sunny(0.6f)
                        }), //September
                    new WeatherMonth(6,19,
                         new List<WeatherType>
                         {
                             new Rainy(0.08f),
                             new Stormy(0.03f),
                             new Cloudy(0.3f),
                             new Sunny(0.6f)
                         }), //October
                    new WeatherMonth(3,15,
                        new List<WeatherType>
                        {
                            new Rainy(0.10f),
                            new Stormy(0.05f),
                            new Cloudy(0.35f),
                            new Sunny(0.5f)
                        }), //November
                    new WeatherMonth(-4,7,
                        new List<WeatherType>
                        {
                            new Rainy(0.15f),
                            new Stormy(0.05f),
                            new Cloudy(0.40f),
                            new Sunny(0.5f)
                        }), //December
                }
            }
            
        };

        // Uses the same localized lookup as the dictionary key above.
        setPreset(I18N.GetString("Default"));
    }

    /// <summary>
    /// A fresh controller, or a loaded one without a rain controller, gets a new instance from the
    /// prefab. A deserialized one keeps its own. Either way it is initialized before any weather
    /// can use it.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        if (!this.isDeserialized || rainController == null)
        {
            this.rainController = Instantiate<RainController>(ScriptableSingleton<AssetManager>.Instance.rainControllerGO);
        }
        this.rainController.Initialize();
    }

    /// <summary>
    /// Clearing the weather makes eventFixedStart roll a new one instead of restoring it.
    /// </summary>
    public void onNewPark()
    {
        this.Weather = null;
    }

    /// <summary>
    /// Either rolls a first weather or restarts the loaded one. When restoring, the current quarter
    /// index is stored first, so the next calculateNewWeather does not re-roll at once. Weather is
    /// cleared before startWeather so the old object gets no onStop call and IsRaining counts as
    /// false; a loaded rainy weather therefore raises OnRainingChanged(true). Passing true keeps
    /// the saved temperature, cloudiness and wind direction.
    /// </summary>
    public void eventFixedStart()
    {
        //don't change weather if deserialized
        if (this.Weather == null)
        {
            calculateNewWeather();
        }
        else
        {
            lastWeatherCalculationIndex = getWeatherCalculationIndex();
            WeatherType weather = this.Weather;
            this.Weather = null;
            startWeather(weather, true);
        }

        //when not supporting instancing, always disable wind-sway shader (else the holders will look buggy)
        if (!SystemInfo.supportsInstancing)
        {
            // Global shader flag, set only on hardware without GPU instancing and never reset
            // here.
            Shader.SetGlobalInt("_WindSwayDisabled", 1);
        }
    }

    /// <summary>
    /// Eases wind toward the active weather and advances the shader timers. Strength moves by
    /// deltaTime*0.5 of the remaining gap each frame (about 0.8% at 60 fps), and direction ten
    /// times slower. Without a weather both stay unchanged while the timers keep running.
    /// </summary>
    public void eventUpdate()
    {
        if (this.Weather != null)
        {
            this.windStrength = Mathf.Lerp(this.windStrength, this.Weather.WindStrength, Time.deltaTime * 0.5f);
            Shader.SetGlobalFloat(this.windStrengthID, this.windStrength);
            this.windDirection = Vector3.Lerp(this.windDirection, this.Weather.WindDirection, Time.deltaTime * 0.05f);
            // The direction is rotated 90 degrees about the Y axis before it is sent to the
            // shaders. The stored windDirection stays unrotated.
            Shader.SetGlobalVector(this.windDirectionID, Quaternion.Euler(0f, 90f, 0f) * this.windDirection);
        }
        // The timer advances at 1 to 2 units per second as wind strength goes from 0 to 1. The
        // sway timer below advances at 1/3 to 2/3 units per second. Both wrap at 20000 to keep the
        // floats bounded.
        this.windTime += Time.deltaTime * (1f + this.windStrength);
        this.windTime %= 20000f;
        Shader.SetGlobalFloat(this.windTimeID, this.windTime);
        this.windSwayTime += Time.deltaTime / 3.0f * Mathf.Lerp(1f, 2f, this.windStrength);
        this.windSwayTime %= 20000f;
        Shader.SetGlobalFloat(this.windSwayTimeID, (float) this.windSwayTime);
    }

    /// <summary>
    /// The day/night state is updated before the weather roll on every fixed tick.
    /// </summary>
    public void eventFixedUpdate()
    {
        updateAutoDayNightToggle();

        calculateNewWeather();
    }

    /// <summary>
    /// Runs a six-week cycle: weeks 0–3 are day and weeks 4–5 are night. On a normal week change
    /// the state only switches at week 0 or 4, so a manual toggle made mid-cycle holds until the
    /// next boundary. When auto mode has just been switched on (dirty), the state for the current
    /// week applies at once. Example: auto turned on in week 5 during daytime gives night
    /// immediately.
    /// </summary>
    private void updateAutoDayNightToggle()
    {
        int currentAbsoluteWeek = Calendar.getAbsoluteWeek() % 6; //get the current week from the last day-night change
        if (IsDayNightAuto)
        {
            //day-night change if the week changed
            if (currentAbsoluteWeek != previousFixedUpdateAbsoluteWeek ||
                dayNightAutoDirty /*day-night mode changed due to a toggle event*/)
            {
                // Night for weeks 4 and 5 of each cycle.
                bool newIsNight = currentAbsoluteWeek >= 4;
                if (newIsNight != IsNight)
                {
                    switch (currentAbsoluteWeek)
                    {
                        case 0:
                        case 4:
                            IsNight = newIsNight;
                            break;
                        default:
                            if (dayNightAutoDirty)
                            {
                                IsNight = newIsNight;
                            }

                            break;
                    }
                }

                // Only cleared while auto mode is on. Turning auto off also sets the flag, but it
                // is set again when auto is turned back on.
                dayNightAutoDirty = false;
            }
        }

        // Recorded even while auto mode is off, so enabling it later is not seen as a week change;
        // only the dirty flag applies then.
        previousFixedUpdateAbsoluteWeek = currentAbsoluteWeek;
    }

    /// <summary>
    /// Weather is null before the first eventFixedStart and after onNewPark, so the call throws
    /// then.
    /// </summary>
    public Sprite getCurrentWeatherSprite()
    {
        return Weather.getSprite(this);
    }

    #region debug

    /// <summary>
    /// Switches to rain when neither rain nor storm is active, otherwise to sun. The weather is
    /// started as new, so temperature, cloudiness and wind direction are rolled again. The next
    /// quarter-month roll replaces it.
    /// </summary>
    public void debugToggleRain()
    {
        WeatherType weather;
        if (!IsRaining)
            weather = new Rainy(1f);
        else
            weather = new Sunny(1f);

        startWeather(weather, false);
    }

    /// <summary>
    /// IsRaining also covers storms, so any rain or storm toggles to sun and clear weather toggles
    /// to a storm.
    /// </summary>
    public void debugToggleStorm()
    {
        WeatherType weather;
        if (!IsRaining)
            weather = new Stormy(1f);
        else
            weather = new Sunny(1f);

        startWeather(weather, false);
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Weather");
        GUILayout.Label("Temp: " + this.Temperature);
        GUILayout.Label("Weather: " + this.Weather); 
        GUILayout.Label("Cloudiness: " + this.cloudiness); 
    }

    #endregion

    /// <summary>
    /// Does nothing before Initialize has created the rain controller.
    /// </summary>
    public void onRainEffectSettingChanged(bool enabled)
    {
        if (this.rainController != null)
        {
            if (enabled)
            {
                this.rainController.InstantiateRainParticles();
            }
            else
            {
                this.rainController.KillRainParticles();
            }
        }
    }

    /// <summary>
    /// Rolls when there is no weather or the quarter index has moved. Example: progress 0.49 gives
    /// floor(1.96)=1 and 0.51 gives floor(2.04)=2, so the weather changes between them. The roll
    /// can pick the same type again; startWeather still stops and restarts it.
    /// </summary>
    private void calculateNewWeather()
    {
        int currentWeatherCalculationIndex = getWeatherCalculationIndex();
        if (Weather == null || currentWeatherCalculationIndex != lastWeatherCalculationIndex)
        {
            lastWeatherCalculationIndex = currentWeatherCalculationIndex;
            // randomWeather returns the climate list's own entry, not a copy, so start() writes
            // the new wind direction onto that climate object.
            WeatherType newWeather = Month.randomWeather();
            //Guarantee sun in the first month
            if (Calendar.getMonth() == 1 && Calendar.getYear() == 1)
                newWeather = new Sunny(1f);
            // Sunny is forced in month 1 of year 1, whatever was rolled.
            startWeather(newWeather, false);
        }
    }

    /// <summary>
    /// Floors month progress times four into the quarter slot that calculateNewWeather compares.
    /// </summary>
    private int getWeatherCalculationIndex()
    {
        return Mathf.FloorToInt(Calendar.getMonthProgress() * weatherChangesPerMonth);
    }

    /// <summary>
    /// Order matters. The raining state is captured before the swap so OnRainingChanged fires only
    /// on a real change. The old type's onStop runs before the new start, so going from Rainy to
    /// Stormy disables rain and then enables it again with lightning. New weather also rolls
    /// temperature and cloudiness. The cloud fade restarts in both cases, so a loaded game fades
    /// from the current shadow value to the saved cloudiness.
    /// </summary>
    private void startWeather(WeatherType weather, bool isDeserialized)
    {
        bool isRaining = IsRaining;
        if (this.Weather != null)
        {
            this.Weather.onStop(this);
        }

        this.Weather = weather;
        this.Weather.start(this, isDeserialized);
        EventManager.Instance.RaiseOnWeatherChanged();

        if (IsRaining != isRaining)
        {
            EventManager.Instance.RaiseOnRainingChanged(IsRaining);
        }

        if (!isDeserialized)
        {
            float temperature = this.Month.randomTemperature();
            // The temperature moves 70% of the way to the rolled value. Example: current 10 and a
            // roll of 20 give 10 + 0.7×10 = 17, so temperatures drift instead of jumping.
            temperature = Mathf.Lerp(this.__temperature, temperature, 0.7f);
            this.Temperature = temperature;
            this.cloudiness = weather.randomCloudiness();
        }

        if (fadeCloudsCoroutine != null)
        {
            StopCoroutine(fadeCloudsCoroutine);
        }

        fadeCloudsCoroutine = StartCoroutine(fadeClouds());
    }

    /// <summary>
    /// Does nothing if the same event is already playing. Otherwise it stops the previous handle,
    /// if any, before starting the new one as a 2D sound, so only one ambient loop is held.
    /// </summary>
    private void changeAmbient(CaldavoEvent newAmbient)
    {
        if (this.currentAmbientSound == newAmbient)
            return;
        
        if (currentAmbientSoundHandle != null)
        {
            this.currentAmbientSoundHandle.Stop(-1f);
        }

        this.currentAmbientSound = newAmbient;
        this.currentAmbientSoundHandle = newAmbient.play2D(-1f);
    }

    /// <summary>
    /// Interpolates from the shadow cloudiness at the start to the target over about 37.5 seconds
    /// of scaled time (at 60 fps t grows by about 0.00044 per frame). Clamping t makes the last
    /// step land exactly on the target. Because it uses Time.deltaTime, the fade pauses while the
    /// time scale is 0.
    /// </summary>
    private IEnumerator fadeClouds()
    {
        float oldCloudinessValue = this.cloudShadows.cloudiness;
        float t = 0.0f;
        while (t < 1.0f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 37.5f);
            this.cloudShadows.cloudiness = Mathf.Lerp(oldCloudinessValue, this.cloudiness, t);
            yield return null;
        }
    }

    /// <summary>
    /// Smoothed wind strength. Every type's WindStrength is between 0 and 1 and the start value is
    /// 0, so the lerp keeps it in that range, which the sway-timer lerp in eventUpdate relies on.
    /// </summary>
    public float windStrength { get; private set; }
    private float windTime;
    private float windSwayTime;
    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    /// <summary>
    /// One month of climate: a temperature range and weighted weather types. weatherRateSum,
    /// RainChance and AverageCloudiness are cached and only recomputed by updateRates. That runs in
    /// the constructor, Clone and deserialize, so code that edits Weathers or a Rate must call it
    /// too.
    /// </summary>
    public class WeatherMonth : SerializedRawObject, ICloneable, IEquatable<WeatherMonth>

    {
        private float weatherRateSum;

        /// <summary>
        /// Leaves Weathers null and the cached sum at 0, so randomWeather falls back to Sunny until
        /// rates are updated.
        /// </summary>
        public WeatherMonth()
        {
        }

        public WeatherMonth(float minTemperature, float maxTemperature, List<WeatherType> weathers)
        {
            this.MinTemperature = minTemperature;
            this.MaxTemperature = maxTemperature;
            this.Weathers = weathers;
            updateRates();
        }

        [Serialized] public List<WeatherType> Weathers { get; set; }

        [Serialized] public float MinTemperature { get; set; }
        [Serialized] public float MaxTemperature { get; set; }
        public float RainChance { get; private set; }
        public float AverageCloudiness { get; private set; }

        /// <summary>
        /// Builds the copy with an empty list and clones each type, which copies only its Rate.
        /// </summary>
        public object Clone()
        {
            WeatherMonth newWeatherMonth = new WeatherMonth(this.MinTemperature, this.MaxTemperature,
                new List<WeatherType>());
            foreach (WeatherType w in this.Weathers)
            {
                newWeatherMonth.Weathers.Add(w.Clone() as WeatherType);
            }

            // The constructor computed rates on the empty list, so they are recomputed after the
            // list is filled.
            newWeatherMonth.updateRates();
            return newWeatherMonth;
        }

        /// <summary>
        /// RainChance is the Rainy share of the total rate; Stormy is not counted. Example, default
        /// January: 0.10 / 0.995 ≈ 0.1005. AverageCloudiness averages, over the entries, each
        /// type's cloudiness midpoint times its share of the total rate. With a total of 0 or less,
        /// the previous derived values are left as they were.
        /// </summary>
        public void updateRates()
        {
            weatherRateSum = this.Weathers.Sum(w => w.Rate);
            if (weatherRateSum > 0)
            {
                RainChance = this.Weathers.Sum(w => w is Rainy ? w.Rate : 0) / weatherRateSum;
                AverageCloudiness = this.Weathers.Count == 0
                    ? 0f
                    : this.Weathers.Average(w => ((w.MaxCloudiness - w.MinCloudiness) / 2 + w.MinCloudiness) * (w.Rate / weatherRateSum));
            }
        }

        /// <summary>
        /// Picks a value between the month's minimum and maximum from the shared generator.
        /// </summary>
        public float randomTemperature()
        {
            return RandomGenerator.Instance().Range(MinTemperature, MaxTemperature);
        }

        /// <summary>
        /// Walks the running total of rates until it reaches the draw. A type with rate 0 can still
        /// be returned when the draw equals the total so far, for example exactly 0. Sunny(1) is
        /// returned when the total is not positive or when the loop ends without a match.
        /// </summary>
        public WeatherType randomWeather()
        {
            if (weatherRateSum > 0)
            {
                float r = RandomGenerator.Instance().Range(0f, weatherRateSum);
                float tmp = 0;
                foreach (WeatherType weatherType in Weathers)
                {
                    tmp += weatherType.Rate;
                    if (tmp >= r)
                        return weatherType;
                }
            }

            return new Sunny(1);
        }

        /// <summary>
        /// The cached totals are not serialized, so they are rebuilt after the base class restores
        /// the serialized properties.
        /// </summary>
        public override void deserialize(SerializationContext context, Dictionary<string, object> values)
        {
            base.deserialize(context, values);
            updateRates();
        }

        /// <summary>
        /// Compares temperatures exactly, then compares positive rates by runtime type, ignoring
        /// order and entries with a rate of 0 or less. The counter check makes the two sets match
        /// in size. Example: {Rainy 0.1, Sunny 0.5, Cloudy 0} equals {Sunny 0.5, Rainy 0.1}. If
        /// this month lists a type twice, the later rate wins in the dictionary.
        /// </summary>
        public bool Equals(WeatherMonth other)
        {
            if (other == null)
                return false;

            if (other.MinTemperature != this.MinTemperature || other.MaxTemperature != this.MaxTemperature)
                return false;

            Dictionary<Type, float> rates = new Dictionary<Type, float>();
            foreach (WeatherType weatherType in this.Weathers)
            {
                if(weatherType.Rate > 0)
                    rates[weatherType.GetType()] = weatherType.Rate;
            }

            int counter = 0;
            foreach(WeatherType weatherType in other.Weathers)
            {
                if (weatherType.Rate <= 0) continue;
                counter++;
                if (rates.TryGetValue(weatherType.GetType(), out var rate))
                {
                    if (weatherType.Rate.Equals(rate))
                        continue;

                    return false;
                }

                return false;
            }

            return counter == rates.Count;
        }
    }

    /// <summary>
    /// Base for the weather kinds. Rate is the relative weight within a month. Subclasses fix the
    /// cloudiness range, the wind strength, the sound and rain setup, and the icon sprite.
    /// </summary>
    public abstract class WeatherType : SerializedRawObject, ICloneable
    {
        public abstract float MinCloudiness { get; }
        public abstract float MaxCloudiness { get; }
        public abstract float WindStrength { get; }
        
        protected WeatherType()
        {
        }

        protected WeatherType(float rate)
        {
            this.Rate = rate;
        }

        [Serialized]
        public float Rate { get; set; }

        [Serialized]
        public Vector3 WindDirection { get; private set; }
        public abstract object Clone();

        public float randomCloudiness()
        {
            return RandomGenerator.Instance().Range(MinCloudiness, MaxCloudiness);
        }

        /// <summary>
        /// A new weather gets a random horizontal wind direction. A restored one keeps its
        /// serialized direction. Either way the subclass's onStart runs afterwards.
        /// </summary>
        public void start(WeatherController weatherController, bool isDeserialized)
        {
            if (!isDeserialized)
            {
                // insideUnitCircle can return any length up to 1, so the direction's magnitude
                // varies as well as its angle.
                Vector2 randomCirlce = RandomGenerator.Instance().insideUnitCircle;
                this.WindDirection = new Vector3(randomCirlce.x, 0f, randomCirlce.y);
            }

            this.onStart(weatherController);
        }

        protected abstract void onStart(WeatherController weatherController);

        public abstract void onStop(WeatherController weatherController);

        public abstract Sprite getSprite(WeatherController weatherController);
    }

    /// <summary>
    /// Cloudiness 0.25–0.5 with no wind target. It plays the sun ambient and needs nothing undone
    /// on stop.
    /// </summary>
    public class Sunny : WeatherType
    {
        public Sunny()
        {
        }

        public Sunny(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => .25f;
        public override float MaxCloudiness => .5f;
        public override float WindStrength => 0;

        protected override void onStart(WeatherController weatherController)
        {
            weatherController.changeAmbient(ScriptableSingleton<SoundAssetManager>.Instance.ambientSun);
        }

        public override void onStop(WeatherController weatherController)
        {
        }

        public override Sprite getSprite(WeatherController weatherController) =>
            weatherController.sunnySprite;

        public override object Clone()
        {
            Sunny sunny = new Sunny(this.Rate);
            return sunny;
        }
    }

    /// <summary>
    /// Cloudiness 0.5–0.75 and light wind. It shares the sun ambient with Sunny, so changeAmbient
    /// does not restart the sound between them.
    /// </summary>
    public class Cloudy : WeatherType
    {
        public Cloudy()
        {
        }

        public Cloudy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => .5f;
        public override float MaxCloudiness => .75f;
        public override float WindStrength => .2f;

        protected override void onStart(WeatherController weatherController)
        {
            weatherController.changeAmbient(ScriptableSingleton<SoundAssetManager>.Instance.ambientSun);
        }

        public override void onStop(WeatherController weatherController)
        {
        }

        public override Sprite getSprite(WeatherController weatherController) =>
            weatherController.cloudySprite;

        public override object Clone()
        {
            Cloudy cloudy = new Cloudy(this.Rate);
            return cloudy;
        }
    }

    /// <summary>
    /// Cloudiness 0.75–1 and strong wind. Rain is on, lightning off, with the rain ambient.
    /// </summary>
    public class Rainy : WeatherType
    {
        public Rainy()
        {
        }

        public Rainy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => .75f;
        public override float MaxCloudiness => 1f;
        public override float WindStrength => .65f;

        protected override void onStart(WeatherController weatherController)
        {
            // Speed and lightning are set on the rain controller before it is enabled.
            weatherController.rainController.rainFallSpeed = RainController.RAIN_SPEED.RAIN;
            weatherController.rainController.lightning = false;
            weatherController.rainController.enableRainAndLightning();
            weatherController.changeAmbient(ScriptableSingleton<SoundAssetManager>.Instance.ambientRain);
        }

        /// <summary>
        /// startWeather calls this before the next type starts, so rain is always switched off
        /// before another type takes over.
        /// </summary>
        public override void onStop(WeatherController weatherController)
        {
            weatherController.rainController.disableRainAndLightning();
        }

        public override Sprite getSprite(WeatherController weatherController) =>
            weatherController.rainSprite;

        public override object Clone()
        {
            Rainy rainy = new Rainy(this.Rate);
            return rainy;
        }
    }

    /// <summary>
    /// Cloudiness 0.9–1 and full wind. It uses storm rain speed with lightning and shares the rain
    /// ambient with Rainy. It counts as raining through IsRaining.
    /// </summary>
    public class Stormy : WeatherType
    {
        public Stormy()
        {
        }

        public Stormy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness => .9f;
        public override float MaxCloudiness => 1f;
        public override float WindStrength => 1f;

        protected override void onStart(WeatherController weatherController)
        {
            weatherController.rainController.rainFallSpeed = RainController.RAIN_SPEED.STORM;
            weatherController.rainController.lightning = true;
            weatherController.rainController.enableRainAndLightning();
            weatherController.changeAmbient(ScriptableSingleton<SoundAssetManager>.Instance.ambientRain);
        }

        public override void onStop(WeatherController weatherController)
        {
            // Switched off here, and switched back on by the next type's onStart if that type is
            // Rainy or Stormy again.
            weatherController.rainController.disableRainAndLightning();
        }

        public override Sprite getSprite(WeatherController weatherController) =>
            weatherController.stormySprite;

        public override object Clone()
        {
            Stormy stormy = new Stormy(this.Rate);
            return stormy;
        }
    }
}
