/*
 * Stores one terrain type byte per tile in a grid indexed [x, z]. The grid is saved through its
 * [Serialized] field, and the serialize hooks do nothing. A byte limits type values to 0 through
 * 255.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandPatchTerrainTypes : ISerialized {
    [Serialized]
    public FlatArray2D<byte> types;

    /// <summary>
    /// Leaves `types` null until it is assigned.
    /// </summary>
    public LandPatchTerrainTypes() {
    }

    public LandPatchTerrainTypes(int xSize, int zSize) {
        types = new FlatArray2D<byte>(xSize, zSize);
    }

    public void setType(int x, int z, byte type) {
        // Types are stored as raw bytes, with no check against the defined terrain types.
        types[x, z] = type;
    }

    public byte getType(int x, int z) {
        return types[x, z];
    }

    public void serialize(SerializationContext context, Dictionary<string, object> values) {
    }

    public void deserialize(SerializationContext context, Dictionary<string, object> values) {
    }

    public bool canBeReferenced() {
        return false;
    }

    public string getReferenceName() {
        return GetType().ToString();
    }

    public string getId() {
        return null;
    }

    public void setIsDeserialized(bool value) {
    }
}
