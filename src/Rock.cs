/// <summary>
/// Rock scenery: a decoration whose custom colors come from the rocks palette.
/// </summary>
public class Rock : Deco
{
}
