/*
 * Lists the image files in the park's banner texture folder as toggles, so the player can pick one
 * for the ImageBanner this window shows. On setup, the texture set is refreshed using
 * allowedFileExtensions, and each texture gets an entry with a sprite built from it. Turning a
 * toggle on or off queues an ImageBannerSetTextureCommand. The sprites made here are kept in
 * textureSprites and destroyed when the window closes, because runtime-created Sprite objects are
 * not freed when their entries are.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ImageBannerConfigWindow : ObjectInfoWindow<ImageBanner>
    {
        public List<string> allowedFileExtensions;
        public ImageBannerEntry imageBannerEntryGO;
        public ToggleGroup imageToggleGroup;
        public RectTransform imageContentPanel;

        public TMPro.TextMeshProUGUI openFolderText;

        private List<Sprite> textureSprites;

        protected override void onSetupWindow()
        {
            base.onSetupWindow();
            
            openFolderText.text = I18N.GetString("Image folder: <color=#126CE8FF>{0}</color>",
                GameController.Instance.park.imageBannerTextures.getTextureDirectory());
            
            // Runs before the textures dictionary is read below, so the entries match the folder's
            // current files.
            GameController.Instance.park.imageBannerTextures.updateTextures(this.allowedFileExtensions);
            
            ImageBannerTextures imageBannerTextures = GameController.Instance.park.imageBannerTextures;
            // The list stays null when there are no textures; onWindowClose checks for null before
            // cleanup.
            if (imageBannerTextures.textures.Count > 0)
            {
                textureSprites = new List<Sprite>();
            }
            
            foreach (var textureHash in imageBannerTextures.textures.Keys)
            {
                var entry = Instantiate(imageBannerEntryGO, imageContentPanel, false);
                entry.toggle.group = imageToggleGroup;
                // isOn is set before the listener is added, so marking the banner's current
                // texture here does not queue a command.
                entry.toggle.isOn = textureHash == getObject().TextureHash;
                
                // The rectangle covers the whole texture, so the full image is shown.
                entry.image.sprite = Sprite.Create(imageBannerTextures.textures[textureHash], 
                    new Rect(0,0,imageBannerTextures.textures[textureHash].width,imageBannerTextures.textures[textureHash].height), 
                    new Vector2(imageBannerTextures.textures[textureHash].width/2f,imageBannerTextures.textures[textureHash].height/2f));
                textureSprites.Add(entry.image.sprite);
                
                entry.toggle.onValueChanged.AddListener(selected 
                    =>
                {
                    // Turning a toggle off sends null, which clears the texture hash; turning one
                    // on sends that entry's hash.
                    CommandController.Instance.addCommand(
                        new ImageBannerSetTextureCommand(getObject(),
                            selected
                                ? textureHash
                                : null));
                });
            }
        }

        protected override List<Renderer> getRenderersToHighlight()
        {
            return getObject().getRenderersToHighlight();
        }

        /// <summary>
        /// Creates the folder first, so the file browser has a directory to open even before the
        /// player has added any images.
        /// </summary>
        public void onTextureDirectoryClick()
        {
            Directory.CreateDirectory(GameController.Instance.park.imageBannerTextures.getTextureDirectory());
            Utility.openFileBrowser(GameController.Instance.park.imageBannerTextures.getTextureDirectory());
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            
            if (textureSprites is {Count: > 0})
            {
                // Walks backwards so RemoveAt never shifts the items that are still to be visited.
                for (int i = textureSprites.Count - 1; i >= 0; i--)
                {
                    Destroy(textureSprites[i]);
                    textureSprites.RemoveAt(i);
                }
            }
        }
    }
}
