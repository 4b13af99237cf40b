using ProtoBuf;

/// <summary>
/// A tile's x and z, as zones save their tiles.
/// </summary>
[ProtoContract]
public class TileCoordinate
{
	[ProtoMember(1)]
	public int x;

	[ProtoMember(2)]
	public int z;
}
