/*
 * Serializable record pairing a display name and identifier with a lookup texture.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorCorrectionFilter {
    public string name;
    public string identifier;
    public Texture2D lut;
}
