/*
 * Handles a terms-of-service button by opening the workshop legal agreement page in the Steam
 * overlay; it does nothing when Steam isn't initialized.
 */
using Steamworks;
using UnityEngine;

namespace Parkitect.UI
{
    public class SteamWorkshopProviderSpecificContent : MonoBehaviour
    {
        public void onClickTermsOfService()
        {
            if (SteamManager.Initialized)
            {
                SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement",
                    EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
            }
        }
    }
}
