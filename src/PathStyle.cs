/*
 * Defines PathStyle, which bundles the material, handrail objects, sounds, queue sign and custom
 * colors of one style, and PathStyleContainer, which holds an ordered style list. The container
 * also keeps a dictionary by identifier, built from the list on first use. A lookup falls back to
 * the first style, and registering a style with an existing identifier replaces the old entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class PathStyle {
    public string identifier;
    public string name;
    public Material material;
    public GameObject handRailGO;
    public GameObject handRailRampGO;
    public GameObject handRailRampHalfGO;
    public PathTileMapper platformTileMapper;
    public CaldavoEvent spawnSound;
    public CaldavoEvent spawnLastSound;
    public CaldavoEvent despawnSoundEvent;
    public PathTextSign defaultQueueSignGO;
    public Color[] customColors;
    public bool spawnTilesOnPlatforms = true;
}

[Serializable]
public class PathStyleContainer {
    public List<PathStyle> pathStyles = new List<PathStyle>();

    /// <summary>
    /// The dictionary is not serialized and is rebuilt from the list on first access. Duplicate
    /// identifiers in the list make Dictionary.Add throw.
    /// </summary>
    [NonSerialized]
    Dictionary<string, PathStyle> __pathStyleAssoc;
    Dictionary<string, PathStyle> pathStyleAssoc {
        get {
            if (__pathStyleAssoc == null) {
                __pathStyleAssoc = new Dictionary<string, PathStyle>();
                foreach (PathStyle style in pathStyles)
                    __pathStyleAssoc.Add(style.identifier, style);
            }
            return __pathStyleAssoc;
        }
    }

    public ReadOnlyCollection<PathStyle> getPathStyles() {
        return pathStyles.AsReadOnly();
    }

    public PathStyle getPathStyle(string identifier) {
        if (identifier != null) {
            PathStyle result = null;
            if (pathStyleAssoc.TryGetValue(identifier, out result))
                return result;
        }
        // A null or unknown identifier returns the first style, which requires the list to be
        // non-empty.
        return pathStyles[0];
    }

    public void registerPathStyle(PathStyle pathStyle) {
        if (pathStyle.identifier == null) {
                Debug.LogError("Can't register path style - identifier property is null.");
                return;
        }
    
        // Re-registering removes the old style from both the list and the dictionary. The new
        // style is added at the end, so the list order changes.
        if (pathStyleAssoc.ContainsKey(pathStyle.identifier)) unregisterPathStyle(pathStyle.identifier);
        pathStyles.Add(pathStyle);
        pathStyleAssoc.Add(pathStyle.identifier, pathStyle);
    
    }

    public void unregisterPathStyle(string pathStyleIdentifier) {
        // The indexer throws if the identifier is not registered.
        unregisterPathStyle(pathStyleAssoc[pathStyleIdentifier]);
    }

    public void unregisterPathStyle(PathStyle pathStyle) {
        // Both stores are updated, so the list and the dictionary stay consistent.
        pathStyleAssoc.Remove(pathStyle.identifier);
        pathStyles.Remove(pathStyle);
    }
}
