/*
 * Holds weighted hair colour gradients and draws one colour from them: getRandomColor picks an
 * entry with a chance proportional to its probability, then samples that entry's gradient at a
 * random point.
 */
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

    public Color getRandomColor(System.Random randomGenerator)
    {
        float totalProbability = 0f;
        foreach (HairStyleColor hairStyleColor in colors)
        {
            totalProbability += hairStyleColor.probability;
        }

        float value = randomGenerator.NextFloat(0f, totalProbability);
        // colors needs at least one entry because index 0 is read here, and that entry is the
        // fallback if no running sum reaches value.
        HairStyleColor chosenColor = colors[0];
        float cumulativeProbability = 0f;
        for (int j = 0; j < colors.Length; j++)
        {
            cumulativeProbability += colors[j].probability;
            if (cumulativeProbability >= value)
            {
                chosenColor = colors[j];
                break;
            }
        }

        return chosenColor.colorGradient.Evaluate(randomGenerator.NextFloat(0f, 1f));
    }
}
