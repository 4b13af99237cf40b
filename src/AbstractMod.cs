public abstract class AbstractMod
{
	/// <summary>
	/// Returns the human-readable name of the mod
	/// </summary>
	/// <returns>name of the mod</returns>
	public abstract string getName();

	/// <summary>
	/// Returns the description of the mod
	/// </summary>
	/// <returns>description of the mod</returns>
	public abstract string getDescription();

	/// <summary>
	/// Returns the version number. E.g. "2.0" or "42.0", etc.
	/// </summary>
	/// <returns>version number</returns>
	public abstract string getVersionNumber();

	/// <summary>
	/// Returns the identifier of the mod. Should be unique across other mods. Consider a reverse-url-pattern - e.g.
	/// com.example.awesome-mod. MUST NOT be empty.
	/// </summary>
	/// <returns>identifier of the mod</returns>
	public abstract string getIdentifier();

	/// <summary>
	/// Optional: Returns the order priority of when the mod should be enabled/disabled.
	///
	/// The smaller the number, the earlier the mod gets enabled. A mod with a smaller order-priority is disabled later.
	///
	/// order-value range: unlimited
	/// default: 0
	/// </summary>
	/// <returns>order priority</returns>
	public virtual int getOrderPriority()
	{
		// Zero places a mod among mods that declare no priority, so they keep their registration
		// order relative to each other only as far as the sort preserves it.
		return 0;
	}

	/// <summary>
	/// Returns the version identifier, defaults to the version number. Could be something like the GUID of theulmtimately
	/// uploaded version.
	/// </summary>
	/// <returns>version identifier</returns>
	public virtual string getVersionIdentifier()
	{
		// Compared verbatim by ModManager.hasMod, so any override must match exactly what other
		// players report.
		return getVersionNumber();
	}

	/// <summary>
	/// Opt-in into the global setting "Allow players to play multiplayer games in playing other's mods".
	/// </summary>
	/// <returns></returns>
	public virtual bool isMultiplayerModeCompatible()
	{
		return false;
	}

	/// <summary>
	/// Defines if this mod is required for all players in a multiplayer mode - if any player misses this mod, he is not
	/// allowed to join the game.
	/// </summary>
	/// <returns></returns>
	public virtual bool isRequiredByAllPlayersInMultiplayerMode()
	{
		// Only consulted when isMultiplayerModeCompatible returns true; an incompatible mod is
		// treated as inactive in multiplayer regardless.
		return true;
	}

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

	/// <summary>
	/// Returns the settings object only when the mod type itself implements IModSettings; otherwise
	/// null.
	/// </summary>
	internal virtual IModSettings getModSettings()
	{
		return this as IModSettings;
	}
}
