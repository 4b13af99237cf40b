/*
 * Panel with a header, a divider line and body text. Setting the title to null hides the header
 * and the line; any other value shows both.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ParkStatsPanel : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI header;
        [SerializeField]
        private TMPro.TextMeshProUGUI content;
        [SerializeField]
        private RectTransform line;

        public string title
        {
            get { return this.header.text; }
            set
            {
                // Only null hides them; an empty string still shows them.
                this.line.gameObject.SetActive(value != null);
                this.header.gameObject.SetActive(value != null);
                this.header.text = value;
            }
        }

        public string text
        {
            get { return this.content.text; }
            set { this.content.text = value; }
        }
    }
}
