/*
 * Inspector-set description of one terrain type: its textures, preview area, cliff material and
 * decorator prefabs. getName passes `name` to I18N as a lookup key.
 */
using System;
using UnityEngine;

[Serializable]
public class TerrainType {
    public string name;
    public int sortOrder;
    public Texture2D groundTexture;
    public Texture2D previewTexture;
    /// <summary>
    /// Defaults to x 0.25, y 0.5, width 0.25, height 0.25.
    /// </summary>
    public Rect previewTextureRect = new Rect(0.25f, 0.5f, 0.25f, 0.25f);
    public Material cliffMaterial;
    public GameObject[] groundDecoratorSprinkledGOs;
    public GameObject[] groundDecoratorGOs;
    public GameObject[] sideDecoratorGOs;

    public string getName() {
        return I18N.GetString(name);
    }
}
