/// <summary>
/// Base mouse tool that raises OnEnabled, OnDisabled and OnRemoved from the matching hooks. If the
/// tool can be escaped, enabling it pushes onto the escape hierarchy a callback that asks the game
/// controller to remove this tool, and disabling takes that callback off again.
/// </summary>
public abstract class AbstractMouseTool : IMouseTool
{
	public delegate void OnEnabledHandler();

	public delegate void OnDisabledHandler();

	public delegate void OnRemovedHandler();

	public event OnEnabledHandler OnEnabled;

	public event OnDisabledHandler OnDisabled;

	public event OnRemovedHandler OnRemoved;

	public virtual void onMouseToolEnable()
	{
		if (canEscapeMouseTool())
		{
			EscapeHierarchy.Instance.push(removeMouseTool);
		}
		if (this.OnEnabled != null)
		{
			this.OnEnabled();
		}
	}

	public virtual void onMouseToolDisable()
	{
		EscapeHierarchy.Instance.remove(removeMouseTool);
		if (this.OnDisabled != null)
		{
			this.OnDisabled();
		}
	}

	public virtual void onMouseToolRemove()
	{
		if (this.OnRemoved != null)
		{
			this.OnRemoved();
		}
	}

	public abstract bool canEscapeMouseTool();

	public abstract GameController.GameFeature getDisallowedFeatures();

	protected void removeMouseTool()
	{
		GameController.Instance.removeMouseTool(this);
	}
}
