/*
 * Drives the advertising tab. Dropdowns choose a campaign type, runtime and medium; the chosen
 * type is instantiated into selectedCampaign and configured from the dropdowns, and picker mouse
 * tools let the player click a shop or attraction as its target. Starting queues a start command,
 * then swaps in a fresh instance of the same type that keeps the target, so the form stays filled.
 * The running and ended lists are rebuilt whenever the campaign runner reports a start or an end.
 * The start button and tooltip are re-evaluated after every selection and every money change.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CampaignTab : MonoBehaviour
    {
        public TMP_Dropdown campaignDropdown;
        public TMP_Dropdown runtimeDropdown;
        public TMP_Dropdown mediaDropdown;
        public TextMeshProUGUI costsLabel;
        public Button shopSelectButton;
        public Button attractionSelectButton;
        public Button startButton;
        public TextMeshProUGUI advertisingForLabel;
        public UITooltip tooltip;
        public RectTransform runningCampaignsHolder;
        public RectTransform endedCampaignsHolder;

        /// <summary>
        /// The campaign being configured, always a new instance per type selection and never one
        /// from the runner's list. It is null until onCampaignSelected first runs in Awake.
        /// </summary>
        private AdvertisingCampaign selectedCampaign;

        private AdvertisablePickerTool<Shop> shopPickerTool;
        private AdvertisablePickerTool<ProductShop> productShopPickerTool;
        private AttractionPickerTool attractionPickerTool;

        /// <summary>
        /// Set per campaign type: it is true for voucher campaigns, whose shop target is picked
        /// with the ProductShop tool instead of the Shop tool.
        /// </summary>
        private bool shopPickerFiltersByProductShop = false;

        private void Awake()
        {
            //campaign
            mediaDropdown.AddOptions(new List<string>(MediaAdvertisingCampaign.humanReadableMedia.Select(a => a.Key)));
            // Runs before any campaign exists, so updateSelectedMedium returns early and
            // updateLabels writes "-" to both labels. The medium is applied later, when
            // onCampaignSelected calls updateSelectedMedium.
            onMediumSelected(0);

            
            //campaign types / what to advertise
            campaignDropdown.AddOptions(new List<string>(GameController.Instance.park.campaignRunner.advertisingCampaigns.Where(a => a.isAvailable()).Select(a => a.getName())));
            //trigger update of shown advertising types
            onCampaignSelected(0);
                
            // Runs after onCampaignSelected(0), which already set the tooltip state through
            // updateLabels. The tooltip therefore starts disabled until the next selection or
            // money change re-evaluates it.
            tooltip.enabled = false;
            refreshCampaignLists();
        }

        private void OnEnable()
        {
            // Each subscription is removed in OnDisable, so a hidden tab neither rebuilds its
            // lists nor reacts to money changes.
            GameController.Instance.park.campaignRunner.OnCampaignStart += refreshCampaignLists;
            GameController.Instance.park.campaignRunner.OnCampaignEnd += refreshCampaignLists;
            EventManager.Instance.OnMoneyChanged += updateStartButtonAndTooltip;
        }

        private void OnDisable()
        {
            GameController.Instance.park.campaignRunner.OnCampaignStart -= refreshCampaignLists;
            GameController.Instance.park.campaignRunner.OnCampaignEnd -= refreshCampaignLists;
            EventManager.Instance.OnMoneyChanged -= updateStartButtonAndTooltip;
            
            // Deactivates any picker tool still active, so clicks in the world no longer assign
            // targets once the tab is hidden.
            GameController.Instance.removeMouseTool(shopPickerTool);
            GameController.Instance.removeMouseTool(productShopPickerTool);
            GameController.Instance.removeMouseTool(attractionPickerTool);
        }

        /// <summary>
        /// The optional parameter lets this method serve as the OnCampaignStart and OnCampaignEnd
        /// handler and also be called without arguments; its value is never read. Both lists are
        /// rebuilt from scratch rather than updated row by row.
        /// </summary>
        private void refreshCampaignLists(AbstractCampaign c = null)
        {
            // Destroy takes effect at the end of the frame, so old rows briefly coexist with the
            // newly instantiated ones.
            foreach (Transform transform in runningCampaignsHolder.transform)
                Destroy(transform.gameObject);
            foreach (Transform transform in endedCampaignsHolder.transform)
                Destroy(transform.gameObject);
            
            // OfType skips campaigns held by the runner that are not advertising campaigns.
            foreach (AdvertisingCampaign advertisingCampaign in GameController.Instance.park.campaignRunner.runningCampaigns.OfType<AdvertisingCampaign>())
            {
                if (!advertisingCampaign.isFullySetUp())
                    //don't show incomplete ones
                    continue;
                // Each row keeps its own reference to the campaign and updates its time text from
                // it every frame.
                CampaignEntry campaignEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.campaignEntryGO);
                campaignEntry.setCampaign(advertisingCampaign);
                // Passing false for worldPositionStays keeps the prefab's local layout under the
                // holder.
                campaignEntry.transform.SetParent(runningCampaignsHolder.transform, false);
            }
            
            foreach (AdvertisingCampaign advertisingCampaign in GameController.Instance.park.campaignRunner.endedCampaigns.OfType<AdvertisingCampaign>())
            {
                if (!advertisingCampaign.isFullySetUp())
                    //don't show incomplete ones
                    continue;
                CampaignEntry campaignEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.campaignEntryGO);
                campaignEntry.setCampaign(advertisingCampaign);
                campaignEntry.transform.SetParent(endedCampaignsHolder.transform, false);
            }
        }

        /// <summary>
        /// Picker tools are ticked from here rather than by themselves. Each tick returns
        /// immediately unless its tool is the active mouse tool.
        /// </summary>
        void Update()
        {
            if (shopPickerTool != null)
                shopPickerTool.tick();
            if (productShopPickerTool != null)
                productShopPickerTool.tick();
            if (attractionPickerTool != null)
                attractionPickerTool.tick();
        }

        /// <summary>
        /// Called by the campaign dropdown and once from Awake. Index i maps to the i-th available
        /// campaign; with types A, B and C where only B is unavailable, index 1 gives C. ElementAt
        /// throws if the index is beyond the available list, so at least one campaign must be
        /// available when Awake runs.
        /// </summary>
        public void onCampaignSelected(int index)
        {
            // Any picker from the previous type is closed and all target controls are hidden. The
            // switch below re-shows only the controls the new type needs.
            GameController.Instance.removeMouseTool(shopPickerTool);
            GameController.Instance.removeMouseTool(productShopPickerTool);
            GameController.Instance.removeMouseTool(attractionPickerTool);

            attractionSelectButton.gameObject.SetActive(false);
            shopSelectButton.gameObject.SetActive(false);
            mediaDropdown.gameObject.SetActive(false);
            
            // The dropdown options only list available campaigns, so the index is applied to that
            // same filtered list.
            selectedCampaign = (AdvertisingCampaign) System.Activator.CreateInstance(GameController.Instance.park.campaignRunner.advertisingCampaigns.Where(a => a.isAvailable()).ElementAt(index).GetType());

            // Copies the currently selected medium onto the new instance; this does nothing for
            // non-media types.
            updateSelectedMedium();
            
            //show runtimes
            runtimeDropdown.ClearOptions();
            runtimeDropdown.AddOptions(selectedCampaign.getRuntimes().Select(r=>TextUtility.formatTimespan(r)).ToList());
            // Resets to the first runtime and applies it directly through onRuntimeSelected, so
            // the new instance gets a runtime.
            runtimeDropdown.value = 0;
            onRuntimeSelected(0);

            //show advertising target
            switch (selectedCampaign.getAdvertisableType())
            {
                // Park campaigns need no picking, so the target is set at once.
                case AdvertisingCampaign.Advertisable.PARK:
                    selectedCampaign.setAdvertisable(GameController.Instance.park);
                    break;
                // Attraction and shop targets stay unset until the player picks one with the
                // matching tool.
                case AdvertisingCampaign.Advertisable.ATTRACTION:
                    attractionSelectButton.gameObject.SetActive(true);
                    break;
                case AdvertisingCampaign.Advertisable.SHOP:
                    shopSelectButton.gameObject.SetActive(true);
                    shopPickerFiltersByProductShop = (selectedCampaign is VoucherAdvertisingCampaign);
                    break;
            }

            //toggle media drop down
            if (selectedCampaign is MediaAdvertisingCampaign)
                mediaDropdown.gameObject.SetActive(true);

            updateLabels();
        }

        /// <summary>
        /// The index is ignored, because updateSelectedRuntime reads the dropdown's value instead.
        /// </summary>
        public void onRuntimeSelected(int index)
        {
            updateSelectedRuntime();
            updateLabels();
        }

        /// <summary>
        /// Reads the runtime from the dropdown rather than from a parameter, so it can re-apply the
        /// current choice after onStart replaces the instance or after a new target is picked.
        /// Dropdown index i matches getRuntimes()[i] because the options were built from that list
        /// in order.
        /// </summary>
        private void updateSelectedRuntime()
        {
            if (selectedCampaign == null)
                return;
            selectedCampaign.setRunTime(selectedCampaign.getRuntimes()[runtimeDropdown.value]);
        }

        public void onMediumSelected(int index)
        {
            updateSelectedMedium();
            updateLabels();
        }
        /// <summary>
        /// Applies the medium shown in the dropdown. The order of humanReadableMedia matches the
        /// dropdown options, because Awake added them in that same order.
        /// </summary>
        private void updateSelectedMedium()
        {
            if (selectedCampaign == null || !(selectedCampaign is MediaAdvertisingCampaign))
                return;
            (selectedCampaign as MediaAdvertisingCampaign).setMedium(MediaAdvertisingCampaign.humanReadableMedia[mediaDropdown.value].Value);
        }

        /// <summary>
        /// Cost appears only for a fully set-up campaign. The target label uses the same naming
        /// call as CampaignEntry, so list rows and this label agree. The method always ends by
        /// re-evaluating the start button.
        /// </summary>
        public void updateLabels()
        {
            if (selectedCampaign == null)
            {
                costsLabel.text = "-";
                advertisingForLabel.text = "-";
                return;
            }

            if (selectedCampaign.isFullySetUp())
                costsLabel.text = TextUtility.formatMoney(selectedCampaign.getCost());
            else
                costsLabel.text = "-";

            if (selectedCampaign.advertisable != null)
            {
                advertisingForLabel.text = selectedCampaign.advertisable.getAdvertisedObjectName(!(selectedCampaign is ShopVoucherCampaign));
            }
            else
                advertisingForLabel.text = "-";

            updateStartButtonAndTooltip();
        }

        /// <summary>
        /// The unused money argument lets this method subscribe directly to OnMoneyChanged. The
        /// later check overwrites the tooltip text, so when a campaign already exists and money is
        /// also short, only the money message is shown. For example, a campaign that is fully set
        /// up, has no existing campaign for its target and is affordable gets an interactable
        /// button and a disabled tooltip. A campaign that is not fully set up gets a disabled
        /// button and an enabled tooltip.
        /// </summary>
        private void updateStartButtonAndTooltip(double newmoney = 0)
        {
            bool startAllowed = selectedCampaign.isFullySetUp();
            
            //tooltip is shown if the campaign is not yet fully set up or if it is generally not allowed to start this campaign
            //this is the case if the player already has a campaign running for the selected object
            tooltip.text = "";
            bool showTooltip = false;
            if (campaignForAdvertisableExists(selectedCampaign))
            {
                showTooltip = true;
                tooltip.text = I18N.GetString("You already have a campaign for {0}",selectedCampaign.advertisable.getAdvertisedObjectName(!(selectedCampaign is VoucherAdvertisingCampaign)));
            }

            if (!GameController.Instance.park.parkInfo.mayDoPurchase(this.selectedCampaign.getCost()))
            {
                showTooltip = true;
                tooltip.text = GlobalStrings.NOT_ENOUGH_MONEY;
            }

            startButton.interactable = startAllowed && !showTooltip;
            tooltip.enabled = !startAllowed || showTooltip;
        }

        /// <summary>
        /// Scans only running campaigns. A match is either a running advertising campaign whose
        /// target the candidate also advertises, or a running shop advertisement campaign whose
        /// target matches through isAdvertisementForPrefab.
        /// </summary>
        private bool campaignForAdvertisableExists(AdvertisingCampaign campaign)
        {
            foreach (AbstractCampaign cmp in GameController.Instance.park.campaignRunner.runningCampaigns)
            {
                var advertisingCampaign = cmp as AdvertisingCampaign;
                if (advertisingCampaign != null && campaign.isAdvertisementFor(advertisingCampaign.advertisable))
                    return true;
                if (cmp is ShopAdvertisementCampaign && campaign.isAdvertisementForPrefab(advertisingCampaign.advertisable))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// canStartCampaign gates the whole start; if it refuses, only the button and labels are
        /// refreshed.
        /// </summary>
        public void onStart()
        {
            if (GameController.Instance.park.campaignRunner.canStartCampaign(selectedCampaign))
            {
                //keep reference to selected advertisable, otherwise it would be lost on recreation and user would have to re-select
                IAdvertisable adv = selectedCampaign.advertisable;
                // The command receives this instance, so the tab must stop editing it; the next
                // lines replace it.
                CommandController.Instance.addCommand(new AdvertisementCampaignStartCommand(selectedCampaign));
                
                //recreate selected campaign, as we cannot start multiple of the same one at once.
                selectedCampaign = (AdvertisingCampaign)System.Activator.CreateInstance(selectedCampaign.GetType());
                // Restores the target on the fresh instance. Medium and runtime are then re-read
                // from the dropdowns, which still show the previous choices.
                selectedCampaign.setAdvertisable(adv);

                updateSelectedMedium();
                updateSelectedRuntime();
            }

            //also update start button, as money suddenly changed, ouch!
            updateStartButtonAndTooltip();
            updateLabels();
        }

        /// <summary>
        /// Voucher campaigns use a separate picker typed to ProductShop. Each tool is created and
        /// subscribed once, then reused. Pressing the button again while its tool is active closes
        /// the tool, so the button acts as a toggle.
        /// </summary>
        public void onStartSelectingShop()
        {
            if (shopPickerFiltersByProductShop)
            {
                if (productShopPickerTool == null)
                {
                    productShopPickerTool = new AdvertisablePickerTool<ProductShop>();
                    productShopPickerTool.OnAdvertisablePicked += onAdvertisableSelected;
                }

                if (!GameController.Instance.isActiveMouseTool(productShopPickerTool))
                    GameController.Instance.enableMouseTool(productShopPickerTool);
                else
                    GameController.Instance.removeMouseTool(productShopPickerTool);
            }
            else
            {
                if (shopPickerTool == null)
                {
                    shopPickerTool = new AdvertisablePickerTool<Shop>();
                    shopPickerTool.OnAdvertisablePicked += onAdvertisableSelected;
                }

                if (!GameController.Instance.isActiveMouseTool(shopPickerTool))
                    GameController.Instance.enableMouseTool(shopPickerTool);
                else
                    GameController.Instance.removeMouseTool(shopPickerTool);
            }
        }

        /// <summary>
        /// Uses the same lazy creation and toggle behaviour as the shop picker, with the
        /// attraction-specific tool.
        /// </summary>
        public void onStartSelectingAttraction()
        {
            if (attractionPickerTool == null)
            {
                attractionPickerTool = new AttractionPickerTool();
                attractionPickerTool.OnAdvertisablePicked += onAdvertisableSelected;
            }

            if (!GameController.Instance.isActiveMouseTool(attractionPickerTool))
                GameController.Instance.enableMouseTool(attractionPickerTool);
            else
                GameController.Instance.removeMouseTool(attractionPickerTool);
        }

        /// <summary>
        /// The target is set first, then medium and runtime are re-applied and labels refreshed, so
        /// the cost and start checks see the complete campaign. The picker tools are closed
        /// afterwards, so each pick ends picking.
        /// </summary>
        private void onAdvertisableSelected(IAdvertisable advertisable)
        {
            if (selectedCampaign == null)
                return;
                
            selectedCampaign.setAdvertisable(advertisable);
            updateSelectedMedium();
            updateSelectedRuntime();
            updateLabels();

            //always remove all picker tools
            if (shopPickerFiltersByProductShop)
                GameController.Instance.removeMouseTool(productShopPickerTool);
            else
                GameController.Instance.removeMouseTool(shopPickerTool);
            GameController.Instance.removeMouseTool(attractionPickerTool);
        }
    }

    /// <summary>
    /// While active, this mouse tool turns a left click on a world object into an IAdvertisable and
    /// raises OnAdvertisablePicked. T selects which component on or above the clicked object is
    /// looked up.
    /// </summary>
    internal class AdvertisablePickerTool<T> : AbstractMouseTool
    {
        public delegate void OnAdvertisablePickedHandler(IAdvertisable pickedShop);

        public event OnAdvertisablePickedHandler OnAdvertisablePicked;

        /// <summary>
        /// The owner must call this every frame, as CampaignTab.Update does. Clicks over UI
        /// elements are ignored, so pressing tab buttons never picks anything. The hit object's
        /// hierarchy is searched upward for a T, which extractAdvertisable converts; a null result
        /// raises nothing.
        /// </summary>
        public void tick()
        {
            if (!GameController.Instance.isActiveMouseTool(this) || UIUtility.isMouseOverUIElement())
                return;

            if (Input.GetMouseButtonDown(0))
            {
                Utility.ObjectBelowMouseInfo hitInfo = Utility.getObjectBelowMouse<SerializedMonoBehaviour>();
                if (hitInfo.hitObject != null)
                {
                    var shop = extractAdvertisable(hitInfo.hitObject.gameObject.GetComponentInParent<T>());
                    if (shop != null && OnAdvertisablePicked != null)
                        OnAdvertisablePicked(shop);
                }
            }
        }

        /// <summary>
        /// The default conversion is a plain cast, so a T that does not implement IAdvertisable
        /// yields null and no event.
        /// </summary>
        protected virtual IAdvertisable extractAdvertisable(T pickedObject)
        {
            //pickedObject is of the type T, however we support picking anything that has a GameObject as a parent which is IAdvertisable
            return pickedObject as IAdvertisable;
        }

        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();
            CursorManager.Instance.setCursorType(CursorType.COLOR_PICKING);
        }
        /// <summary>
        /// Resets the cursor only if it is still the picking cursor, leaving any cursor set
        /// meanwhile by something else untouched.
        /// </summary>
        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            if (CursorManager.Instance.cursorType == CursorType.COLOR_PICKING)
                CursorManager.Instance.setCursorType(CursorType.DEFAULT);
        }

        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }
    }
    
    /// <summary>
    /// In this attraction variant, T is SerializedMonoBehaviour, so any serialized object can be
    /// hit; the override then maps it to an attraction.
    /// </summary>
    class AttractionPickerTool : AdvertisablePickerTool<SerializedMonoBehaviour>
    {

        /// <summary>
        /// Tries in order: an Attraction on or above the hit object, then a PathToAttraction
        /// through its station controller, then an Exit through its attraction field. Anything else
        /// gives null, which tick ignores.
        /// </summary>
        protected override IAdvertisable extractAdvertisable(SerializedMonoBehaviour pickedObject)
        {
            Attraction attraction = pickedObject.gameObject.GetComponentInParent<Attraction>();

            if (attraction != null)
                return attraction;
            
            //pathtoattraction peak or exit peak
            if (pickedObject is PathToAttraction)
            {
                // The null-conditional yields null instead of throwing when there is no station
                // controller.
                return (pickedObject as PathToAttraction).getStationController()?.getAttraction();
            } 
            else if (pickedObject is Exit)
            {
                return (pickedObject as Exit).attraction;
            }
            
            //not an attraction
            return null;
        }
    }
}
