using UnityEngine;

/// <summary>
/// A decoration theme: the tag buildable objects carry, its display name (translated where
/// shown), its icon and the DLC it comes with.
/// </summary>
public class ThemeContainer : ScriptableObject
{
    public string themeTag;
    public string displayName;
    public Sprite sprite;
    public DLC_ID dlcID;
}
