/*
 * Holds the serialized list of ride fence styles and a lazily built identifier index over it.
 * Lookups go by identifier through the index or by list position. Registering replaces any style
 * with the same identifier, and both register and unregister keep the list and the index in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class RideFenceStyleContainer
{

    /// <summary>
    /// Not serialized, so after deserialization it is null and gets rebuilt from the list on first
    /// access.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, RideFenceStyle> __rideFenceStyleAssoc;

    private Dictionary<string, RideFenceStyle> rideFenceStyleAssoc
    {
        get
        {
            if (__rideFenceStyleAssoc == null)
            {
                __rideFenceStyleAssoc = new Dictionary<string, RideFenceStyle>();
                foreach (RideFenceStyle rideFenceStyle in rideFenceStyles)
                {
                    // Add throws if two listed styles share an identifier or if an identifier is
                    // null.
                    __rideFenceStyleAssoc.Add(rideFenceStyle.identifier, rideFenceStyle);
                }
            }
            return __rideFenceStyleAssoc;
        }
    }

    public List<RideFenceStyle> rideFenceStyles = new List<RideFenceStyle>();

    public ReadOnlyCollection<RideFenceStyle> getRideFenceStyles()
    {
        return rideFenceStyles.AsReadOnly();
    }

    public RideFenceStyle getRideFenceStyle(string identifier)
    {
        // A null identifier returns null instead of reaching the dictionary, which throws on a
        // null key.
        if (identifier != null && rideFenceStyleAssoc.ContainsKey(identifier))
        {
            return rideFenceStyleAssoc[identifier];
        }
        return null;
    }

    public RideFenceStyle getRideFenceStyle(int rideFenceStyleIndex)
    {
        if (rideFenceStyleIndex < 0 || rideFenceStyleIndex >= rideFenceStyles.Count)
        {
            return null;
        }
        return rideFenceStyles[rideFenceStyleIndex];
    }

    public void registerRideFenceStyle(RideFenceStyle rideFenceStyle)
    {
        if (rideFenceStyle.identifier == null)
        {
            UnityEngine.Debug.LogError("Can't register ride fence style - identifier property is null.");
            return;
        }
        // A re-registered identifier removes the old entry first, so the new style is appended at
        // the end and list positions of the styles after the old one shift down by one.
        if (rideFenceStyleAssoc.ContainsKey(rideFenceStyle.identifier))
        {
            unregisterRideFenceStyle(rideFenceStyle.identifier);
        }
        rideFenceStyles.Add(rideFenceStyle);
        rideFenceStyleAssoc.Add(rideFenceStyle.identifier, rideFenceStyle);
    }

    public void unregisterRideFenceStyle(string rideFenceStyleIdentifier)
    {
        // Throws KeyNotFoundException for an identifier that is not registered.
        unregisterRideFenceStyle(rideFenceStyleAssoc[rideFenceStyleIdentifier]);
    }

    public void unregisterRideFenceStyle(RideFenceStyle rideFenceStyle)
    {
        // RideFenceStyle has no equality override, so list removal matches the exact instance.
        rideFenceStyleAssoc.Remove(rideFenceStyle.identifier);
        rideFenceStyles.Remove(rideFenceStyle);
    }
}
