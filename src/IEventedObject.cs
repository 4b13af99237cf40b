/// <summary>
/// An object that ObjectEventManager drives; the event interfaces derived from it (IUpdateEvent,
/// IStartEvent...) say which events it takes.
/// </summary>
public interface IEventedObject
{
}
