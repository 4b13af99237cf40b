/*
 * Serializable pairing of a cursor type with its texture and click hotspot.
 */
using UnityEngine;

[System.Serializable]
public class CursorTypeConfiguration
{
    public CursorType cursorType;
    public Texture2D texture;
    public Vector2 hotspot;
}
