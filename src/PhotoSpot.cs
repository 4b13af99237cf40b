/// <summary>
/// A path attachment that can never be vandalized.
/// </summary>
public class PhotoSpot : PathAttachment
{
	public override bool isVandalizable()
	{
		return false;
	}
}
