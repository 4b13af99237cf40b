/*
 * Serializable pairing of a display name, a TextMeshPro font asset and a shadow material.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class FontContainer
{
        public string displayName;
        public TMP_FontAsset fontAsset;
        public Material shadowMaterial;
}
