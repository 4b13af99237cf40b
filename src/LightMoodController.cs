using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Each frame eases the key light, fill light, shadows, ambient colour, global _NightMode and
/// skybox exposure toward day, night or rain targets.
/// </summary>
public class LightMoodController : MonoBehaviour
{
	private class Settings
	{
		public Quaternion keyLightRotation;

		public float keyLightIntensity;

		public float shadowStrength;

		public Keyframe redKeyframeStart;

		public Keyframe greenKeyframeStart;

		public Keyframe blueKeyframeStart;

		public Keyframe redKeyframeEnd;

		public Keyframe greenKeyframeEnd;

		public Keyframe blueKeyframeEnd;
	}

	public Light keyLight;

	public Light fillLight;

	public float keyLightIntensityNight = 0.2f;

	public float fillLightIntensityNight = 0.3f;

	public ColorCorrectionCurves c;

	public Color ambientColorNight;

	private AnimationCurve ac;

	private float defaultKeyLightIntensity;

	private float defaultKeyLightShadowStrength;

	private float defaultFillLightIntensity;

	private float defaultSkyboxExposure;

	private Color defaultAmbientColor;

	private float nightMode;

	private int nightModeID;

	private int exposureID;

	private const float nightModeBuilderFade = 0.7f;

	private Settings[] seasonSettings = new Settings[4];

	private void Start()
	{
		nightModeID = Shader.PropertyToID("_NightMode");
		exposureID = Shader.PropertyToID("_Exposure");
		defaultKeyLightIntensity = keyLight.intensity;
		defaultKeyLightShadowStrength = keyLight.shadowStrength;
		defaultFillLightIntensity = fillLight.intensity;
		defaultAmbientColor = RenderSettings.ambientLight;
		// Defaults are captured once here. Later outside changes to these values are not used as
		// the day baseline.
		defaultSkyboxExposure = RenderSettings.skybox.GetFloat(exposureID);
		Settings settings = new Settings();
		settings.keyLightIntensity = 0.85f;
		settings.keyLightRotation = Quaternion.Euler(25f, 315f, 0f);
		settings.shadowStrength = 0.2f;
		settings.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		settings.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings.greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		settings.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		settings.blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		Settings settings2 = new Settings();
		settings2.keyLightIntensity = 0.9f;
		settings2.keyLightRotation = Quaternion.Euler(35f, 315f, 0f);
		settings2.shadowStrength = 0.35f;
		settings2.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings2.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		settings2.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		settings2.greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		settings2.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings2.blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		Settings settings3 = new Settings();
		settings3.keyLightIntensity = 1f;
		settings3.keyLightRotation = Quaternion.Euler(45f, 315f, 0f);
		settings3.shadowStrength = 0.5f;
		settings3.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings3.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		settings3.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		settings3.greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		settings3.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings3.blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		Settings settings4 = new Settings();
		settings4.keyLightIntensity = 0.9f;
		settings4.keyLightRotation = Quaternion.Euler(35f, 315f, 0f);
		settings4.shadowStrength = 0.35f;
		settings4.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings4.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		settings4.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		settings4.greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		settings4.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		settings4.blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		seasonSettings[0] = settings;
		seasonSettings[1] = settings2;
		seasonSettings[2] = settings3;
		seasonSettings[3] = settings4;
	}

	private void OnDisable()
	{
		// The skybox material is modified at runtime. Without this reset, the darkened exposure
		// would stay on it.
		RenderSettings.skybox.SetFloat(exposureID, defaultSkyboxExposure);
	}

	private void Update()
	{
		float num = defaultKeyLightIntensity;
		float num2 = defaultFillLightIntensity;
		float value = defaultKeyLightShadowStrength;
		Color value2 = defaultAmbientColor;
		float value3 = 0f;
		// Without a weather controller, the day defaults are used.
		if (GameController.Instance.park.weatherController != null)
		{
			if (GameController.Instance.park.weatherController.IsNight)
			{
				num = keyLightIntensityNight;
				num2 = fillLightIntensityNight;
				value = 0f;
				value2 = ambientColorNight;
				value3 = 1f;
				// While a builder window is open at night, values go only 70 % of the way to night
				// and _NightMode targets 0.3, keeping the scene brighter.
				if (GameController.Instance.hasActiveBuilderWindow())
				{
					num = Mathf.Lerp(defaultKeyLightIntensity, keyLightIntensityNight, 0.7f);
					num2 = Mathf.Lerp(defaultFillLightIntensity, fillLightIntensityNight, 0.7f);
					value2 = Color.Lerp(defaultAmbientColor, ambientColorNight, 0.7f);
					value3 = 0.3f;
				}
			}
			else if (GameController.Instance.park.weatherController.IsRaining)
			{
				// Rain uses a third of the key light and no shadows. Fill and ambient keep their
				// day values.
				num *= 0.33f;
				value = 0f;
			}
		}
		// Each frame covers deltaTime × 0.5 of the remaining gap. For example, at 60 fps that is
		// about 0.83 % per frame, roughly 39 % per second, so the target is approached but never
		// exactly reached.
		nightMode = Mathf.Lerp(nightMode, value3, Time.deltaTime * 0.5f);
		keyLight.intensity = Mathf.Lerp(keyLight.intensity, num, Time.deltaTime * 0.5f);
		keyLight.shadowStrength = Mathf.Lerp(keyLight.shadowStrength, value, Time.deltaTime * 0.5f);
		// Shadows are switched off entirely once strength falls to 0.08 or below.
		keyLight.shadows = ((keyLight.shadowStrength > 0.08f) ? LightShadows.Soft : LightShadows.None);
		fillLight.intensity = Mathf.Lerp(fillLight.intensity, num2, Time.deltaTime * 0.5f);
		RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, value2, Time.deltaTime * 0.5f);
		Shader.SetGlobalFloat(nightModeID, nightMode);
		// Exposure runs from the captured default at _NightMode 0 to 0.025 at 1.
		RenderSettings.skybox.SetFloat(exposureID, Mathf.Lerp(defaultSkyboxExposure, 0.025f, nightMode));
	}

	/// <summary>
	/// Expects a curve with at least two keys. Only tangents are blended. Key times and values are
	/// kept.
	/// </summary>
	private void lerpAnimationCurve(AnimationCurve curve, Keyframe fromStart, Keyframe fromEnd, Keyframe toStart, Keyframe toEnd, float t)
	{
		Keyframe[] keys = curve.keys;
		keys[0].inTangent = Mathf.Lerp(fromStart.inTangent, toStart.inTangent, t);
		keys[0].outTangent = Mathf.Lerp(fromStart.outTangent, toStart.outTangent, t);
		keys[1].inTangent = Mathf.Lerp(fromEnd.inTangent, toEnd.inTangent, t);
		keys[1].outTangent = Mathf.Lerp(fromEnd.outTangent, toEnd.outTangent, t);
		// curve.keys returns a copy, so the edited array must be assigned back.
		curve.keys = keys;
	}
}
