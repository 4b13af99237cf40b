/*
 * Serialized asset holding an array of preview textures, reached through its singleton base.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BakedPreviewsManager : ScriptableSingleton<BakedPreviewsManager>
{
    public Texture[] bakedPreviews;
}
