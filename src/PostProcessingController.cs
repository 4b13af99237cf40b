/*
 * Publishes the post-processing volume's profile through a static instance so that other code can
 * switch bloom and screen-space reflections and set ambient occlusion strength. Each setter does
 * nothing when the profile lacks that effect.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingController : MonoBehaviour
{
	private const bool sharedEditing = false;

	private PostProcessProfile postProcessProfile;

	private static PostProcessingController __instance;

	public static PostProcessingController Instance => __instance;

	private void Awake()
	{
		__instance = this;
		// Reading PostProcessVolume.profile gives this volume its own instance of the profile,
		// which is why OnDestroy destroys it.
		postProcessProfile = GetComponent<PostProcessVolume>().profile;
	}

	private void OnDestroy()
	{
		Object.Destroy(postProcessProfile);
		__instance = null;
	}

	public void enableBloom(bool value)
	{
		if (postProcessProfile.TryGetSettings<Bloom>(out var outSetting))
		{
			// Bloom sets the override state, the value and active together, while the reflections
			// setter changes only the value.
			outSetting.enabled.Override(value);
			outSetting.enabled.value = value;
			outSetting.active = value;
		}
	}

	public void enableScreenSpaceReflections(bool value)
	{
		if (postProcessProfile.TryGetSettings<ScreenSpaceReflections>(out var outSetting))
		{
			outSetting.enabled.value = value;
		}
	}

	public void setAmbientOcclusionIntensity(float value)
	{
		if (postProcessProfile.TryGetSettings<AmbientOcclusion>(out var outSetting))
		{
			((ParameterOverride<float>)(object)outSetting.intensity).value = value;
		}
	}
}
