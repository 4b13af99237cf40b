/*
 * Builds a rich-text tooltip on pointer enter and hides it on exit. The tooltip has the translated
 * title in bold, then the translated description after a blank line if there is one, then any
 * cannot-build reasons as red bullet lines after another blank line. cantBuildReasons is filled at
 * runtime, for example by TrackBuilderToggle.setAvailability, and is not serialized; extractString
 * yields only title and description.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Text;
using System.Collections.Generic;

namespace Parkitect.UI
{
    public class TrackBuilderTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IExtractString
    {
        public string title;

        [TextArea] public string description;

        [System.NonSerialized]
        public List<string> cantBuildReasons;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The builder is reused across hovers, so it is emptied first.
            stringBuilder.Length = 0;
            stringBuilder.Append("<b>").Append(I18N.GetString(title)).Append("</b>");

            if (!string.IsNullOrEmpty(description))
            {
                stringBuilder.Append("\n\n").Append(I18N.GetString(description));
            }

            if (cantBuildReasons != null && cantBuildReasons.Count > 0)
            {
                stringBuilder.Append("\n");

                foreach (string reason in cantBuildReasons)
                {
                    stringBuilder.Append("\n").Append("<color=red>• ").Append(reason).Append("</color>");
                }
            }

            UITooltipController.Instance.showTooltip(stringBuilder.ToString());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UITooltipController.Instance.hideTooltip();
        }

        private StringBuilder stringBuilder = new StringBuilder();

        public IEnumerable<object> extractString()
        {
            yield return title;
            yield return description;
        }
    }
}
