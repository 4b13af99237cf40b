/// <summary>
/// The sides of a path tile, one attachment slot each.
/// </summary>
public enum PathSide
{
	NUMBER_OF_PATH_SIDES = 4
}
