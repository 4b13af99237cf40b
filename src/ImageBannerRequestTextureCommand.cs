/*
 * Answers another client's request for banner texture bytes. If this client holds a texture with
 * the requested hash, it sends an ImageBannerSendTextureCommand with those bytes back to the
 * sender.
 */
using UnityEngine;


public class ImageBannerRequestTextureCommand : ImmediateCommand
{
    [SerializeField]
    private string textureHash;

    public ImageBannerRequestTextureCommand()
    {
    }

    public ImageBannerRequestTextureCommand(string textureHash)
    {
        this.textureHash = textureHash;
    }

    public override void run()
    {
        // Requests from this client are ignored, and an unknown hash gets no reply at all.
        if (isOwnCommand || !GameController.Instance.park.imageBannerTextures.containsTexture(this.textureHash))
        {
            return;
        }

        CommandController.Instance.addCommand<ImageBannerSendTextureCommand>(new ImageBannerSendTextureCommand(GameController.Instance.park.imageBannerTextures.textureBytes[this.textureHash]), this.sender, true);
    }
}
