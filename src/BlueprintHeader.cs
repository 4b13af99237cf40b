/*
 * Serialized header of a blueprint that records which object types it contains, split into tracked
 * rides, flat rides, deco, shops and utilities, plus ratings and cost figures. As objects are
 * added, each registers its reference name once in its category list and each attraction adds a
 * set of ratings. When loading, tryDeserialize opens a file or byte array and returns the
 * deserializer only if its first object is a BlueprintHeader with a version from 0 to 55. EIN
 * holds one excitement, intensity and nausea triple.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlueprintHeader : FileHeader {

    [Serialized] private List<string> types = new List<string>();
    [Serialized] private List<string> trackedRideTypes = new List<string>();
    [Serialized] private List<string> flatRideTypes = new List<string>();
    [Serialized] private List<string> decoTypes = new List<string>();
    [Serialized] private List<string> shopTypes = new List<string>();
    [Serialized] private List<string> utilityTypes = new List<string>();
    [Serialized] public List<EIN> eins = new List<EIN>();
    [Serialized] public float approximateCost;
    [Serialized] public float approximateCostWithoutDeco;
    [Serialized] public string manufacturerName;

    /// <summary>
    /// Not serialized; lets BlueprintFile.getDescription scan an older file for ratings at most
    /// once per header instance.
    /// </summary>
    public bool hasReadEINs = false;

    /// <summary>
    /// Cache for getAllTypes, built on the first request.
    /// </summary>
    private IList<string> allTypes;

    public static SavegameDeserializer tryDeserialize(string filePath) {
        SavegameDeserializer deserializer = null;
        // Constructor failures are logged and turned into null, so callers check for null and
        // dispose any deserializer they receive.
        try {
            deserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
        }
        catch(System.Exception e) {
            Debug.LogWarning("Failed instantiating deserializer for " + filePath + ": " + e);
            return null;
        }

        if(readHeader(deserializer) == null) {
            return null;
        }

        return deserializer;
    }

    public static SavegameDeserializer tryDeserialize(byte[] bytes) {
        SavegameDeserializer deserializer = null;
        try {
            deserializer = new SavegameDeserializer(bytes, new SerializationContext(SerializationContext.Context.Blueprint));
        }
        catch(System.Exception e) {
            Debug.LogWarning("Failed instantiating deserializer for given bytes: " + e);
            return null;
        }

        if(readHeader(deserializer) == null) {
            return null;
        }

        return deserializer;
    }

    private static BlueprintHeader readHeader(SavegameDeserializer savegameDeserializer) {
        ISerialized serialized = null;
        // Only the first object of the stream is taken; the loop breaks right after it.
        foreach(ISerialized s in savegameDeserializer.loadNextObject()) {
            serialized = s;
            break;
        }

        BlueprintHeader header = serialized as BlueprintHeader;

        // Rejects non-header objects and versions outside 0 to 55, so a file at version 56 is
        // refused.
        if(header == null || header.savegameVersion < 0 || header.savegameVersion > 55) {
            return null;
        }

        return header;
    }

    public override void addSerializedObject(SerializedMonoBehaviour smb) {
        base.addSerializedObject(smb);

        addTypeFor(smb);
    }

    private void addTypeFor(SerializedMonoBehaviour smb) {
        // The chain stops at the first matching category, so an object is listed in one category
        // only; the Attraction check below is separate and can apply as well.
        if(smb is TrackedRide) {
            addTrackedRideType(smb.getReferenceName());
        }
        else if(smb is FlatRide) {
            addFlatRideType(smb.getReferenceName());
        }
        else if(smb is Deco) {
            addDecoType(smb.getReferenceName());
        }
        else if(smb is Shop) {
            addShopType(smb.getReferenceName());
        }
        else if(smb is UtilityBuilding) {
            addUtilityType(smb.getReferenceName());
        }

        // Every attraction adds its ratings with no duplicate check, so the same ride type added
        // twice gives two EINs.
        if(smb is Attraction) {
            Attraction attraction = smb as Attraction;

            var ein = new EIN();
            ein.excitement = attraction.getExcitementRatingForUI();
            ein.intensity = attraction.getIntensityRatingForUI();
            ein.nausea = attraction.getNauseaRatingForUI();
            eins.Add(ein);
        }
    }

    private void addTrackedRideType(string type) {
        // Each category list holds a reference name at most once.
        if(trackedRideTypes.Contains(type)) {
            return;
        }

        trackedRideTypes.Add(type);
    }

    private void addFlatRideType(string type) {
        if(flatRideTypes.Contains(type)) {
            return;
        }

        flatRideTypes.Add(type);
    }

    private void addDecoType(string type) {
        if(decoTypes.Contains(type)) {
            return;
        }

        decoTypes.Add(type);
    }

    private void addShopType(string type) {
        if(shopTypes.Contains(type)) {
            return;
        }

        shopTypes.Add(type);
    }

    private void addUtilityType(string type) {
        if(utilityTypes.Contains(type)) {
            return;
        }

        utilityTypes.Add(type);
    }

    public IList<string> getAllTypes() {
        // Concatenates tracked rides, flat rides, deco, shops and utilities in that order and
        // keeps the result, so types added after the first call are not part of it.
        if(allTypes == null) {
            var tmp = new List<string>();
            tmp.AddRange(trackedRideTypes);
            tmp.AddRange(flatRideTypes);
            tmp.AddRange(decoTypes);
            tmp.AddRange(shopTypes);
            tmp.AddRange(utilityTypes);
            allTypes = tmp.AsReadOnly();
        }

        return allTypes;
    }

    public IList<string> getTrackedRideTypes() {
        // Returns a read-only view of the live list, not a copy.
        return trackedRideTypes.AsReadOnly();
    }

    public IList<string> getFlatRideTypes() {
        return flatRideTypes.AsReadOnly();
    }

    public IList<string> getDecoTypes() {
        return decoTypes.AsReadOnly();
    }

    public IList<string> getShopTypes() {
        return shopTypes.AsReadOnly();
    }

    public IList<string> getUtilityTypes() {
        return utilityTypes.AsReadOnly();
    }

    public bool containsTrackedRides() {
        return trackedRideTypes.Count > 0;
    }

    public bool containsFlatRides() {
        return flatRideTypes.Count > 0;
    }

    public bool containsRides() {
        return containsTrackedRides() || containsFlatRides();
    }

    public bool containsDeco() {
        return decoTypes.Count > 0;
    }

    public bool containsShops() {
        return shopTypes.Count > 0;
    }

    public bool contaisUtilities() {
        return utilityTypes.Count > 0;
    }

    public EIN getEINWithHighestExcitement() {
        if(eins.Count > 0) {
            EIN bestEIN = null;
            foreach(EIN ein in eins) {
                // The strict greater-than keeps the earliest EIN on ties; an empty list returns
                // null.
                if(bestEIN == null || ein.excitement > bestEIN.excitement) {
                    bestEIN = ein;
                }
            }

            return bestEIN;
        }

        return null;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        // For versions below 12 the tracked ride list becomes the serialized types list itself, by
        // reference.
        if(savegameVersion < 12) {
            trackedRideTypes = types;
        }
    }
}

public class EIN : SerializedRawObject {
    [Serialized] public float excitement;
    [Serialized] public float intensity;
    [Serialized] public float nausea;
}
