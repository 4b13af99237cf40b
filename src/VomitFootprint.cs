/*
 * Grows a footprint decal from flat to full size while fading it in toward intensity, holds it for
 * ten seconds, then fades it out and recycles it. The coroutine restarts on each enable and reads
 * intensity every frame.
 */
using System;
using System.Collections;
using LlockhamIndustries.Decals;
using UnityEngine;

public class VomitFootprint : MonoBehaviour
{
	const float duration = 10;

	[NonSerialized]
	public float intensity;

	void OnEnable()
	{
		StartCoroutine(Flow());
	}

	IEnumerator Flow()
	{
		Vector3 targetScale = transform.localScale;

		Vector3 scale = Vector3.zero;
		scale.z = transform.localScale.z;
		transform.localScale = scale;

		ProjectionRenderer renderer = GetComponent<ProjectionRenderer>();
		Color color = Color.white;
		color.a = 0;

		// Each frame closes 8·deltaTime of the gap, so the loop stops once x is within 0.01 of the
		// target.
		while (scale.x < targetScale.x - 0.01f)
		{
			scale = Vector3.Lerp(scale, targetScale, 8 * Time.deltaTime);
			transform.localScale = scale;

			color.a = Mathf.Lerp(color.a, intensity, 6 * Time.deltaTime);
			renderer.SetColor(0, color);
			renderer.UpdateProperties();
			yield return null;
		}
		transform.localScale = targetScale;

		yield return new WaitForSeconds(duration);

		float fadePosition = 1;
		while (color.a > 0.01f)
        {
			// fadePosition decays roughly like e^(-t/4), so with intensity 1 the alpha reaches
			// 0.01 after about 18 seconds.
			fadePosition = Mathf.Lerp(fadePosition, 0f, Time.deltaTime / 4);
            color.a = fadePosition * intensity;
            renderer.SetColor(0, color);
			renderer.UpdateProperties();
			yield return null;
		}

		this.Recycle();
	}
}
