/*
 * Renders one row of the content manager list for a piece of game content: name, description,
 * preview image, one icon per content provider, and share and delete buttons. The delete button
 * reports success through OnDeleted, after which the row hands its own GameObject to Recycle. The
 * share button opens a ShareItemWindow for the row's content.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
    public class ContentManagerItemEntry : UIListPanelEntry<AbstractGameContent>
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private RectTransform sharedToContent;
        [SerializeField] private Button shareButton;
        [SerializeField] private DeleteGameContentButton deleteButton;

        private void Awake()
        {
            // Subscribed once in Awake, since setObject can run many times on the same row.
            deleteButton.OnDeleted += onDeleted;
        }

        public override void setObject(AbstractGameContent gameContent)
        {
            base.setObject(gameContent);
            
            deleteButton.setGameContent(gameContent);

            nameText.text = gameContent.getName();

            // display mod version if available for mod content entries
            ModManager.ModEntry modEntry = gameContent as ModManager.ModEntry;
            if (modEntry != null)
            {
                // Asset pack mods with a version number show it after the name; for example,
                // "Coasters" with version "1.2" becomes "Coasters (1.2)".
                Mods.AssetPacks.AssetPackMod mod = modEntry.mod as Mods.AssetPacks.AssetPackMod;
                if (mod != null && !string.IsNullOrEmpty(mod.VersionNumber))
                {
                    nameText.text = nameText.text + " (" + mod.VersionNumber + ")";
                }
            }
            

            Texture2D previewTex = gameContent.getPreviewImage();
            if (previewTex != null)
            {
                iconImage.texture = previewTex;
            }
            else
            {
                iconImage.texture = UIAssetManager.Instance.noImageTexture;
            }
            
            // delete old icons
            foreach (Transform child in sharedToContent)
            {
                Destroy(child.gameObject);
            }

            foreach (IContentProvider contentProvider in gameContent.getContentProviders())
            {
                ContentManagerSharedToEntry contentProviderIcon =
                    Instantiate(UIAssetManager.Instance.contentManagerSharedToEntryGO);
                contentProviderIcon.setContentProvider(contentProvider, gameContent);
                contentProviderIcon.transform.SetParent(sharedToContent, false);
            }

            // Sharing is offered only when at least one provider is registered and the content was
            // made by the user.
            shareButton.gameObject.SetActive(
                ContentProviderManager.Instance.getContentProvidersCount() > 0 &&
                gameContent.contentSource == AbstractGameContent.ContentSource.USER_CREATED);

            // This runs after setGameContent, which hides the button for built-in content, so
            // canBeDeleted decides the button's final visibility.
            deleteButton.gameObject.SetActive(gameContent.canBeDeleted());

            descriptionText.text = gameContent.getDescription();
        }

        public void onShare()
        {
            ShareItemWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<ShareItemWindow>(
                UIAssetManager.Instance.shareItemWindowGO);
            window.setItem(new ContentProviderItem(getObject()));
        }
        
        
        public void onDeleted()
        {
            gameObject.Recycle();
        }
    }
}
