/*
 * Serialized raw object holding an array of Unity colors in its colors field.
 */
using UnityEngine;

public class SerializedColorPalette : SerializedRawObject
{
    [Serialized]
    public Color[] colors;
}
