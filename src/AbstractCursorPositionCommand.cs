/*
 * Packs a world position into one 32-bit value and unpacks it again, so a cursor position travels
 * as a single uint. The constructor packs once and subclasses read the position back through
 * getCursorPosition. The x and z values each take 12 bits and y takes 8, all at a resolution of
 * one eighth of a unit.
 */
using System;
using UnityEngine;

/// <summary>
/// Allows to pack a Vector3 and get it unpacked. Reduces the amount of data that needs to get synced
/// over the network.
/// </summary>
[Serializable]
public abstract class AbstractCursorPositionCommand : ImmediateCommand
{
    [SerializeField]
    protected uint cursorPosition;
    
    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    public AbstractCursorPositionCommand()
    {
    }
        
    public AbstractCursorPositionCommand(Vector3 worldPosition)
    {
        this.cursorPosition = packCursorPosition(worldPosition);
    }

    protected Vector3 getCursorPosition()
    {
        return unpackCursorPosition(this.cursorPosition);
    }

    public static uint packCursorPosition(Vector3 position)
    {
        // The scale 4096/512 is 8, so x maps to (x + 6) * 8 clamped to 0..4095, covering about -6
        // to 505.9; e.g. x = 1.3 gives 58.4, rounded to 58.
        int right = Mathf.Clamp(Mathf.RoundToInt((position.x + 6.0f) * 4096f / 512f), 0, 4095);
        // The y value maps to y * 8 clamped to 0..255, so 0 to 31.875 is kept and any negative
        // height becomes 0.
        uint up = (uint)Mathf.Clamp(Mathf.RoundToInt(position.y * 256f / 32f), 0, 255);
        uint forward = (uint)Mathf.Clamp(Mathf.RoundToInt((position.z + 6.0f) * 4096f / 512f), 0, 4095);

        // The bit layout is right in bits 20-31, up in bits 12-19 and forward in bits 0-11.
        return (uint)(right << 20 | (up << 12) | forward);
    }

    public static Vector3 unpackCursorPosition(uint position)
    {
        uint right = position >> 20;
        uint up = (position >> 12) & 0xFF;
        uint forward = position & 0xFFF;

        // Dividing by 8 undoes the packing scale, so 58 gives 58 / 8 - 6 = 1.25, within 1/16 of
        // the 1.3 that was packed.
        float x = (float)right / 8f - 6f;
        float y = (float)up / 8f;
        float z = (float)forward / 8f - 6f;

        return new Vector3(x, y, z);
    }
}
