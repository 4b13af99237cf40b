/*
 * Implements a rounds slider ranging from about half to one and a half times the default. For
 * example, a default of 4 gives a range of 2 to 6.
 */
using UnityEngine;

public class AttractionSettingRounds : AttractionSettingNumberSlider
{
    public AttractionSettingRounds(int defaultRounds) : this(defaultRounds, I18N.GetString("Rounds"))
    {
    }

    public AttractionSettingRounds(int defaultRounds, string labelText) : base(defaultRounds,
        Mathf.Max(1, defaultRounds - Mathf.RoundToInt(defaultRounds / 2f)),
        Mathf.Max(defaultRounds + 1, defaultRounds + Mathf.RoundToInt(defaultRounds / 2f)), labelText)
    {
    }
}
