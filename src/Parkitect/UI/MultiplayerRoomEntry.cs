/*
 * A row in the room browser that shows one network room: name, description, password lock,
 * required DLC banners, required-mod count, player count and whether it can be joined. setObject
 * binds the row to a room, subscribes four handlers to its change events and fills the parts that
 * don't change. unbind removes those same four handlers. The update methods re-read the room
 * whenever it raises an event, join hands the room to the enclosing lobby window, and
 * triggerModsTooltip lists the required mods with missing ones in red.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MultiplayerRoomEntry : UIListPanelEntry<AbstractNetworkClient.AbstractNetworkRoom>
    {
        [SerializeField] private Image requiredDLCImageGO;
        [SerializeField] private Image lookingForPlayersIcon;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private UITooltip nameTooltip;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private UITooltip descriptionTooltip;
        [SerializeField] private TextMeshProUGUI playerCountText;
        [SerializeField] private Image lockIcon;
        [SerializeField] private RectTransform requiredContentParent;
        [SerializeField] private RectTransform modsPanel;
        [SerializeField] private TextMeshProUGUI modsCountText;
        [SerializeField] private Button joinButton;

        public override void setObject(AbstractNetworkClient.AbstractNetworkRoom room)
        {
            base.setObject(room);

            // These four subscriptions must match the four removals in unbind, otherwise the room
            // keeps calling into this row after it is unbound.
            getObject().OnNameChanged += this.updateNameUI;
            getObject().OnPlayerCountChanged += this.updatePlayerCountUI;
            getObject().OnIsOpenChanged += this.updateIsOpenUI;
            getObject().OnIsRunningChanged += this.updateIsRunningUI;

            lockIcon.gameObject.SetActive(room.hasPassword());

            // Emptiness is tested on the raw description while the censored one is shown; the
            // tooltip copies whatever ended up in the text.
            if (!string.IsNullOrEmpty(room.getDescription()))
            {
                this.descriptionText.text = room.getCensoredDescription();
                this.descriptionTooltip.text = this.descriptionText.text;
                this.descriptionText.gameObject.SetActive(true);
            }
            else
            {
                this.descriptionText.gameObject.SetActive(false);
            }

            // Each setObject call appends new banner images, so banners from an earlier call are
            // destroyed first.
            foreach (Transform child in this.requiredContentParent)
            {
                GameObject.Destroy(child.gameObject);
            }

            var requiredDlCs = room.getRequiredDLC();
            if (requiredDlCs != null)
            {
                foreach (var requiredDLC in requiredDlCs)
                {
                    var dlc = ScriptableSingleton<AssetManager>.Instance.getDLC(requiredDLC);

                    // DLC ids the asset manager returns null for are skipped and get no banner.
                    if (dlc != null)
                    {
                        var img = GameObject.Instantiate(this.requiredDLCImageGO, this.requiredContentParent, false);
                        img.sprite = dlc.bannerSmall;
                    }
                }
            }

            var requiredMods = room.getRequiredModNames();
            // A null or empty array both hide the mods panel; for example three mods give the
            // plural form "3 Mods".
            if (requiredMods != null && requiredMods.Length > 0)
            {
                this.modsPanel.gameObject.SetActive(true);

                this.modsCountText.text = I18N.GetPluralString("{0} Mod", "{0} Mods", requiredMods.Length);
            }
            else
            {
                this.modsPanel.gameObject.SetActive(false);
            }

            // Runs each event handler once so the row shows the room's current state before any
            // change event fires.
            this.updateNameUI();
            this.updatePlayerCountUI();
            this.updateIsOpenUI();
            this.updateIsRunningUI();
        }

        protected override void unbind()
        {
            base.unbind();

            getObject().OnNameChanged -= this.updateNameUI;
            getObject().OnPlayerCountChanged -= this.updatePlayerCountUI;
            getObject().OnIsOpenChanged -= this.updateIsOpenUI;
            getObject().OnIsRunningChanged -= this.updateIsRunningUI;
        }

        private void updateNameUI()
        {
            this.nameText.text = getObject().getCensoredName();
            this.nameTooltip.text = this.nameText.text;
        }

        private void updatePlayerCountUI()
        {
            // For example 3 players in a room of 8 shows "3/8".
            this.playerCountText.text = getObject().getPlayerCount() + "/" + getObject().getMaxPlayerCount();
        }

        private void updateIsOpenUI()
        {
            this.joinButton.interactable = getObject().getIsOpen();
        }

        private void updateIsRunningUI()
        {
            // The icon needs the room to be open and not yet running; an open room that is already
            // running shows no icon.
            this.lookingForPlayersIcon.gameObject.SetActive(getObject().getIsOpen() && !getObject().getIsRunning());
        }

        public void join()
        {
            // The lobby window is looked up among the parents, so this row must sit under a
            // MultiplayerLobbyWindow.
            GetComponentInParent<MultiplayerLobbyWindow>().joinRoom(getObject());
        }

        public void triggerModsTooltip()
        {
            var requiredMods = getObject().getRequiredModNames();
            var requiredModVersions = getObject().getRequiredModVersionNames();
            var requiredModIDs = getObject().getRequiredModIds();
            var requiredModVersionIDs = getObject().getRequiredModVersionIds();

            var missingModsString = string.Empty;
            var presentModsString = string.Empty;

            // The four arrays are read in parallel by index, so the id, version and version-id
            // arrays must be at least as long as the names array and in the same order.
            for (int i = 0; i < requiredMods.Length; i++)
            {
                if (ModManager.Instance.hasMod(requiredModIDs[i], requiredModVersionIDs[i]))
                {
                    presentModsString += $"\n• <indent=0.7em>{requiredMods[i]} {requiredModVersions[i]}</indent>";
                }
                else
                {
                    missingModsString += $"\n• <indent=0.7em>{requiredMods[i]} {requiredModVersions[i]}</indent>";
                }
            }

            // Missing mods come first wrapped in red; present mods follow in the default color.
            string modListString = $"<color=red>{missingModsString}</color>{presentModsString}";

            UITooltipController.Instance.showTooltip(I18N.GetString("This game requires the following mods: {0}", modListString), false, 4, null);
        }
    }
}
