/*
 * A custom PNG chunk placed before the image data that carries a byte payload, passed on unchanged
 * on read, write and clone.
 */
using Hjg.Pngcs.Chunks;

public class PngChunkPARK : PngChunkSingle
{
	public static readonly string ID = "paRk";

	public byte[] data;

	public PngChunkPARK(Hjg.Pngcs.ImageInfo info)
		: base(ID, info)
	{
	}

	public override PngChunk.ChunkOrderingConstraint GetOrderingConstraint()
	{
		return PngChunk.ChunkOrderingConstraint.BEFORE_IDAT;
	}

	public override ChunkRaw CreateRawChunk()
	{
		// data must be set before writing; its length sizes the chunk.
		ChunkRaw chunkRaw = createEmptyChunk(data.Length, true);
		chunkRaw.Data = data;
		return chunkRaw;
	}

	public override void ParseFromRaw(ChunkRaw c)
	{
		data = c.Data;
	}

	public override void CloneDataFromRead(PngChunk other)
	{
		PngChunkPARK pngChunkPARK = (PngChunkPARK)other;
		data = pngChunkPARK.data;
	}
}
