using BehaviourTree;

/// <summary>
/// An action that sets a value of a key in the data context.
/// </summary>
public class SetDataContextValueAction : Node
{
	/// <summary>
	/// The value is shared by every run of this node, and it is never copied.
	/// </summary>
	private string key;
	private object value;

	public SetDataContextValueAction(string key, object value)
	{
		this.key = key;
		this.value = value;
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		dataContext.set(key, value);
		return Result.SUCCESS;
	}
}
