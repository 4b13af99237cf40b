using UnityEngine;

/// <summary>
/// Resizes a readable texture in place by bilinear filtering; call Apply afterwards.
/// </summary>
public static class TextureScale
{
	public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
	{
		Color[] source = texture.GetPixels();
		int width = texture.width;
		int height = texture.height;
		Color[] result = new Color[newWidth * newHeight];
		// Pixel centres map onto pixel centres, so corners stay corners.
		float ratioX = newWidth > 1 ? (float)(width - 1) / (newWidth - 1) : 0f;
		float ratioY = newHeight > 1 ? (float)(height - 1) / (newHeight - 1) : 0f;
		for (int y = 0; y < newHeight; y++)
		{
			float sy = y * ratioY;
			int y0 = Mathf.Min((int)sy, height - 1);
			int y1 = Mathf.Min(y0 + 1, height - 1);
			for (int x = 0; x < newWidth; x++)
			{
				float sx = x * ratioX;
				int x0 = Mathf.Min((int)sx, width - 1);
				int x1 = Mathf.Min(x0 + 1, width - 1);
				Color bottom = Color.LerpUnclamped(source[y0 * width + x0], source[y0 * width + x1], sx - x0);
				Color top = Color.LerpUnclamped(source[y1 * width + x0], source[y1 * width + x1], sx - x0);
				result[y * newWidth + x] = Color.LerpUnclamped(bottom, top, sy - y0);
			}
		}
		texture.Resize(newWidth, newHeight);
		texture.SetPixels(result);
	}
}
