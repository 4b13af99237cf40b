/*
 * Receives a banner texture's JPEG bytes from another client, adds them to the park's texture
 * store and then wakes the banners that wait for the resulting hash.
 */
using UnityEngine;


public class ImageBannerSendTextureCommand : ImmediateCommand
{
    [SerializeField]
    private byte[] texture;

    public ImageBannerSendTextureCommand()
    {
    }

    public ImageBannerSendTextureCommand(byte[] texture)
    {
        this.texture = texture;
    }

    public override void run()
    {
        if (isOwnCommand)
        {
            return;
        }

        // The waiting banners are keyed on the hash that the store returns for these bytes.
        string textureHash = GameController.Instance.park.imageBannerTextures.addTextureFromJpegBytes(this.texture);
        ImageBannerRequestsManager.Instance.onTextureAdded(textureHash);
    }
}
