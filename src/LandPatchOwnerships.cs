/*
 * Holds one OwnershipState per tile in a grid indexed [x, z]. That grid is saved through its
 * [Serialized] field, and the serialize hooks add nothing. The object reports that it cannot be
 * referenced and has a null id.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandPatchOwnerships : ISerialized {
    [Serialized]
    public FlatArray2D<OwnershipState> ownerships;

    /// <summary>
    /// Leaves `ownerships` null. The get and set methods need it assigned before use.
    /// </summary>
    public LandPatchOwnerships() {
    }

    public LandPatchOwnerships(int xSize, int zSize) {
        // Sized to the terrain grid so that each tile coordinate has one slot.
        this.ownerships = new FlatArray2D<OwnershipState>(xSize, zSize);
    }

    public void setOwnership(int x, int z, OwnershipState ownershipState) {
        ownerships[x, z] = ownershipState;
    }

    public OwnershipState getOwnership(int x, int z) {
        return ownerships[x, z];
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
