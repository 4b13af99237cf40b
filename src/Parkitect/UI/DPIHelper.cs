/*
 * Limits a requested UI scale so the fixed 954 by 698 size, once scaled, still fits on the screen.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public static class DPIHelper
    {
        public static float scaleDPI(float dpiScaleFactor)
        {
            Vector2 resolution = new Vector2(Screen.width, Screen.height);
            Vector2 maxDPI = new Vector2(954.0f, 698.0f);

            // Example: at 1920 by 1080 the ratios are about 2.01 and 1.55, so a request of 2
            // returns 1.55.
            float maxMultiplier = Mathf.Min(resolution.x / maxDPI.x, resolution.y / maxDPI.y);
            return Mathf.Min(dpiScaleFactor, maxMultiplier);
        }
    }
}
