/// <summary>
/// The layers the info tools (terrain type, water, zoning) cast their mouse rays against.
/// </summary>
public enum InfoLayer
{
	WATER = LayerMasks.ID_WATER,
	LANDPATCHES = LayerMasks.ID_TERRAIN
}
