/*
 * Shows one content provider's icon on a content row. Clicking it asks the provider to show the
 * content online, and the button is enabled only when the provider reports it can show that
 * content. A missing provider icon falls back to the shared no-image texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ContentManagerSharedToEntry : MonoBehaviour
    {
        [SerializeField] private RawImage icon;
        
        private IContentProvider contentProvider;
        private AbstractGameContent gameContent;
        

        public void setContentProvider(IContentProvider contentProvider, AbstractGameContent gameContent)
        {
            this.contentProvider = contentProvider;
            this.gameContent = gameContent;

            Texture2D iconTex = contentProvider.getProviderIcon();
            if (iconTex != null)
            {
                this.icon.texture = iconTex;
            }
            else
            {
                this.icon.texture = UIAssetManager.Instance.noImageTexture;
            }

            Button button = GetComponent<Button>();
            button.onClick.AddListener(onClick);
            button.enabled = contentProvider.canShow(gameContent);
        }


        void onClick()
        {
            contentProvider.showOnline(gameContent);
        }
    }
}
