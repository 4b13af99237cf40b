using UnityEngine;

public interface ITerraformListener
{
	void onTerraformed();
}
public interface IWaterChangedListener
{
	void onWaterChanged();
}
public interface ITileListenerObjectChanged
{
	/// <summary>
	/// The name and type match MonoBehaviour.gameObject, so a MonoBehaviour implements this with no
	/// extra code.
	/// </summary>
	GameObject gameObject { get; }
	void onTileObjectChanged();
}
public interface ITileListenerTerraformingChange
{
	GameObject gameObject { get; }
	void onTileTerraformed();
}
public interface ITileSolidCoverChange
{
	GameObject gameObject { get; }
	void onTileSolidCoverChanged();
}
public interface ITrackSegmentLoop
{
	int getOffset();
}
public interface PathToAttraction
{
	StationController getStationController();
	int distanceToEntrance { get; }
}
/// <summary>
/// Resizing is decided per entry, so canResizeEffect may refuse some entries of an effect that
/// resizes others.
/// </summary>
public interface IResizableEffect
{
	bool canResizeEffect(EffectEntry effectEntry);

	/// <summary>
	/// Called when a new duration for an effect entry is selected by the user in the editor.
	/// Has to be implemented in case the resizable effect can have different durations for different effect entries.
	/// </summary>
	/// <param name="effectEntry">Effect that will be resized</param>
	/// <param name="duration">Duration in seconds selected by the user</param>
	float clampDuration(EffectEntry effectEntry, float duration);
}
