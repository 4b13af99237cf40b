/*
 * Lists devlog entries as toggles in one group and shows the selected entry's date, description
 * and either its picture or its video. Awake creates the toggles, and each toggle calls
 * setActiveEntry. setActiveEntry resets the media panels. For a video it starts a coroutine that
 * waits for the player to prepare, fits the video into its panel and plays it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Parkitect.UI
{
    public class DevlogWindow : UIWindow
    {
        [SerializeField] 
        private DevlogEntry[] devlogEntries;

        [SerializeField] 
        private RectTransform datesContent;

        [SerializeField] 
        private ToggleGroup datesToggleGroup;

        [SerializeField] 
        private RectTransform devlogDescriptionPanel;

        [SerializeField]
        private Image backgroundImage;
        
        [SerializeField]
        private TextMeshProUGUI devlogDate;
        
        [SerializeField]
        private TextMeshProUGUI devlogDescription;

        [SerializeField]
        private RectTransform devlogImagePanel;
        [SerializeField]
        private Image devlogImage;

        [SerializeField]
        private RectTransform devlogVideoPlayerPanel;
        [SerializeField]
        private RawImage devlogVideoPlayerCanvas;
        [SerializeField]
        private VideoPlayer devlogVideoPlayer;

        Coroutine playClipCoroutine;
        
        protected override void Awake()
        {
            base.Awake();
            
            // Nothing is selected yet, so the detail and media panels start hidden.
            devlogDescriptionPanel.gameObject.SetActive(false);

            devlogImagePanel.gameObject.SetActive(false);
            devlogVideoPlayerPanel.gameObject.SetActive(false);

            foreach (var devlogEntry in devlogEntries)
            {
                // With a campaign map present, entries whose scenario marker is locked get no
                // toggle; without a map, every entry is listed.
                if ( CampaignMapController.Instance != null && !CampaignMapController.Instance.campaignMap.getScenarioMarker( devlogEntry.scenarioGUID ).isUnlocked() )
                    continue;
                
                var dateEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.devlogDateEntryGO);
                dateEntry.transform.SetParent( datesContent, false );
                dateEntry.toggle.group = datesToggleGroup;
                dateEntry.setDevlogEntry( this, devlogEntry );
            }
        }

        public void setActiveEntry( DevlogEntry devlogEntry )
        {
            devlogDescriptionPanel.gameObject.SetActive(true);
            // The background image is hidden once any entry has been picked and is not shown again
            // here.
            backgroundImage.gameObject.SetActive(false);

            devlogDescription.text = devlogEntry.description;
            devlogDate.text = devlogEntry.date;

            // Stops an earlier clip's coroutine so it can't set the texture or start playing after
            // this switch.
            if(playClipCoroutine != null)
                StopCoroutine( playClipCoroutine );
            
            devlogImagePanel.gameObject.SetActive(false);
            devlogVideoPlayerPanel.gameObject.SetActive(false);
            
            // A picture wins when both are set; with neither, both media panels stay hidden.
            if ( devlogEntry.picture != null )
            {
                devlogImagePanel.gameObject.SetActive(true);
                
                devlogImage.sprite = devlogEntry.picture;
                devlogImage.preserveAspect = true;
            }
            else if ( devlogEntry.videoClip != null )
            {              
                devlogVideoPlayerPanel.gameObject.SetActive(true);
                
                playClipCoroutine = StartCoroutine( playClip( devlogEntry.videoClip ) );
            }
        }

        private IEnumerator playClip( VideoClip videoClip )
        {
            devlogVideoPlayer.clip = videoClip;
            // Prepare is asynchronous, and the player's texture exists only once isPrepared is
            // true.
            devlogVideoPlayer.Prepare();

            while(!devlogVideoPlayer.isPrepared)
                yield return null;
            
            devlogVideoPlayerCanvas.texture = devlogVideoPlayer.texture;
            // Native size is the video's pixel size, which is shrunk below to fit the panel.
            devlogVideoPlayerCanvas.SetNativeSize();

            // The scale is the smaller of the width and height ratios, never above 1, so the
            // aspect ratio is kept. Example: a 1920 by 1080 video in a 960 by 720 panel gets 0.5
            // and becomes 960 by 540.
            float scale = 1.0f;
            if( devlogVideoPlayerCanvas.rectTransform.sizeDelta.x > devlogVideoPlayerPanel.sizeDelta.x ) 
                scale = Mathf.Min( scale, devlogVideoPlayerPanel.sizeDelta.x / devlogVideoPlayerCanvas.rectTransform.sizeDelta.x );
            
            if( devlogVideoPlayerCanvas.rectTransform.sizeDelta.y > devlogVideoPlayerPanel.sizeDelta.y )
                scale = Mathf.Min( scale, devlogVideoPlayerPanel.sizeDelta.y / devlogVideoPlayerCanvas.rectTransform.sizeDelta.y );
            
            devlogVideoPlayerCanvas.rectTransform.sizeDelta *= scale;

            devlogVideoPlayer.Play();
        }
    }
}
