/// <summary>
/// Container for shared delegate types only; it has no members to instantiate.
/// </summary>
public abstract class EventHandlers
{
	public delegate void OnCustomizedNameChangedHandler();

	public delegate void OnSatisfactionRateChangedHandler();
}
