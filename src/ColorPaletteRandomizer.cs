/*
 * Builds a random palette in CIELAB space and pushes it to a palette button. onRandomizeColors
 * sizes the palette from paletteButton.length, asks generateRandomColor for each slot and passes
 * every accepted color back in, so each new pick is compared against the earlier ones. The
 * finished Color array goes to paletteButton.updateColors first and is then raised through
 * OnColorsRandomized.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorPaletteRandomizer : MonoBehaviour {
    public Parkitect.UI.ColorPickerButton paletteButton;

    public delegate void OnColorsRandomizedHandler(Color[] paletteColors);
    public event OnColorsRandomizedHandler OnColorsRandomized;

    //range for generated colors
    const float lightnessLower = 30;
    const float lightnessUpper = 100;
    const float greenRedLower = -128;
    const float greenRedUpper = 127;
    const float blueYellowLower = -128;
    const float blueYellowUpper = 127;

    /// <summary>
    /// minimumDistance is the smallest Lab distance allowed between two palette colors; minABSumAbs
    /// demands |a|+|b| of at least 60, which keeps near-grey candidates out.
    /// </summary>
    const float minimumDistance = 30;
    const float minABSumAbs = 60;

    public void onRandomizeColors() {
        List<LABColor> colors = new List<LABColor>();
        Color[] newPaletteColors = new Color[paletteButton.length];

        for (int i = 0; i < newPaletteColors.Length; i++) {
            LABColor color = generateRandomColor(colors);
            colors.Add(color);
            newPaletteColors[i] = color.ToColor();
        }

        paletteButton.updateColors(newPaletteColors);

        if (OnColorsRandomized != null) {
            OnColorsRandomized(newPaletteColors);
        }

    }

    /// <summary>
    /// Two nested do-while loops, each with counter 100 tested by "counter-- &gt; 0", so each body
    /// runs at most 101 times. The inner loop draws random RGB colors until one passes the
    /// lightness and saturation bounds, keeping the last draw if none does. The outer loop accepts
    /// a candidate once it is at least minimumDistance from every color in otherColors. If all 101
    /// outer rounds fail, the last candidate is returned anyway, so a color is always produced.
    /// </summary>
    private LABColor generateRandomColor(List<LABColor> otherColors)
    {
        const int MAX_ATTEMPTS = 100;

        int colorsLeft = MAX_ATTEMPTS;
        LABColor colorLAB;
        do
        {
            int attemptsLeft = MAX_ATTEMPTS;
            do
            {
                colorLAB = LABColor.FromColor(new Color(Random.Range(0, 1f), Random.Range(0, 1f), Random.Range(0, 1f)));
                if (colorLAB.l >= lightnessLower && colorLAB.l <= lightnessUpper &&
                    colorLAB.a >= greenRedLower && colorLAB.a <= greenRedUpper &&
                    colorLAB.b >= blueYellowLower && colorLAB.b <= blueYellowUpper &&
                    Mathf.Abs(colorLAB.a) + Mathf.Abs(colorLAB.b) >= minABSumAbs)
                {
                    break;
                }
            } while (attemptsLeft-- > 0);

            bool isTooSimilar = false;
            // With an empty list (the first slot) this loop does nothing and the first candidate
            // is accepted.
            foreach (LABColor otherColor in otherColors)
            {
                float distance = LABColor.Distance(otherColor, colorLAB);
                if (distance < minimumDistance)
                {
                    isTooSimilar = true;
                    break;
                }
            }

            if (!isTooSimilar)
                return colorLAB;
        } while (colorsLeft-- > 0);

        return colorLAB;
    }
}
