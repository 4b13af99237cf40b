/*
 * Shows a picture from the park's banner textures on one renderer, keyed by a texture hash. The
 * park's ImageBannerTextures keeps a use count per hash: setting TextureHash moves a use from the
 * old hash to the new one, and killing the banner gives its use back; while isPreview is set
 * nothing is counted. Setting the hash, initializing and copying all reapply the picture.
 */
using UnityEngine;

/// <summary>
/// A deco that shows a picture the players chose from the park's banner textures, named by the
/// texture's hash. Clicking it opens the window to pick another picture.
/// </summary>
public class ImageBanner : Deco
{
    /// <summary>
    /// The renderer the picture is put on.
    /// </summary>
    public Renderer imageRenderer;

    private string textureHash;

    [Serialized]
    public string TextureHash
    {
        get { return textureHash; }
        set
        {
            // Assigning the same hash again leaves the use counts and the material untouched.
            if (value == textureHash)
            {
                return;
            }
            ImageBannerTextures textures = GameController.Instance.park.imageBannerTextures;
            if (textureHash != null && !isPreview)
            {
                textures.DecrementTextureUse(textureHash);
            }
            textureHash = value;
            if (textureHash != null && !isPreview)
            {
                textures.IncrementTextureUse(textureHash);
            }
            applyTexture();
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        applyTexture();
    }

    protected override void onKill()
    {
        if (textureHash != null && !isPreview)
        {
            GameController.Instance.park.imageBannerTextures.DecrementTextureUse(textureHash);
        }
        base.onKill();
    }

    private void applyTexture()
    {
        if (imageRenderer == null)
        {
            return;
        }
        // An unset hash, or one missing from the texture table, leaves texture null and clears the
        // picture.
        Texture2D texture = null;
        if (textureHash != null)
        {
            GameController.Instance.park.imageBannerTextures.textures.TryGetValue(textureHash, out texture);
        }
        imageRenderer.material.mainTexture = texture;
    }

    public override bool onOpenInfoWindow()
    {
        Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.ImageBannerConfigWindow>(ScriptableSingleton<UIAssetManager>.Instance.imageBannerConfigWindowGO, this).setObject(this);
        return true;
    }

    public override void copyFrom(BuildableObject from)
    {
        base.copyFrom(from);
        if (from is ImageBanner banner)
        {
            // Goes through the property rather than the field, so the copy takes its own use of
            // the texture.
            TextureHash = banner.TextureHash;
        }
    }
}
