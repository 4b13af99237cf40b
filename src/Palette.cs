/*
 * Holds a set of colors and picks one uniformly at random, using Unity's generator or a supplied
 * one.
 */
using UnityEngine;

public class Palette : ScriptableObject
{
    [ColorUsage(false, true)]
    public Color[] colors;

    public Color getRandomColor()
    {
        return colors[Random.Range(0, colors.Length)];
    }

    public Color getRandomColor(System.Random randomGenerator)
    {
        return colors[randomGenerator.Next(0, colors.Length)];
    }
}
