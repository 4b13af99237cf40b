/*
 * Passes the camera image through unchanged, remembering the source texture when rendering into a
 * target texture and null when rendering to the screen.
 */
using UnityEngine;

public class SaveDepthImageEffect : MonoBehaviour
{
	public RenderTexture originalSource { get; private set; }

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (destination == null)
		{
			originalSource = null;
			Graphics.Blit(source, destination);
		}
		else
		{
			originalSource = source;
			Graphics.Blit(source, destination);
		}
	}
}
