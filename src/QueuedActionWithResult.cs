/// <summary>
/// Abstract queued action with a public hasResult flag; subclasses implement trigger.
/// </summary>
public abstract class QueuedActionWithResult : IQueuedAction
{
	public bool hasResult;

	public abstract void trigger();
}
