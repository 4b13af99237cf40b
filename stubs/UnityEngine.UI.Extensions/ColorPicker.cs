// Stand-in for the UI extensions library's colour picker: the picker keeps its colour and tells listeners of changes,
// and the hex field parses colour strings. Nothing is drawn.
using System.Globalization;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions.ColorPicker
{
    public class ColorChangedEvent : UnityEvent<Color> { }

    public class ColorPickerControl : MonoBehaviour
    {
        public ColorChangedEvent onValueChanged = new ColorChangedEvent();
        private Color currentColor = Color.white;

        // Setting the colour tells the listeners when it differs from the current one.
        public Color CurrentColor
        {
            get { return currentColor; }
            set
            {
                if (currentColor == value)
                    return;
                currentColor = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class HexColorField : MonoBehaviour
    {
        // Reads "rgb", "rgba", "rrggbb" or "rrggbbaa", with or without a leading '#'.
        public static bool HexToColor(string hex, out Color32 color)
        {
            color = new Color32(0, 0, 0, 255);
            if (hex == null)
                return false;
            hex = hex.Trim().TrimStart('#');
            bool shortForm = hex.Length == 3 || hex.Length == 4;
            if (!shortForm && hex.Length != 6 && hex.Length != 8)
                return false;
            int w = shortForm ? 1 : 2;
            byte[] c = { 0, 0, 0, 255 };
            for (int i = 0; i < hex.Length / w; i++)
            {
                if (!int.TryParse(hex.Substring(i * w, w), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int v))
                    return false;
                c[i] = (byte)(shortForm ? v * 17 : v);
            }
            color = new Color32(c[0], c[1], c[2], c[3]);
            return true;
        }
    }
}
