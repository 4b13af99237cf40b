/// <summary>
/// A tool an employee holds while working (broom, wrench, phone). Staff are handed their tool
/// again whenever they start that work, so tools are not saved with the park.
/// </summary>
public class ToolItem : Item
{
	public override bool canBeSerialized()
	{
		return false;
	}
}
