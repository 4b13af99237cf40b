/*
 * List entry that shows one SerializedMonoBehaviour item with its name, base price, tooltip and a
 * preview picture. setObject uses a PreviewImage component on the item when there is one;
 * otherwise it requests a render from PreviewRenderer and shows a loading texture until
 * onItemRendered delivers the result. When a render is requested without caching, this entry owns
 * the texture and destroys it when it is replaced or when the entry is destroyed. Subclasses can
 * customize the tooltip, price and render size, and can supply a complex tooltip built on demand
 * instead of plain text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class UIItemEntry : UIListPanelEntry<SerializedMonoBehaviour>
    {
        public Button button { get; private set; }
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI priceText;

        public SerializedMonoBehaviour item { get; private set; }

        protected RawImage rawImage;

        private UITooltip uiTooltip;

        /// <summary>
        /// The item whose picture is currently shown; it lets renderItemEntry skip the loading
        /// texture when the same item is rendered again.
        /// </summary>
        private SerializedMonoBehaviour lastRenderedItem = null;
        private Texture uncachedTexture;

        /// <summary>
        /// Mode of the most recent render request. It is read when a result arrives to decide
        /// whether this entry owns the texture.
        /// </summary>
        private bool isCachedTexture = true;

        protected virtual void Awake()
        {
            button = GetComponent<Button>();

            rawImage = GetComponentInChildren<RawImage>();

            uiTooltip = gameObject.AddComponent<UITooltip>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (uncachedTexture != null)
            {
                Destroy(uncachedTexture);
            }
        }

        public override void setObject(SerializedMonoBehaviour listObject)
        {
            base.setObject(listObject);

            item = listObject;

            if (uiTooltip != null)
            {
                if (!hasComplexTooltip())
                {
                    uiTooltip.text = getTooltip(item);
                } else
                {
                    // Complex tooltips are built on demand through triggerTooltipComplex, so the
                    // plain text is cleared.
                    uiTooltip.text = null;
                }
            }

            updatePrice();

            if (nameText != null)
            {
                nameText.text = item.getName();
            }

            PreviewImage previewImage = listObject.GetComponent<PreviewImage>();
            if (previewImage != null)
            {
                rawImage.texture = previewImage.texture;
                lastRenderedItem = item;
            }
            else
            {
                renderItemEntry(true);
            }
        }

        protected void onItemRendered(GameObject prefab, Texture texture)
        {
            // Uncached textures are owned by this entry, so the previous one is destroyed before
            // the new one is kept.
            if (!isCachedTexture)
            {
                if (uncachedTexture != null)
                {
                    Destroy(uncachedTexture);
                }

                uncachedTexture = texture;
            }

            // A result is shown only when the rendered prefab's reference name matches the current
            // item, so a render for an item this entry no longer shows is not displayed.
            if (rawImage != null && prefab.GetComponentInChildren<SerializedMonoBehaviour>().getReferenceName() == item.getReferenceName())
            {
                rawImage.texture = texture;
                lastRenderedItem = item;
            }
        }

        protected virtual void updatePrice()
        {
            if (item == null)
                return;

            BuildableObject buildableObject = item.GetComponent<BuildableObject>();
            if (buildableObject != null && priceText != null)
            {
                priceText.text = TextUtility.formatPrice(buildableObject.getBasePrice());
            }
        }

        protected virtual void renderItemEntry(bool cache)
        {
            if (rawImage == null)
                return;

            if (lastRenderedItem != item)
            {
                rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;
            }

            isCachedTexture = cache;
            PreviewRenderer.Instance.render(item.gameObject, onItemRendered, cache, getDownscaleObjectRenderBelowSize());
        }

        protected virtual float getDownscaleObjectRenderBelowSize()
        {
            return 0f;
        }

        protected virtual string getTooltip(SerializedMonoBehaviour item)
        {
            return item.getDescription();
        }

        protected virtual bool hasComplexTooltip()
        {
            return false;
        }

        protected virtual Transform instantiateTooltipComplex()
        {
            return null;
        }

        public void triggerTooltipComplex()
        {
            if (hasComplexTooltip())
            {
                UITooltipController.Instance.showTooltip(instantiateTooltipComplex);
            }
        }
    }
}
