/*
 * Loads image files from the images directory, shrinks any image whose longer side exceeds 200
 * pixels, re-encodes it as JPEG and stores it under the MD5 hex hash of those JPEG bytes. Two
 * stores share that key: textures holds the decoded Texture2D for display, and textureBytes holds
 * the JPEG bytes for saving. Callers count uses with IncrementTextureUse and DecrementTextureUse.
 * serialize writes only the bytes of counted textures as Base64 strings, and deserialize feeds
 * them back through addTextureFromJpegBytes, which rebuilds both stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

public class ImageBannerTextures : SerializedRawObject
{
	/// <summary>
	/// Limit for the longer side; an image within it in both dimensions is re-encoded without
	/// scaling.
	/// </summary>
	private const int maxWidthOrHeight =200;
	private const TextureFormat targetTextureFormat = TextureFormat.RGB24;

	//50 sufficient for sharp full screen images
	private const int jpegQuality = 50;
	//runtime
	/// <summary>Dict with hash of jpeg image bytes as key</summary>
	public Dictionary<string, Texture2D> textures = new Dictionary<string,Texture2D>();

	/// <summary>Dict with hash of jpeg image bytes as key</summary>
	private Dictionary<string, int> textureUses = new Dictionary<string, int>();
	//serialization
	/// <summary>Dict with hash of jpeg image bytes as key</summary>
	public Dictionary<string, byte[]> textureBytes { get; private set; }
	/// <summary>
	/// File names, not paths or hashes, that updateTextures has already handled, so a file is
	/// decoded at most once for the life of this object even if it changes on disk.
	/// </summary>
	private HashSet<string> loadedTextures = new HashSet<string>();

	public string getTextureDirectory()
	{
		return GameController.imagesPath;
	}

	/// <summary>
	/// Scans the top level of the images directory and imports each new file whose lower-cased
	/// extension appears in allowedFileExtensions. Path.GetExtension keeps the leading dot, so
	/// entries must look like ".jpg" in lower case. A missing directory returns without doing
	/// anything.
	/// </summary>
	public void updateTextures(List<string> allowedFileExtensions)
	{
		string path = getTextureDirectory();

		if (!Directory.Exists(path))
		{
			return;
		}

		string[] filePaths = Directory.GetFiles(path);

		for (var i = 0; i < filePaths.Length; i++)
		{
			string fileName = System.IO.Path.GetFileName(filePaths[i]);
			string extension = System.IO.Path.GetExtension(filePaths[i]);

			if(allowedFileExtensions.Contains(extension.ToLower()))
			{
				//only loaded once per session
				if(loadedTextures.Add(fileName))
				{
					// The 2x2 size is a placeholder, because LoadImage resizes the texture to the
					// decoded image.
					var texture = new Texture2D(2, 2);
					texture.LoadImage(File.ReadAllBytes(filePaths[i]));

					// The stored key is the hash of the scaled, re-encoded JPEG, not of the
					// original file bytes.
					addTextureFromJpegBytes(scaleAndConvertTexture(texture));
				}
			}
		}
	}

	/// <summary>
	/// Builds the MD5 digest as 32 lowercase hex characters, two per byte; PadLeft(2) keeps a
	/// leading zero, so 0x0A becomes "0a" rather than "a".
	/// </summary>
	private String buildTextureHash(byte[] jpegBytes)
	{
		using (HashAlgorithm md5 = new MD5CryptoServiceProvider())
		{
			var hashBytes = md5.ComputeHash(jpegBytes);

			String hashString = "";
			for (int x = 0; x < hashBytes.Length; x++)
			{
				hashString += Convert.ToString(hashBytes[x], 16).PadLeft(2, '0');
			}

			return hashString.PadLeft(32, '0');
		}
	}

	/// <summary>
	/// Decodes the bytes into a mipmapped RGB24 texture, records both texture and bytes under their
	/// hash, and returns the hash. For a hash that is already known, the earlier texture and bytes
	/// stay and the new texture is not stored.
	/// </summary>
	public String addTextureFromJpegBytes(byte[] jpegBytes)
	{
		var texture = new Texture2D(2, 2, TextureFormat.RGB24, true);
		texture.filterMode = FilterMode.Bilinear;
		texture.anisoLevel = 2;
		texture.LoadImage(jpegBytes);
		var textureHash = buildTextureHash(jpegBytes);

		if(textures.ContainsKey(textureHash) == false)
		{
			textures.Add(textureHash, texture);
		}

		addTextureJpegBytesOnly(jpegBytes, textureHash);
		return textureHash;
	}

	/// <summary>
	/// Stores the bytes without decoding a texture, computing the hash when none is passed.
	/// textureBytes is created lazily and stays null until the first add.
	/// </summary>
	public void addTextureJpegBytesOnly(byte[] jpegBytes, string textureHash = null)
	{
		if (textureHash == null)
		{
			textureHash = buildTextureHash(jpegBytes);
		}

		if (textureBytes == null) textureBytes = new Dictionary<string, byte[]>();

		if (textureBytes.ContainsKey(textureHash) == false)
		{
			textureBytes.Add(textureHash, jpegBytes);
		}
	}

	/// <summary>
	/// Keeps the aspect ratio: the longer side is cut to 200, and if the other side then exceeds
	/// 100 both are scaled again so that side is 100. For 400x300, height is floor(0.5*300)=150;
	/// since 150&gt;100, width becomes floor(100/150*200)=133, giving 133x100. A 150x150 image is
	/// left unscaled because neither side exceeds 200.
	/// </summary>
	private byte[] scaleAndConvertTexture(Texture2D texture)
	{
		int width = texture.width;
		int height = texture.height;

		int maxSecondSize = 100;
		if(texture.width > maxWidthOrHeight && texture.width >= texture.height)
		{
			width = maxWidthOrHeight;
			height = Mathf.FloorToInt(((float)maxWidthOrHeight/texture.width)*texture.height);

			if(height > maxSecondSize)
			{
				width = Mathf.FloorToInt(((float)maxSecondSize/height)*width);
				height = maxSecondSize;
			}

		}
		else if(texture.height > maxWidthOrHeight && texture.height >= texture.width)
		{
			width = Mathf.FloorToInt(((float)maxWidthOrHeight/texture.height)*texture.width);
			height = maxWidthOrHeight;

			if (width > maxSecondSize)
			{
				height = Mathf.FloorToInt(((float)maxSecondSize/width)*height);
				width = maxSecondSize;
			}
		}

		if(width != texture.width || height != texture.height)
		{
			TextureScale.Bilinear(texture, width, height);
			texture.Apply();
		}

		return texture.EncodeToJPG(jpegQuality);
	}

	/// <summary>
	/// A count reaching zero removes the key, so that texture is left out of the next serialize; an
	/// unknown hash is ignored. The texture and bytes themselves stay in memory.
	/// </summary>
	public void DecrementTextureUse(string textureHash)
	{
		if (!textureUses.ContainsKey(textureHash))
		{
			return;
		}
		textureUses[textureHash]--;
		if (textureUses[textureHash] <= 0)
		{
			textureUses.Remove(textureHash);
		}
	}

	/// <summary>
	/// The first use of a hash starts its count at 1; serialize later looks each counted hash up in
	/// textureBytes.
	/// </summary>
	public void IncrementTextureUse(string textureHash)
	{
		if (textureUses.ContainsKey(textureHash))
		{
			textureUses[textureHash]++;
		}
		else
		{
			textureUses.Add(textureHash, 1);
		}
	}

	/// <summary>
	/// Writes a "textures" array only when some texture is in use, with one Base64 string per
	/// counted hash; hashes are not written because they are recomputed from the bytes on load.
	/// </summary>
	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);

		if(textureUses.Count > 0)
		{
			String[] arr = new String[textureUses.Count];
			int i = 0;
			foreach(string k in textureUses.Keys)
			{
				arr[i++] = Convert.ToBase64String(textureBytes[k]);
			}
			values.Add("textures", arr);
		}
	}

	/// <summary>
	/// Expects "textures" as a list of Base64 strings. Use counts are not restored here, so loaded
	/// textures stay uncounted until callers increment them.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if(values.ContainsKey("textures"))
		{
			List<System.Object> data = (List<System.Object>)values["textures"];

			if (data.Count == 0)
			{
				return;
			}

			foreach (string s in data)
			{
				addTextureFromJpegBytes(Convert.FromBase64String(s));
			}
		}
	}

	/// <summary>
	/// Checks the byte store, so hashes added only through addTextureJpegBytesOnly count as
	/// present.
	/// </summary>
	public bool containsTexture(string textureHash)
	{
		if (textureBytes == null) return false;
		return textureBytes.ContainsKey(textureHash);
	}
}
