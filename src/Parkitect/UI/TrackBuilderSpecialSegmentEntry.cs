/*
 * Button for one special track segment in the track builder. Assigning segmentSettings shows the
 * segment's preview sprite and adds a tooltip titled with its translated display name. The
 * toggle's value handler then selects that segment in trackBuilder when switched on, and clears
 * the selection by passing null when switched off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TrackBuilderSpecialSegmentEntry : MonoBehaviour
    {
        
        private SpecialSegmentSettings __segmentSettings;

        public TrackBuilder trackBuilder { get; set; }
        public TrackBuilderToggle toggle { get; private set; }
        public TrackBuilderTooltip tooltip { get; private set; }
        public SpecialSegmentSettings segmentSettings
        {
            get => __segmentSettings;
            set
            {
                __segmentSettings = value;
                GetComponent<Image>().sprite = value.preview;

                tooltip = gameObject.AddComponent<TrackBuilderTooltip>();
                tooltip.title = I18N.GetString(value.displayName);
            }
        }

        private void Awake()
        {
            toggle = GetComponent<TrackBuilderToggle>();
        }

        public void onChangeValue(bool value)
        {
            if (value == true)
            {
                trackBuilder.changeUseSpecialSegment(segmentSettings);
            }
            else
            {
                trackBuilder.changeUseSpecialSegment(null);
            }
        }
    }
}
