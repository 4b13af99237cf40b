/*
 * Sets up the info window for one shop. It adds a rename button to the title bar, hides the
 * inventory and graphs tabs when the shop is not a product shop, and keeps the title in step with
 * the shop's custom name until the window closes. Renaming opens a rename window, and its
 * confirmation becomes a ShopChangeNameCommand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopInfoWindow : ObjectInfoWindow<Shop>
    {
        public Button inventoryTabButton;
        public Button graphsTabButton;
        
        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            this.updateWindowTitle();
            
            var renameButton = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
            renameButton.onClick.AddListener(this.rename);
            this.windowFrame.addTitlebarButtonLeft(renameButton.gameObject);

            // Inventory and graphs apply only to product shops, so the tabs are hidden for every
            // other kind.
            if (!(getObject() is ProductShop))
            {
                GetComponentInParent<UITabGroup>().hideTab(this.inventoryTabButton);
                GetComponentInParent<UITabGroup>().hideTab(this.graphsTabButton);
            }

            // Paired with the removal in onWindowClose so that a closed window stops reacting to
            // renames.
            getObject().OnCustomizedNameChanged += this.updateWindowTitle;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            
            getObject().OnCustomizedNameChanged -= this.updateWindowTitle;
        }

        private void updateWindowTitle()
        {
            this.windowFrame.setTitle(getObject().getCustomizedName());
        }
        
        protected override List<Renderer> getRenderersToHighlight()
        {
            return getObject().getRenderersToHighlight();
        }
        
        public void rename()
        {
            RenameWindow window =
                UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance
                    .renameWindowGO);
            
            window.setName(getObject().getCustomizedName());
           
            // The title is not changed here. It follows through OnCustomizedNameChanged when the
            // command changes the name.
            window.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            CommandController.Instance.addCommand(new ShopChangeNameCommand(getObject(), name));
        }
    }
}
