/*
 * Keeps four corner heights for each tile of an xSize by zSize grid as floats, and packs them into
 * a byte grid only for saving. beforeSerialize fills the [Serialized] byte field `data` from
 * `heights`. serialize then drops that copy. deserialize rebuilds `heights` from `data` whenever a
 * byte grid is present. Because of the packing, saved heights are rounded to 0.125 steps and kept
 * within 0 to 31.875.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandPatchHeights : ISerialized, IBeforeSerialize {
    /// <summary>
    /// Indexed [x, z, corner]. The sized constructor makes the third dimension 4, one entry per
    /// tile corner.
    /// </summary>
    public FlatArray3D<float> heights;

    [Serialized]
    private FlatArray3D<byte> data;

    public LandPatchHeights() {
    }

    public LandPatchHeights(int xSize, int zSize) {
        heights = new FlatArray3D<float>(xSize, zSize, 4);
        data = null;
    }

    public void setHeight(int x, int z, int cornerIndex, float height) {
        heights[x, z, cornerIndex] = height;
    }

    public float getHeight(int x, int z, int cornerIndex) {
        return heights[x, z, cornerIndex];
    }

    public void copyFrom(LandPatchHeights other) {
        // Copies into the existing float grid rather than replacing it, so this object's heights
        // must already be allocated.
        heights.copyFrom(other.heights);
    }

    public void beforeSerialize(SerializationContext context, Dictionary<string, object> values) {
        // The byte grid takes the float grid's three dimensions. The loop variable named y walks
        // the second axis, which holds z.
        data = new FlatArray3D<byte>(heights.xSize, heights.ySize, heights.zSize);
        for (int x = 0; x < heights.xSize; x++) {
            for (int y = 0; y < heights.ySize; y++) {
                for (int z = 0; z < heights.zSize; z++) {
                    // Multiplying by 256/32 is multiplying by 8. The result is rounded and clamped
                    // to 0..255. For example, 2.3 becomes 18.4, rounds to 18, and reads back as
                    // 2.25. A height of -1 stores 0, and 40 stores 255.
                    data[x, y, z] = (byte) Mathf.Clamp(
                        Mathf.RoundToInt(heights[x, y, z] * 256f / 32f), 0, byte.MaxValue
                    );
                }
            }
        }
    }

    public void serialize(SerializationContext context, Dictionary<string, object> values) {
        // Drops the byte copy once serialization has got this far, so only the float grid is kept.
        data = null;
    }

    public void deserialize(SerializationContext context, Dictionary<string, object> values) {
        // Without a byte grid, `heights` stays as it was, which is null after the parameterless
        // constructor.
        if (data == null) return;
        heights = new FlatArray3D<float>(data.xSize, data.ySize, data.zSize);
        for (int x = 0; x < data.xSize; x++) {
            for (int y = 0; y < data.ySize; y++) {
                for (int z = 0; z < data.zSize; z++) {
                    // Reverses the packing by dividing by 8, so a stored 18 gives 2.25.
                    heights[x, y, z] = data[x, y, z] / 8f;
                }
            }
        }
    }

    public bool canBeReferenced() {
        return false;
    }

    public string getReferenceName() {
        return GetType().ToString();
    }

    public string getId() {
        return string.Empty;
    }

    public void setIsDeserialized(bool value) {
    }
}
