/// <summary>
/// Queued action that opens the stored attraction gate, if any, then forgets it.
/// </summary>
public class ActionOpenAttractionGate : ActionGeneric<AttractionGate>
{
	public override void trigger()
	{
		if (value1 != null)
		{
			value1.open();
		}
		value1 = null;
	}
}
