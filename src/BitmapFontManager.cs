/*
 * Renders strings into textures from a bitmap font whose glyphs are bit arrays indexed by
 * character code. renderString sizes the texture with calculateStringLength, fills it black, then
 * draws each glyph's set bits in white from left to right. Characters beyond the glyph table
 * advance by a blank blockWidth.
 */
using System;
using UnityEngine;

public class BitmapFontManager : ScriptableSingleton<BitmapFontManager>
{
	public const int glyphHeight = 16;
	public const int blockWidth = 8;

	[Serializable]
	public class Glyph
	{
		public ulong[] bits;
		public int width;
	}

	[HideInInspector]
	public Glyph[] glyphs;
	
	public Texture2D renderString(string str)
	{
		if (string.IsNullOrEmpty(str))
			return null;

		// Adds three spare blocks to the width: a 20-pixel string gives 20/8+3 = 5 blocks, or 40
		// pixels, and the width is capped at 512.
		int requiredWidth = calculateStringLength(str)/blockWidth+3;
		Texture2D texture = new Texture2D(Mathf.Min(512,requiredWidth*blockWidth), glyphHeight,TextureFormat.RGB565,true);
		texture.wrapModeU = TextureWrapMode.Repeat;
		texture.wrapModeV = TextureWrapMode.Clamp;
		
		texture.anisoLevel = 2;
		
		for (int y = 0; y < texture.height; y++)
		{
			for (int x = 0; x < texture.width; x++)
			{
				texture.SetPixel(x, y, Color.black);
			}
		}

		int offset = 0;
		foreach (char c in str)
		{
			offset += renderChar(texture,c,offset);
			
			if (offset + blockWidth > texture.width)
				break;
		}
		
		texture.Apply();
		return texture;
	}

	public int calculateStringLength(string str)
	{
		if (string.IsNullOrEmpty(str))
			return 0;

		int offset = 0;
		foreach (char c in str)
			offset += c < glyphs.Length ? glyphs[c].width : blockWidth;
		return offset;
	}

	private int renderChar(Texture2D texture, char ch,int xOffset)
	{
		if (ch >= glyphs.Length)
			return blockWidth;

		Glyph glyph = glyphs[ch];

		int index = 0;

		for (int y = 0; y < glyphHeight; y++)
		{
			for (int x = 0; x < glyph.width; x++)
			{
				// Bits are read row by row, most significant bit first, 64 per ulong; index 70
				// tests bits[1] at bit 57.
				var x1 = 1uL<<(63-index%64);

				if ((glyph.bits[index/64] & x1) != 0)
					texture.SetPixel(x+xOffset,glyphHeight-y, Color.white);

				index++;
			}
		}

		return glyph.width;
	}
}
