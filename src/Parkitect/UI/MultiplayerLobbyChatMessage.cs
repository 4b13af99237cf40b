/*
 * Exposes a single TextMeshPro text field for other code to fill.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class MultiplayerLobbyChatMessage : MonoBehaviour
    {
        public TextMeshProUGUI text;
    }
}
