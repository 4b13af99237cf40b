/*
 * Drives the main shop info tab: open state, cleaning job, entrance fee, and the extra info panels
 * a shop provides. setObject binds the status toggles, moves the shop's own panels into this tab
 * and hands the shop to every ObjectInfoTab<Shop> inside them. onShow refreshes the UI and
 * subscribes to state, shopkeeper, stock, price and cleaning events, and onHide removes the same
 * handlers. Player actions go out as commands, each guarded so that values equal to the stored
 * setting send nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopInfoTab : ObjectInfoTab<Shop>
    {
        [SerializeField] RectTransform entranceFeePanel;
        [SerializeField] private UIUnitInputField entranceFeeInput;
        [SerializeField] private Toggle syncedPriceToggle;
        [SerializeField] private ShopStatusToggles shopStatusToggles;
        [SerializeField] private TMPro.TextMeshProUGUI statusText;
        [SerializeField] private Image statusBackground;
        [SerializeField] private RectTransform content;
        [SerializeField] private JobStatusButton cleanButton;
        
        public override void setObject(Shop shop)
        {
            base.setObject(shop);

            this.shopStatusToggles.setShop(shop);
            
            //attach infopanels to info tab, not to ShopInfoWindow
            foreach (var panelTransform in getObject().getInfoUIPanels())
            {
                panelTransform.transform.SetParent(this.content, false);
                // Passing true also finds tabs on inactive objects, so panels that start hidden
                // still get their shop.
                var infoTabs = panelTransform.GetComponentsInChildren<ObjectInfoTab<Shop>>(true);
                foreach (var tab in infoTabs)
                {
                    tab.setObject(getObject());
                }   
            }
        }

        protected override void onShow()
        {
            base.onShow();

            this.updateCleaningUI();
            this.updateStatusUI();
            // Subscribed on each show and removed on each hide, so the handlers only run while the
            // tab is visible.
            getObject().OnStateChanged += this.updateStatusUI;
            
            var productShop = getObject() as ProductShop;
            if (productShop != null)
            {
                productShop.OnShopkeeperChanged.mainThreadEvent += this.updateStatusUI;
                productShop.OnOutOfResourcesChanged += this.updateStatusUI;
            }

            var admissionShop = getObject() as AdmissionShop;
            // The fee handlers are tied to the same hasEntrancePrice check in onShow and onHide,
            // so any subscription has a matching removal.
            if (admissionShop != null && admissionShop.hasEntrancePrice)
            {
                this.updateEntranceFeeUI();
                this.updateSynchronizedEntranceFeeUI();
                admissionShop.OnPriceChanged += this.updateEntranceFeeUI;
                admissionShop.OnSynchronizePriceChanged += this.updateSynchronizedEntranceFeeUI;
            }
            else
            {
                // Shops without an entrance price show no fee input.
                this.entranceFeePanel.gameObject.SetActive(false);
            }
        }

        protected override void onHide()
        {
            base.onHide();
            
            // Removes the handler that updateCleaningUI adds when the shop can be cleaned.
            getObject().OnCleanShopJobStarted.mainThreadEvent -= this.cleanButton.setJob;
            getObject().OnStateChanged -= this.updateStatusUI;

            var productShop = getObject() as ProductShop;
            if (productShop != null)
            {
                productShop.OnShopkeeperChanged.mainThreadEvent -= this.updateStatusUI;
                productShop.OnOutOfResourcesChanged -= this.updateStatusUI;
            }
            
            var admissionShop = getObject() as AdmissionShop;
            if (admissionShop != null && admissionShop.hasEntrancePrice)
            {
                admissionShop.OnPriceChanged -= this.updateEntranceFeeUI;
                admissionShop.OnSynchronizePriceChanged -= this.updateSynchronizedEntranceFeeUI;
            }
        }

        private void updateCleaningUI()
        {
            // The clean button appears only for shops that can be cleaned. It then follows new
            // cleaning jobs and starts with the current one.
            this.cleanButton.gameObject.SetActive(getObject().canBeCleaned);
            if (getObject().canBeCleaned)
            {
                getObject().OnCleanShopJobStarted.mainThreadEvent += this.cleanButton.setJob;
                cleanButton.setJob(getObject().getCleaningJob());
            }
        }

        private void updateEntranceFeeUI()
        {
            var admissionShop = getObject() as AdmissionShop;
            
            this.entranceFeeInput.setValue(admissionShop.getPrice());
        }

        private void updateSynchronizedEntranceFeeUI()
        {
            var admissionShopSettings = getObject().getSettings() as AdmissionShopSettings;
            this.syncedPriceToggle.isOn = admissionShopSettings.synchronizedPrice;
        }

        private void updateStatusUI()
        {
            // A closed shop always shows "Closed". An open product shop shows "Out of stock"
            // first, then "No Shopkeeper", and only otherwise "Open".
            if (getObject().opened)
            {
                this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
                this.statusText.text = I18N.GetString("Open");

                var productShop = getObject() as ProductShop;
                if (productShop != null)
                {
                    if (productShop.isOutOfResources)
                    {
                        this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                        this.statusText.text = I18N.GetString("Out of stock");
                    }
                    else if (productShop.requiresShopkeeper && productShop.shopkeeper == null)
                    {
                        this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                        this.statusText.text = I18N.GetString("No Shopkeeper");
                    }
                }
            }
            else
            {
                this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                this.statusText.text = I18N.GetString("Closed");
            }
        }

        public void demolish(RectTransform buttonRectTransform)
        {
            ConfirmationBubble.launch(buttonRectTransform, () =>
            {
                // Checked when the player confirms, not when the bubble opens, so the shop's state
                // at that moment decides the outcome.
                if (getObject().canBeDestroyedByPlayer())
                {
                    CommandController.Instance.addCommand(new DestructCommand(getObject()));
                }
                else
                {
                    ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
                }
            });
        }

        public void focusCamera()
        {
            GameController.Instance.cameraController.panTo(getObject().transform.position, false);
        }
        
        public void clean()
        {
            CommandController.Instance.addCommand(new ShopCleanCommand(getObject()));
        }

        public void onEntranceFeeChanged(float entranceFee)
        {
            var admissionShop = getObject() as AdmissionShop;
            // An equal fee sends no command, so echoes from setting the input field value do not
            // queue duplicate changes.
            if(admissionShop != null && entranceFee != (admissionShop.getSettings() as AdmissionShopSettings).price)
                CommandController.Instance.addCommand(new ShopChangeEntranceFeeCommand(admissionShop, entranceFee));
        }

        public void onSyncPrice(bool on)
        {
            var admissionShop = getObject() as AdmissionShop;
            // The same equality guard applies to the sync toggle that
            // updateSynchronizedEntranceFeeUI sets.
            if(admissionShop != null && on != (admissionShop.getSettings() as AdmissionShopSettings).synchronizedPrice)
                CommandController.Instance.addCommand(new ShopChangeSynchronizeEntranceFeeCommand(admissionShop, on));
        }
    }
}
