/*
 * Description content spawned by DLCDescriptionOverlay. Clicking it opens the DLC's store page,
 * and the pointer leaving it tells the overlay to hide.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DLCDescriptionPanel : MonoBehaviour, IPointerExitHandler, IPointerClickHandler
    {
        [NonSerialized]
        public DLCDescriptionOverlay overlay; 
        private DLC dlc;

        internal void setDLC( DLC dlc )
        {
            this.dlc = dlc;
        }
        
        /// <summary>
        /// Picks the store link field that matches the current store platform; any platform not
        /// listed gets the same Steam app page as Steam does.
        /// </summary>
        public void openStorePage()
        {
            if (StorePlatform.Instance.current == StorePlatform.Platform.Steam)
            {
                Utility.openURL("https://store.steampowered.com/app/" + dlc.steamAppID);
            }
            else if (StorePlatform.Instance.current == StorePlatform.Platform.GOG)
            {
                Utility.openURL(dlc.gogProductURL);
            }
            else if (StorePlatform.Instance.current == StorePlatform.Platform.Humble)
            {
                Utility.openURL(dlc.humbleProductURL);
            }
            else if (StorePlatform.Instance.current == StorePlatform.Platform.Epic)
            {
                Utility.openURL(dlc.epicProductURL);
            }
            else
            {
                Utility.openURL("https://store.steampowered.com/app/" +  dlc.steamAppID);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            openStorePage();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Relies on overlay, which DLCDescriptionOverlay.show sets when it creates this panel.
            overlay.hide();
        }
    }
}
