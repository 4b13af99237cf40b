/*
 * Full-screen image effect, counted up by enable and down by disable. The first enable swaps
 * shaders on the listed materials, turns the component on and animates a colour value and a
 * shockwave value from 0 to 1; later enables only replay the shockwave. When the count reaches
 * zero, the shaders are restored and both values fall to 0, after which the component switches
 * itself off. OnRenderImage passes both values to the material and draws two passes over the
 * screen against the depth buffer held by SaveDepthImageEffect.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class StatsViewImageEffect : ImageEffectBase
{
	[Serializable]
	public class ShaderReplacement
	{
		public Material material;
		public Shader replacementShader;

		private Shader replacedShader;

		public void apply()
		{
			// Only the first apply saves the shader, so repeated applies never record the
			// replacement as the original.
			if (replacedShader == null)
				replacedShader = material.shader;
			material.shader = replacementShader;
		}

		public void revert()
		{
			material.shader = replacedShader;
		}
	}

	public ShaderReplacement[] replacedShaders;

	private float tColor;
	private float tShockwave;

	private int enabledEffects = 0;

	private Camera effectCamera;
	private SaveDepthImageEffect saveDepthImageEffect;

	private int progressColorPropertyID;
	private int progressShockwavePropertyID;

	private void Awake()
	{
		effectCamera = GetComponent<Camera>();
		saveDepthImageEffect = GetComponent<SaveDepthImageEffect>();

		progressColorPropertyID = Shader.PropertyToID("ProgressColor");
		progressShockwavePropertyID = Shader.PropertyToID("ProgressShockwave");
	}

	public CaldavoEvent turnOnSound;
	public CaldavoEvent turnOffSound;

	public void enable()
	{
		// A count at or below zero means off. Only that first enable stops a running fade-out and
		// restarts both animations.
		if (enabledEffects <= 0)
		{
			foreach (ShaderReplacement replacement in replacedShaders)
			{
				replacement.apply();
			}

			enabled = true;
			StopAllCoroutines();
			CancelInvoke();

			StartCoroutine(animateEnableColor());
			StartCoroutine(animateEnableShockwave());
		}
		else
		{
			StartCoroutine(animateEnableShockwave());
		}

		turnOnSound.play2D(-1f);

		enabledEffects++;
	}

	private IEnumerator animateEnableColor()
	{
		tColor = 0;
		while (tColor < 1f)
		{
			// At 1.2 per second the fade-in takes about 0.83 seconds; the fade-out runs at 5 per
			// second and takes 0.2 seconds.
			tColor = Mathf.Clamp01(tColor + Time.unscaledDeltaTime * 1.2f);

			yield return null;
		}
	}

	private IEnumerator animateEnableShockwave()
	{
		tShockwave = 0;
		while (tShockwave < 1f)
		{
			tShockwave = Mathf.Clamp01(tShockwave + Time.unscaledDeltaTime * 1.2f);

			yield return null;
		}
	}

	public void disable()
	{
		enabledEffects--;
		if (enabledEffects <= 0)
		{
			foreach (ShaderReplacement replacement in replacedShaders)
			{
				replacement.revert();
			}

			StopAllCoroutines();
			CancelInvoke();

			StartCoroutine(animateDisableColor());
			StartCoroutine(animateDisableShockwave());

			turnOffSound.play2D(-1f);
		}
	}

	private IEnumerator animateDisableColor()
	{
		tColor = 1;
		while (tColor > 0f)
		{
			tColor = Mathf.Clamp01(tColor - Time.unscaledDeltaTime * 5f);

			yield return null;
		}

		// Both fade-out coroutines check both values, so whichever finishes last turns the
		// component off.
		if (tColor <= 0 && tShockwave <= 0)
			setDisabled();
	}

	private IEnumerator animateDisableShockwave()
	{
		tShockwave = 1;
		while (tShockwave > 0f)
		{
			tShockwave = Mathf.Clamp01(tShockwave - Time.unscaledDeltaTime * 5f);

			yield return null;
		}

		if (tColor <= 0 && tShockwave <= 0)
			setDisabled();
	}

	private void setDisabled()
	{
		enabled = false;
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetFloat(progressColorPropertyID, tColor);
		material.SetFloat(progressShockwavePropertyID, tShockwave);

		RenderTexture destinationTexture = destination;

		// A null destination means the screen. The effect draws into a temporary texture shaped
		// like the saved source, then copies it out and releases it.
		if (destination == null)
		{
			destinationTexture = RenderTexture.GetTemporary(saveDepthImageEffect.originalSource.width,
				saveDepthImageEffect.originalSource.height, 0, saveDepthImageEffect.originalSource.format,
				RenderTextureReadWrite.Default, saveDepthImageEffect.originalSource.antiAliasing);
			destinationTexture.name = nameof(StatsViewImageEffect);
		}

		// Binds the colour target together with the saved depth buffer, so both passes render with
		// the scene's depth bound.
		Graphics.SetRenderTarget(destinationTexture.colorBuffer, saveDepthImageEffect.originalSource.depthBuffer);
		material.mainTexture = source;
		blit(material, 0);
		blit(material, 1);

		if (destination == null)
		{
			Graphics.Blit(destinationTexture, destination);
			RenderTexture.ReleaseTemporary(destinationTexture);
		}
	}

	/// <summary>
	/// Draws one quad over the whole 0 to 1 orthographic view with the given pass, its texture
	/// coordinates matching the corners.
	/// </summary>
	void blit(Material material, int pass)
	{
		material.SetPass(pass);
		GL.PushMatrix();
		GL.LoadOrtho();
		GL.Begin(GL.QUADS);                  // Main render code
		GL.TexCoord(new Vector3(0.0f, 0.0f, 0.0f)); GL.Vertex3(0.0f, 0.0f, 0.0f);
		GL.TexCoord(new Vector3(1.0f, 0.0f, 0.0f)); GL.Vertex3(1.0f, 0.0f, 0.0f);
		GL.TexCoord(new Vector3(1.0f, 1.0f, 0.0f)); GL.Vertex3(1.0f, 1.0f, 0.0f);
		GL.TexCoord(new Vector3(0.0f, 1.0f, 0.0f)); GL.Vertex3(0.0f, 1.0f, 0.0f);
		GL.End();
		GL.PopMatrix();
	}

	/// <summary>
	/// Restores the original shaders whenever the component turns off, including at the end of the
	/// fade-out.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		foreach (ShaderReplacement replacement in replacedShaders)
		{
			replacement.revert();
		}
	}
}
