using System;
using UnityEngine;

/// <summary>
/// On Awake, picks one random colour from each non-empty list and applies the result down the
/// hierarchy.
/// </summary>
public class RandomCustomColors : MonoBehaviour
{
    private void Awake()
    {
        int num = 0;
        if (this.slot0Colors.Length != 0)
        {
            num++;
        }
        if (this.slot1Colors.Length != 0)
        {
            num++;
        }
        // One entry is created per non-empty slot list.
        Color[] array = new Color[num];
        if (this.slot0Colors.Length != 0)
        {
            array[0] = this.slot0Colors[UnityEngine.Random.Range(0, this.slot0Colors.Length)];
        }
        if (this.slot1Colors.Length != 0)
        {
            array[num - 1] = this.slot1Colors[UnityEngine.Random.Range(0, this.slot1Colors.Length)];
        }
        // With no slot 0 list, the only entry is slot 1's colour, so it is applied one slot on.
        CustomColorsUtility.recursiveApply(array, base.transform, false, false, this.slot0Colors.Length == 0 ? 1 : 0);
    }

    public Color[] slot0Colors;

    public Color[] slot1Colors;
}
