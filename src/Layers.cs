/// <summary>
/// Layers given to generated track meshes: the white water drawn like a build preview, and the
/// meshes that cut holes into the terrain.
/// </summary>
public enum Layers
{
	PreviewBuildVolume = LayerMasks.ID_PREVIEWRENDERER,
	TerrainCutter = LayerMasks.ID_TERRAINCLIPS
}
