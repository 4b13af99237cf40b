/*
 * Plain data holder pairing a text color with a background color.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class TooltipStyle
    {
        public Color textColor;
        public Color backgroundColor;
    }
}
