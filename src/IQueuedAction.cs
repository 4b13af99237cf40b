/// <summary>
/// Declares an action triggered later, a command carrying a byte id, and items ticked for a person.
/// </summary>
public interface IQueuedAction
{
	void trigger();
}
internal interface IRecycledCommand
{
	byte commandID { get; set; }
}
public interface ITickedWhileIdleItem
{
	void tick(Person person, float deltaTime);
}
