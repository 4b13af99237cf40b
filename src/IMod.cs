using System;

/// <summary>
/// This interface provides the access points for mod loading and unloading.
/// </summary>
[Obsolete("Derive your custom code mods from AbstractMod instead")]
public interface IMod
{
	string Name { get; }

	string Description { get; }

	string Identifier { get; }

	/// <summary>
	/// Will be called for a mod when it has been enabled.
	/// For simplicity, this event will also be called for LoadPrioritys that where before this event (ex. start of the game)
	/// You can use the levelLoaded events instead.
	/// </summary>
	void onEnabled();

	/// <summary>
	/// Will be called for a mod when it has been disabled.
	/// For simplicity, this event will also be called for LoadPrioritys that where before this event (ex. start of the game)
	/// You can use the levelLoaded events instead.
	/// </summary>
	void onDisabled();
}
