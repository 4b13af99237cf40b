/*
 * Lists every available shop in the build tab, and closes its window once a build starts so the
 * view is free for placement.
 */
namespace Parkitect.UI
{
    public class ShopBuilderTab : BuilderTab
    {
        protected override void Awake()
        {
            base.Awake();
            // Set after base.Awake so that this value is the one left in place.
            minimizeWithActiveBuilder = true;
        }

        protected override void addItems()
        {
            foreach (var shop in ScriptableSingleton<AssetManager>.Instance.getShopObjects())
            {
                if (shop.isAvailable())
                    this.addItem(shop);
            }
        }

        protected override void onBuildTriggered()
        {
            base.onBuildTriggered();
            // Closes the whole enclosing window frame, not just this tab.
            this.GetComponentInParent<UIWindowFrame>().close();
        }
    }
}
