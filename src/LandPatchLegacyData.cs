/*
 * Protobuf layout of one tile in the older save format: corner heights, an owned flag and an
 * OwnershipState, a terrain type, and an optional water height that starts at -1.
 */
using ProtoBuf;

[ProtoContract]
public class LandPatchLegacyData {
    [ProtoMember(1)]
    public float[] heights;

    [ProtoMember(2)]
    public bool owned;

    [ProtoMember(4)]
    public int terrainType;

    [ProtoMember(5)]
    public OwnershipState ownership;

    [ProtoMember(3)]
    public float? waterHeight = -1f;
}
