using UnityEngine;

public class TerrainData : SerializedRawObject {
    [Serialized]
    public int xSize { get; private set; }

    [Serialized]
    public int zSize { get; private set; }

    [Serialized]
    public LandPatchHeights landPatchHeights;

    [Serialized]
    public LandPatchOwnerships landPatchOwnerships;

    [Serialized]
    public LandPatchTerrainTypes landPatchTerrainTypes;

    public TerrainData() {
    }

    public TerrainData(int xSize, int zSize) {
        this.xSize = xSize;
        this.zSize = zSize;
    }

    /// <summary>
    /// The legacy array is flattened row by row with z varying fastest, so tile (x, z) sits at x *
    /// zSize + z. It must hold xSize * zSize entries, each with at least four heights.
    /// </summary>
    public void loadLegacyData(SerializationContext context, LandPatchLegacyData[] data) {
        landPatchHeights = new LandPatchHeights(xSize, zSize);
        landPatchOwnerships = new LandPatchOwnerships(xSize, zSize);
        landPatchTerrainTypes = new LandPatchTerrainTypes(xSize, zSize);

        for (var x = 0; x < xSize; x++) {
            for (var z = 0; z < zSize; z++) {
                LandPatchLegacyData legacy = data[x * zSize + z];
                for (int c = 0; c < 4; c++) {
                    landPatchHeights.setHeight(x, z, c, legacy.heights[c]);
                }

                // Early on, in the first version of the land ownership format, it was only possible to have this landpatch owned
                // by a park or not owned and that's it. With the addition on slot based renting, the old 'owned' boolean value
                // wouldn't work anymore, so it had to be changed into something more suited.
                if (context.header.savegameVersion < 3 && legacy.owned) {
                    // This overwrites the legacy record itself before it is copied.
                    legacy.ownership = OwnershipState.OWNED;
                }

                landPatchOwnerships.setOwnership(x, z, legacy.ownership);
                landPatchTerrainTypes.setType(x, z, (byte) legacy.terrainType);
            }
        }
    }
}
