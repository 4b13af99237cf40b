/*
 * One tile per DLC. It shows the banner, tints the tile and marks the install state. It opens the
 * DLC's description through the owning DLCPanel on click or, for DLCs not installed, after the
 * pointer rests on it briefly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DLCButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image bannerImage;
        [SerializeField]
        private Button button;
        [SerializeField]
        private Color notInstalledColor;
        [SerializeField]
        private Transform installedMarkerPanel;
        [SerializeField]
        private Transform oldVersionMarkerPanel;
        private DLC dlc;
        private DLCPanel dlcPanel;
        private Coroutine showDescriptionCoroutine;
        private bool isHovered;

        /// <summary>
        /// Not installed: the normal colour becomes notInstalledColor and both markers are hidden.
        /// Installed: only one marker stays, the installed one for the correct version and the
        /// old-version one otherwise.
        /// </summary>
        internal void setDLC( DLC dlc, DLCPanel dlcPanel )
        {
            this.dlc = dlc;
            this.dlcPanel = dlcPanel;
            this.bannerImage.sprite = dlc.banner;

            if (!dlc.isInstalled)
            {
                var colors = button.colors;
                colors.normalColor = notInstalledColor;
                installedMarkerPanel.gameObject.SetActive( false );
                oldVersionMarkerPanel.gameObject.SetActive( false );
                button.colors = colors;
            }
            else
            {
                if ( dlc.isCorrectVersionInstalled )
                    oldVersionMarkerPanel.gameObject.SetActive( false );
                else
                {
                    installedMarkerPanel.gameObject.SetActive( false );
                }
            }
        }

        
        /// <summary>
        /// Opens the description at once, whatever the install state.
        /// </summary>
        public void onClick()
        {
            dlcPanel.showDLCInfo( dlc );
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            isHovered = true;

            // Installed DLCs show their description only on click.
            if (dlc.isInstalled)
                return;

            // Restarting the coroutine keeps at most one pending delay per button.
            if ( showDescriptionCoroutine != null )
            {
                StopCoroutine( showDescriptionCoroutine );
                showDescriptionCoroutine = null;
            }
           
            showDescriptionCoroutine = StartCoroutine( showDescription() );
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHovered = false;
        }
        
        private IEnumerator showDescription()
        {
            // A real-time wait, so it still runs while the time scale is zero.
            yield return new WaitForSecondsRealtime( 0.6f );
            
            // If the pointer has left by the end of the wait, no description is shown.
            if(!isHovered)
                yield break;
            
            dlcPanel.showDLCInfo( dlc );
            showDescriptionCoroutine = null;
        }
    }
}
