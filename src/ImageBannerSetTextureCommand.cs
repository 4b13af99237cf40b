/*
 * Sets an image banner's texture by hash, and on other clients fetches the texture first if it is
 * not held yet. A missing texture is registered with ImageBannerRequestsManager and requested from
 * the sender. The reply then assigns the hash through onTextureAdded.
 */
using UnityEngine;

public class ImageBannerSetTextureCommand : OrderedCommand
{
    [SerializeField]
    private uint objectID;

    [SerializeField]
    private string textureHash;

    public override bool triggerOnSend()
    {
        return true;
    }

    public ImageBannerSetTextureCommand()
    {
    }

    public ImageBannerSetTextureCommand(ImageBanner imageBanner, string textureHash)
    {
        this.objectID = imageBanner.objectID;
        this.textureHash = textureHash;
    }

    public override void run()
    {
        ImageBanner imageBanner = GameController.Instance.getSerializedObject<ImageBanner>(this.objectID);
        if (imageBanner == null)
        {
            Debug.LogWarning("Dropped command. Could not find object by id: " + this.objectID);
            return;
        }

        // A null hash, or a command from this client, is applied at once without checking the
        // texture store.
        if (this.textureHash == null || isOwnCommand)
        {
            imageBanner.TextureHash = this.textureHash;
            return;
        }

        if (GameController.Instance.park.imageBannerTextures.containsTexture(this.textureHash))
        {
            imageBanner.TextureHash = this.textureHash;
            return;
        }

        // The banner is registered before the request is sent, so the reply finds it waiting.
        ImageBannerRequestsManager.Instance.add(imageBanner, this.textureHash);
        CommandController.Instance.addCommand<ImageBannerRequestTextureCommand>(new ImageBannerRequestTextureCommand(this.textureHash), this.sender, true);
    }
}
