/*
 * Image effect that adds a soft coloured glow around registered HighlightedObjects. Each frame it
 * draws every object's meshes enlarged by 10% in that object's colour into a black temporary
 * texture, then redraws them at true size in black, which leaves only a coloured rim. The rim is
 * downsampled, blurred with alternating vertical and horizontal passes, and added onto the camera
 * image. The component enables itself when an object registers and disables itself when the last
 * one leaves, so the effect runs only while something is highlighted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class HighlighterCamera : PostEffectsBase {

	[Range(0, 2)]
	public int downsample = 1;
	[Range(0.0f, 10.0f)]
	public float blurSize = 3.0f;
	[Range(1, 4)]
	public int blurIterations = 2;
	public BlurType blurType = BlurType.StandardGauss;
	public static HighlighterCamera Instance;

	public Shader flatShader;
	private Material flat;

	public enum ScreenBlendMode
	{
		Screen = 0,
		Add = 1,
	}

	public Shader screenBlendShader;
	private Material screenBlend;
	
	public enum BlurType
	{
		StandardGauss = 0,
		SgxGauss = 1,
	}

	public Shader blurShader;
	private Material blurMaterial = null;

	void Awake () {
		if (Instance != null) 
		{
			Debug.LogError("There already is an existing HighlighterCamera instance!");
		}
		// A second camera logs an error but still takes over Instance.
		Instance = this;
	}

	List<HighlightedObject> highlightedObjects = new List<HighlightedObject>();

	public void addHighlightedObject(HighlightedObject highlightedObject) {
		highlightedObjects.Add (highlightedObject);
		// Enabling the component is what makes Unity call OnRenderImage again.
		enabled = true;
	}

	public void removeHighlightedObject(HighlightedObject highlightedObject) {
		highlightedObjects.Remove (highlightedObject);
		if (highlightedObjects.Count <= 0) {
			enabled = false;
		}
	}

	public override bool CheckResources () {
		CheckSupport (false);

		screenBlend = CheckShaderAndCreateMaterial (screenBlendShader, screenBlend);
		flat = CheckShaderAndCreateMaterial (flatShader, flat);
		blurMaterial = CheckShaderAndCreateMaterial (blurShader, blurMaterial);

		if (!isSupported)
		{
			ReportAutoDisable ();
		}

		return isSupported;
	}

	// Performs consecuive Gauss blur passes on the source texture.
	// Four off-center tap bilinear Gaussian looks to be a good tradeoff
	// between performance and quality for this effect.
	public void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// Without supported shaders, the frame is copied through unchanged.
		if (CheckResources() == false)
		{
			Graphics.Blit (source, destination);
			return;
		}

		RenderTexture renderTexture = RenderTexture.GetTemporary (source.width, source.height, 0);
		renderTexture.name = "HighlighterCamera";

		Graphics.SetRenderTarget (renderTexture);
		GL.Clear(false, true, Color.black);

		foreach (var highlightedObject in highlightedObjects)
		{
			flat.SetColor("_Color",highlightedObject.color);
			flat.SetPass(0);
			foreach (var f in highlightedObject.meshFilters)
			{
				var scale = f.transform.lossyScale;
				var pos = f.transform.position;
				var rotation = f.transform.rotation;
				// TRS scales about each mesh's pivot, so the 1.1 enlargement grows the silhouette
				// outward from the pivot rather than by a fixed width.
				var matrix = Matrix4x4.TRS(pos, rotation, scale * 1.1f);
				Graphics.DrawMeshNow(f.sharedMesh, matrix);
			}
		}

		// This runs after all the coloured passes, so every interior ends up black, including
		// interiors that overlap another object's rim.
		flat.SetColor("_Color", Color.black);
		flat.SetPass(0);
		foreach (var highlightedObject in highlightedObjects)
		{
			foreach (var f in highlightedObject.meshFilters)
			{
				var scale = f.transform.lossyScale;
				var pos = f.transform.position;
				var rotation = f.transform.rotation;
				var matrix = Matrix4x4.TRS(pos, rotation, scale);
				Graphics.DrawMeshNow(f.sharedMesh, matrix);
			}
		}
		// With downsample 1, widthMod is 0.5, so a blurSize of 3 gives a tap offset of 1.5.
		float widthMod = 1.0f / (1.0f * (1<<downsample));

		blurMaterial.SetVector ("_Parameter", new Vector4 (blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f));
		source.filterMode = FilterMode.Bilinear;

		var rtW = source.width >> downsample;
		var rtH = source.height >> downsample;
		
		//downsample
		var buffer = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
		buffer.name = "HighlighterCamera";
		buffer.filterMode = FilterMode.Bilinear;
		
		Graphics.Blit (renderTexture, buffer, blurMaterial, 0);
		RenderTexture.ReleaseTemporary (renderTexture);

		// StandardGauss uses blur passes 1 and 2; SgxGauss uses passes 3 and 4.
		var pass = (blurType == BlurType.StandardGauss) ? 0 : 2;

		for(int i = 0; i < blurIterations; i++) {
			float iterationOffs = (i*1.0f);
			// Each iteration widens the taps by one more unit: with the values above, the offsets
			// are 1.5 and then 2.5.
			blurMaterial.SetVector ("_Parameter", new Vector4 (blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs, 0.0f, 0.0f));

			// vertical blur
			var buffer2 = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
			buffer2.name = "HighlighterCamera";
			buffer2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (buffer, buffer2, blurMaterial, 1 + pass);
			// Each temporary texture is released as soon as its successor is filled, so at most
			// two blur buffers exist at once.
			RenderTexture.ReleaseTemporary (buffer);
			buffer = buffer2;

			// horizontal blur
			buffer2 = RenderTexture.GetTemporary (rtW, rtH, 0, source.format);
			buffer2.name = "HighlighterCamera";
			buffer2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (buffer, buffer2, blurMaterial, 2 + pass);
			RenderTexture.ReleaseTemporary (buffer);
			buffer = buffer2;
		}

		screenBlend.SetFloat ("_Intensity", 1f);
		screenBlend.SetTexture ("_ColorBuffer", buffer);
		// Pass 1 is the index that ScreenBlendMode gives Add; it adds the blurred rim onto the
		// source image.
		Graphics.Blit (source, destination, screenBlend, 1);

		RenderTexture.ReleaseTemporary (buffer);
	}
}
