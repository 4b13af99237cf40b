/*
 * Shows one hint: assigning Message stores it and fills the title and text labels with its
 * localized strings after replaceKeyTokens processes them.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class HintMessageEntry : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI text;

        private HintMessages.Message message;
        public HintMessages.Message Message
        {
            get { return message; }
            set
            {
                message = value;
                title.text = TextUtility.replaceKeyTokens(I18N.GetString(value.title));
                text.text = TextUtility.replaceKeyTokens(I18N.GetString(value.text));
            }
        }

    }
}
