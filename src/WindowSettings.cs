using UnityEngine;

/// <summary>
/// Where the player last left a window and how large it was, kept in Settings under the window's
/// name. A zero position means nothing has been stored yet.
/// </summary>
public class WindowSettings : SerializedRawObject
{
    [Serialized]
    public Vector2 position;

    [Serialized]
    public Vector2 size;
}
