/*
 * Fills itself with one DLCButton per available DLC at wake and passes their requests to show a
 * DLC description on to the shared overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DLCPanel : MonoBehaviour
    {
        [SerializeField]
        private Image background;

        [SerializeField] 
        private DLCDescriptionOverlay dlcDescriptionOverlay;


        private void Awake()
        {
            background.enabled = false;
            
            var dlcs = ScriptableSingleton<AssetManager>.Instance.availableDLCs;

            foreach ( var dlc in dlcs )
            {
                DLCButton btn = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.dlcButton);
                btn.setDLC( dlc, this );
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                btn.transform.SetParent( transform, false );
            }
        }

        /// <summary>
        /// Called by the buttons; the overlay decides whether anything changes.
        /// </summary>
        internal void showDLCInfo( DLC dlc )
        {
            dlcDescriptionOverlay.show( dlc );
        }
    }
}
