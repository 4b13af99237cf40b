using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;

namespace Parkitect.UI
{
    public class PredefinedPicker : MonoBehaviour
    {
        public PredefinedPickEvent onValueChanged = new PredefinedPickEvent();

        /// <summary>
        /// Pick a color from a hex string.
        /// </summary>
        /// <param name="hexString">hex string (with or without '#') in rgb or rrggbb format</param>
        public void pickColor(string hexString)
        {
            Color32 c;
            // If the string does not parse, onValueChanged is not raised and the current colour
            // stays.
            if (HexColorField.HexToColor(hexString, out c))
            {
                this.onValueChanged.Invoke(c);
            }
        }
    }
}
