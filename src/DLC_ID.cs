/// <summary>
/// Identifies a downloadable content pack; NONE means no pack.
/// </summary>
public enum DLC_ID
{
	NONE,
	DLC1,
	DLC2
}
