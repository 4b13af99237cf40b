using System;
using UnityEngine;

public class HairStyleColorPalette : MonoBehaviour
{
    [Serializable]
    public class HairStyleColor
    {
        public Gradient colorGradient;

        [Range(0f, 1f)]
        public float probability = 1f;
    }

    public bool isFashionableOnMoon = true;

    public HairStyleColor[] colors;

    /// <summary>
    /// Picks one entry with chance proportional to its probability, then samples its gradient at a
    /// random point. With weights 1, 1 and 2 the third is chosen about half the time.
    /// </summary>
    public Color getRandomColor(System.Random randomGenerator)
    {
        float num = 0f;
        foreach (HairStyleColor hairStyleColor in colors)
        {
            num += hairStyleColor.probability;
        }

        float value = randomGenerator.NextFloat(0f, num);
        // Fallback in case float rounding leaves the running sum just below the drawn value; an
        // empty colors array fails here.
        HairStyleColor hairStyleColor2 = colors[0];
        float num2 = 0f;
        for (int j = 0; j < colors.Length; j++)
        {
            num2 += colors[j].probability;
            if (num2 >= value)
            {
                hairStyleColor2 = colors[j];
                break;
            }
        }

        return hairStyleColor2.colorGradient.Evaluate(randomGenerator.NextFloat(0f, 1f));
    }
}
