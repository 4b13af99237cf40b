/*
 * Eases the scene's key and fill lights, shadow strength, ambient color, a global _NightMode
 * shader value and skybox exposure toward day, night or rain targets chosen each frame from the
 * park's weather controller. Start captures the scene's existing values as the day targets, and
 * Update moves every value a little toward its current target instead of snapping. OnDisable puts
 * the skybox exposure back to its captured value.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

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

	/// <summary>
	/// Night targets; the day targets are whatever the lights had when Start ran.
	/// </summary>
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

	/// <summary>
	/// Current blend between day (0) and night (1); drives both the global _NightMode shader value
	/// and the skybox exposure.
	/// </summary>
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
		// Start reads keyLight, fillLight and the skybox's _Exposure without checks, so all three
		// must exist when it runs.
		defaultSkyboxExposure = RenderSettings.skybox.GetFloat(exposureID);
		Settings winterSettings = new Settings();
		winterSettings.keyLightIntensity = 0.85f;
		winterSettings.keyLightRotation = Quaternion.Euler(25f, 315f, 0f);
		winterSettings.shadowStrength = 0.2f;
		winterSettings.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		winterSettings.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		winterSettings.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		winterSettings.greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		winterSettings.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		winterSettings.blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		Settings springSettings = new Settings();
		springSettings.keyLightIntensity = 0.9f;
		springSettings.keyLightRotation = Quaternion.Euler(35f, 315f, 0f);
		springSettings.shadowStrength = 0.35f;
		springSettings.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		springSettings.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		springSettings.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		springSettings.greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		springSettings.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		springSettings.blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		Settings summerSettings = new Settings();
		summerSettings.keyLightIntensity = 1f;
		summerSettings.keyLightRotation = Quaternion.Euler(45f, 315f, 0f);
		summerSettings.shadowStrength = 0.5f;
		summerSettings.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		summerSettings.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		summerSettings.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		summerSettings.greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		summerSettings.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		summerSettings.blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		Settings autumnSettings = new Settings();
		autumnSettings.keyLightIntensity = 0.9f;
		autumnSettings.keyLightRotation = Quaternion.Euler(35f, 315f, 0f);
		autumnSettings.shadowStrength = 0.35f;
		autumnSettings.redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		autumnSettings.redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		autumnSettings.greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f);
		autumnSettings.greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f);
		autumnSettings.blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f);
		autumnSettings.blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f);
		seasonSettings[0] = winterSettings;
		seasonSettings[1] = springSettings;
		seasonSettings[2] = summerSettings;
		seasonSettings[3] = autumnSettings;
	}

	private void OnDisable()
	{
		// The skybox material is shared through RenderSettings, so exposure is set back here
		// rather than left at its last eased value.
		RenderSettings.skybox.SetFloat(exposureID, defaultSkyboxExposure);
	}

	private void Update()
	{
		float targetKeyLightIntensity = defaultKeyLightIntensity;
		float targetFillLightIntensity = defaultFillLightIntensity;
		float targetShadowStrength = defaultKeyLightShadowStrength;
		Color targetAmbientColor = defaultAmbientColor;
		float targetNightMode = 0f;
		// Without a weather controller every target stays at the day values.
		if (GameController.Instance.park.weatherController != null)
		{
			if (GameController.Instance.park.weatherController.IsNight)
			{
				targetKeyLightIntensity = keyLightIntensityNight;
				targetFillLightIntensity = fillLightIntensityNight;
				targetShadowStrength = 0f;
				targetAmbientColor = ambientColorNight;
				targetNightMode = 1f;
				// With a builder window open at night, targets sit 70% of the way from day to
				// night and nightMode aims for 0.3; a day key intensity of 1 and night value of
				// 0.2 give 1 + (0.2 - 1) * 0.7 = 0.44.
				if (GameController.Instance.hasActiveBuilderWindow())
				{
					targetKeyLightIntensity = Mathf.Lerp(defaultKeyLightIntensity, keyLightIntensityNight, 0.7f);
					targetFillLightIntensity = Mathf.Lerp(defaultFillLightIntensity, fillLightIntensityNight, 0.7f);
					targetAmbientColor = Color.Lerp(defaultAmbientColor, ambientColorNight, 0.7f);
					targetNightMode = 0.3f;
				}
			}
			else if (GameController.Instance.park.weatherController.IsRaining)
			{
				// Rain applies only in daytime because of the else; fill light and ambient keep
				// their day values.
				targetKeyLightIntensity *= 0.33f;
				targetShadowStrength = 0f;
			}
		}
		// Each value closes deltaTime * 0.5 of its remaining gap per frame; at 50 fps that is 1%,
		// so key intensity going from 1 toward 0.2 first drops to 0.992. Mathf.Lerp clamps t, so a
		// frame longer than 2 s jumps straight to the target.
		nightMode = Mathf.Lerp(nightMode, targetNightMode, Time.deltaTime * 0.5f);
		keyLight.intensity = Mathf.Lerp(keyLight.intensity, targetKeyLightIntensity, Time.deltaTime * 0.5f);
		keyLight.shadowStrength = Mathf.Lerp(keyLight.shadowStrength, targetShadowStrength, Time.deltaTime * 0.5f);
		// Shadows are switched off entirely once the eased strength is 0.08 or lower.
		keyLight.shadows = ((keyLight.shadowStrength > 0.08f) ? LightShadows.Soft : LightShadows.None);
		fillLight.intensity = Mathf.Lerp(fillLight.intensity, targetFillLightIntensity, Time.deltaTime * 0.5f);
		RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, targetAmbientColor, Time.deltaTime * 0.5f);
		Shader.SetGlobalFloat(nightModeID, nightMode);
		// Exposure follows nightMode, so full night ends at 0.025 and a builder window at night
		// settles 30% of the way there.
		RenderSettings.skybox.SetFloat(exposureID, Mathf.Lerp(defaultSkyboxExposure, 0.025f, nightMode));
	}

	private void lerpAnimationCurve(AnimationCurve curve, Keyframe fromStart, Keyframe fromEnd, Keyframe toStart, Keyframe toEnd, float t)
	{
		Keyframe[] keys = curve.keys;
		keys[0].inTangent = Mathf.Lerp(fromStart.inTangent, toStart.inTangent, t);
		keys[0].outTangent = Mathf.Lerp(fromStart.outTangent, toStart.outTangent, t);
		keys[1].inTangent = Mathf.Lerp(fromEnd.inTangent, toEnd.inTangent, t);
		keys[1].outTangent = Mathf.Lerp(fromEnd.outTangent, toEnd.outTangent, t);
		curve.keys = keys;
	}
}
