/*
 * Keeps, for each texture hash, the image banners that are waiting for that texture. Banners are
 * queued through add. When onTextureAdded reports the hash, every waiting banner receives it and
 * the entry is removed, so each wait is served once. The single instance is created the first time
 * Instance is read.
 */
using System.Collections.Generic;

public class ImageBannerRequestsManager
{
    public static ImageBannerRequestsManager __instance;

    public static ImageBannerRequestsManager Instance
    {
        get
        {
            if (ImageBannerRequestsManager.__instance == null)
            {
                ImageBannerRequestsManager.__instance = new ImageBannerRequestsManager();
            }

            return ImageBannerRequestsManager.__instance;
        }
    }

    /// <summary>
    /// Maps a texture hash to its waiting banners; adding the same banner twice lists it twice.
    /// </summary>
    Dictionary<string, List<ImageBanner>> hashBannerAssoc = new Dictionary<string, List<ImageBanner>>();

    private ImageBannerRequestsManager()
    {
    }

    public void add(ImageBanner imageBanner, string textureHash)
    {
        List<ImageBanner> imageBanners;
        if (!this.hashBannerAssoc.TryGetValue(textureHash, out imageBanners))
        {
            imageBanners = new List<ImageBanner>();
            // The first waiter for a hash creates that hash's list.
            this.hashBannerAssoc.Add(textureHash, imageBanners);
        }

        imageBanners.Add(imageBanner);
    }

    public void onTextureAdded(string textureHash)
    {
        List<ImageBanner> imageBanners;
        if (this.hashBannerAssoc.TryGetValue(textureHash, out imageBanners))
        {
            if (imageBanners != null)
            {
                foreach (ImageBanner imageBanner in imageBanners)
                {
                    imageBanner.TextureHash = textureHash;
                }
            }
            // The entry is removed after the loop, and a hash that nobody waits for is ignored.
            this.hashBannerAssoc.Remove(textureHash);
        }
    }
}
