/*
 * Batches terrain texture changes for single triangles into one command. enqueue collects packed
 * LandPatchTriangle values in a static set and adds a command only when a triangle is new.
 * onBeforeSend moves the whole set into the serialized list and empties it, and run applies each
 * triangle through the park's setTerrainTexture. The set is shared by every instance of the class;
 * cleanup clears it and drops it. requiresForceFlush reports true once 20 or more triangles are
 * waiting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class TerrainChangeTypeBatchCommand : OrderedBufferedCommand {

    private const int MaxEnqueuedTriangles = 20;

    /// <summary>
    /// Shared by all commands of this type; it is null until the first enqueue and again after
    /// cleanup.
    /// </summary>
    static HashSet<LandPatchTriangle> enqueuedLandPatchTriangles;

    [SerializeField]
    private List<LandPatchTriangle> landPatchTriangles;

    public static void cleanup() {
        enqueuedLandPatchTriangles?.Clear();
        enqueuedLandPatchTriangles = null;
    }

    public static void enqueue(LandPatchTriangle triangle) {
        if (enqueuedLandPatchTriangles == null) {
            enqueuedLandPatchTriangles = new HashSet<LandPatchTriangle>();
        }

        // Add returns false for a duplicate, so enqueuing the same packed triangle again (same
        // position, triangle index and type) adds no extra command.
        if (enqueuedLandPatchTriangles.Add(triangle)) {
            CommandController.Instance.addCommand<TerrainChangeTypeBatchCommand>(new TerrainChangeTypeBatchCommand(), null, true);
        }
    }

    public override bool triggerOnReceive() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public override float getTimeout() {
        return 0.5f;
    }

    public override bool requiresForceFlush() {
        return enqueuedLandPatchTriangles != null && enqueuedLandPatchTriangles.Count >= MaxEnqueuedTriangles;
    }

    public TerrainChangeTypeBatchCommand() : base() {

    }

    [CommandData]
    public struct LandPatchTriangle {

        [SerializeField]
        private short xAndData;

        [SerializeField]
        private short zAndData;

        /// <summary>
        /// Packs a triangle into two shorts. x holds the doubled, floored X in bits 0-9, the
        /// triangle index in bits 10-11 and terrainType bits 0-3 in bits 12-15. z holds the doubled
        /// Z in bits 0-9 and terrainType bits 4-9 in bits 10-15. Example: position (3.7, 1.2) gives
        /// xi = 7 and zi = 2, which read back as tileX 3.5 and tileZ 1.
        /// </summary>
        public static LandPatchTriangle create(Vector3 position, int terrainType) {

            int xi = Mathf.FloorToInt(position.x * 2);
            int zi = Mathf.FloorToInt(position.z * 2);

            short x = (short)(xi & 0x3FF);
            short z = (short)(zi & 0x3FF);

            int triangleIndex = GameController.Instance.park.calculateTerrainTextureTriangleIndex(position.x, position.z);

            x |= (short)((triangleIndex) << 10);

            x |= (short)((terrainType & 0xF) << 12);
            z |= (short)((terrainType & 0x3F0) << 6);

            return new LandPatchTriangle {
                xAndData = x,
                zAndData = z,
            };
        }

        /// <summary>
        /// Takes the low 10 bits and halves them, undoing the doubling in create, so the precision
        /// is 0.5 and only 0 to 511.5 can be represented.
        /// </summary>
        public float tileX {
            get {
                int rawData = 0;
                rawData |= xAndData & 0x3FF;
                return rawData / 2f;
            }
        }

        public float tileZ {
            get {
                int rawData = 0;
                rawData |= zAndData & 0x3FF;
                return rawData / 2f;
            }
        }

        public int triangleIndex {
            get {
                int rawData = 0;

                rawData = xAndData & 0xC00; // aka. (x & 110000000000) >> 10
                return (rawData) >> 10;
            }
        }

        /// <summary>
        /// Rebuilds the type from both halves. Example: type 21 (0x15) stores 5 in x's top nibble
        /// and 0x10 &lt;&lt; 6 = 0x400 in z. Reading gives 5 + (0x400 &gt;&gt; 6) = 5 + 16 = 21.
        /// </summary>
        public int terrainType {
            get {
                int rawData = xAndData & 0xF000; // aka. (x & 1111 0000 0000 0000) >> 12
                int terrainType = rawData >> 12;

                rawData = zAndData & 0xFC00; // aka. (z & 1111 1100 0000 0000) >> 6
                terrainType += rawData >> 6;

                return terrainType;
            }
        }

        public bool Equals(LandPatchTriangle other) {
            return xAndData == other.xAndData && zAndData == other.zAndData;
        }

        public override bool Equals(object obj) {
            if (obj is LandPatchTriangle) return Equals((LandPatchTriangle)obj);
            return false;
        }

        /// <summary>
        /// The hash uses only x's coordinate and triangle-index bits and z's coordinate bits,
        /// leaving the type out. Triangles that differ only by type therefore share a hash, while
        /// Equals still tells them apart.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                return ((xAndData & 0xFFF) * 397) ^ (zAndData & 0x3FF);
            }
        }
    }

    /// <summary>
    /// Takes everything enqueued so far into the serialized list and empties the shared set, so one
    /// send carries all pending triangles. Replay commands keep their existing list.
    /// </summary>
    public override void onBeforeSend() {
        base.onBeforeSend();

        if (isReplayCommand) return;

        landPatchTriangles = new List<LandPatchTriangle>(enqueuedLandPatchTriangles);
        enqueuedLandPatchTriangles.Clear();
    }

    public override void run() {
        IEnumerator<LandPatchTriangle> enumerator;

        // Synced, replayed and other instances' commands read the serialized list. A local command
        // reads the shared set directly, with whatever is enqueued at that moment.
        if (isCalledFromSync || isReplayCommand || !isOwnCommand) {
            enumerator = landPatchTriangles.GetEnumerator();
        } else {
            enumerator = enqueuedLandPatchTriangles.GetEnumerator();
        }

        while (enumerator.MoveNext()) {
            LandPatchTriangle triangle = enumerator.Current;

            GameController.Instance.park.setTerrainTexture(triangle.tileX, triangle.tileZ, triangle.terrainType, triangle.triangleIndex);
        }
    }
}
