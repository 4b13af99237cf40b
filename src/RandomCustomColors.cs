/*
 * On Awake, picks one random colour from each non-empty slot list and applies the picks to this
 * object's hierarchy, so each instance can look different.
 */
using System;
using UnityEngine;

public class RandomCustomColors : MonoBehaviour
{
    private void Awake()
    {
        // One entry for each non-empty list, so the array has 0, 1 or 2 colours.
        int listCount = 0;
        if (this.slot0Colors.Length != 0)
        {
            listCount++;
        }
        if (this.slot1Colors.Length != 0)
        {
            listCount++;
        }
        Color[] chosenColors = new Color[listCount];
        if (this.slot0Colors.Length != 0)
        {
            chosenColors[0] = this.slot0Colors[UnityEngine.Random.Range(0, this.slot0Colors.Length)];
        }
        if (this.slot1Colors.Length != 0)
        {
            // With both lists this writes index 1. With only slot 1's list it writes index 0, the
            // only entry.
            chosenColors[listCount - 1] = this.slot1Colors[UnityEngine.Random.Range(0, this.slot1Colors.Length)];
        }
        // With no slot 0 list, the only entry is slot 1's colour, so it is applied one slot on.
        CustomColorsUtility.recursiveApply(chosenColors, base.transform, false, false, this.slot0Colors.Length == 0 ? 1 : 0);
    }

    public Color[] slot0Colors;

    public Color[] slot1Colors;
}
