/// <summary>
/// Holds the project's Unity layer numbers and matching bit masks as constants; being abstract, it
/// cannot be instantiated directly. Each mask equals 1 shifted left by its layer ID; for example,
/// PATHS 512 is 1 &lt;&lt; 9 for ID_PATHS and WATER 16 is 1 &lt;&lt; 4. This lets masks be combined
/// with bitwise OR for layer tests. Some IDs, such as ID_DEFAULT and ID_COASTER_CARS, have no mask
/// constant.
/// </summary>
public abstract class LayerMasks
{
	public const int ID_DEFAULT = 0;

	public const int ID_TRANSPARENTFX = 1;

	public const int ID_WATER = 4;

	public const int ID_COASTER_CARS = 8;

	public const int ID_PATHS = 9;

	public const int ID_PEOPLE = 10;

	public const int ID_TERRAIN = 12;

	public const int ID_COASTER_TRACKS = 13;

	public const int ID_SHOPS = 14;

	public const int ID_SUPPORTS = 15;

	public const int ID_FLAT_RIDES = 16;

	public const int ID_BUILDVOLUMES = 17;

	public const int ID_BLUEPRINT = 19;

	public const int ID_MOUSECOLLIDERS = 21;

	public const int ID_PREVIEWRENDERER = 22;

	public const int ID_TERRAINCLIPS = 25;

	public const int ID_DECO = 26;

	public const int ID_ANIMATED_DECO = 29;

	public const int WATER = 16;

	public const int PATHS = 512;

	public const int PEOPLE = 1024;

	public const int TERRAIN = 4096;

	public const int COASTER_TRACKS = 8192;

	public const int SHOPS = 16384;

	public const int SUPPORTS = 32768;

	public const int FLAT_RIDES = 65536;

	public const int BUILDVOLUMES = 131072;

	public const int BLUEPRINT = 524288;

	public const int MOUSECOLLIDERS = 2097152;

	public const int TERRAINCLIPS = 33554432;

	public const int DECO = 1 << ID_DECO;

	public const int ANIMATED_DECO = 1 << ID_ANIMATED_DECO;
}
