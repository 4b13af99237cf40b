/// <summary>
/// Base for asset-only add-ons; unlike AbstractMod it carries no identity or metadata of its own.
/// </summary>
public abstract class AssetMod
{
	/// <summary>
	/// Procedure to execute, when the mod is enabled. Default implemenation does nothing.
	/// </summary>
	public virtual void onEnabled()
	{
	}

	/// <summary>
	/// Procedure to execute, when the mod is about to be disabled. Default implementation does nothing.
	/// </summary>
	public virtual void onDisabled()
	{
	}
}
