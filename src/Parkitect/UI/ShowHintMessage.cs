/*
 * Shows the hint named by messageIdentifier through HintMessages while this component is enabled,
 * and hides it when disabled.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ShowHintMessage : MonoBehaviour
    {
        public string messageIdentifier;

        private void OnEnable()
        {
            HintMessages.Instance.setVisible(this.messageIdentifier, true);
        }

        private void OnDisable()
        {
            HintMessages.Instance.setVisible(this.messageIdentifier, false);
        }
    }
}
