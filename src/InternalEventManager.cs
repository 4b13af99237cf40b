/*
 * Serves as a game-wide hub of events. Each event has a delegate type, a public event field and a
 * Raise method that publishers call to notify subscribers. The topics are camera and UI settings,
 * building and destroying objects, windows, cursor and mouse tools, campaign progress, stat
 * visualizers, tracked ride stats, mods, park loading, multiplayer game speed, bans, and objects
 * that fail a no-pause goal. The hub lives on a GameObject created on first access to Instance. It
 * is forgotten when that component is destroyed.
 */
using DarkTonic.MasterAudio;
using Parkitect.UI;
using UnityEngine;

internal class InternalEventManager : MonoBehaviour
{
	/// <summary>
	/// Subscribers attach with += and detach with -=; the event holds a strong reference to each
	/// handler, so a subscriber stays reachable until it unsubscribes.
	/// </summary>
	public event InternalEventManager.OnGridLinesIntensityChangedHandler OnGridLinesIntensityChanged;

	/// <summary>
	/// With no subscribers the null check makes this a no-op. With subscribers, each handler runs
	/// synchronously on the caller's thread in subscription order, and an exception in one stops
	/// the rest.
	/// </summary>
	public void RaiseOnGridLinesIntensityChanged()
	{
		if (this.OnGridLinesIntensityChanged != null) {
			this.OnGridLinesIntensityChanged ();
		}
	}

	public event InternalEventManager.OnUIScaleChangedHandler OnUIScaleChanged;

	public void RaiseOnUIScaleChanged()
	{
		if (this.OnUIScaleChanged != null) {
			this.OnUIScaleChanged ();
		}
	}

	public event InternalEventManager.OnZoomLevelChangedHandler OnZoomLevelChanged;

	/// <summary>
	/// The zoom value is passed through unchanged; its range is whatever the caller supplies.
	/// </summary>
	public void RaiseOnZoomLevelChanged(float zoomPercentage)
	{
		if (this.OnZoomLevelChanged != null) {
			this.OnZoomLevelChanged (zoomPercentage);
		}
	}

	public event InternalEventManager.OnCameraSnapAngledChangedHandler OnCameraSnapAngledChanged;

	public void RaiseOnCameraSnapAngledChanged()
	{
		if (this.OnCameraSnapAngledChanged != null) {
			this.OnCameraSnapAngledChanged ();
		}
	}

	public event InternalEventManager.OnDefaultCameraControllerEnabledChangedHandler OnDefaultCameraControllerEnabledChanged;

	public void RaiseOnDefaultCameraControllerEnabledChanged(bool enabled)
	{
		if (this.OnDefaultCameraControllerEnabledChanged != null) {
			this.OnDefaultCameraControllerEnabledChanged (enabled);
		}
	}

	public event InternalEventManager.OnAutoSaveIntervalChangedHandler OnAutoSaveIntervalChanged;

	public void RaiseOnAutoSaveIntervalChanged()
	{
		if (this.OnAutoSaveIntervalChanged != null) {
			this.OnAutoSaveIntervalChanged ();
		}
	}

	public event InternalEventManager.OnObjectBuiltHandler OnObjectBuilt;

	/// <summary>
	/// Passes the built object unchanged to every subscriber; RaiseOnObjectDestructed below does
	/// the same for removed objects.
	/// </summary>
	public void RaiseOnObjectBuilt(BuildableObject buildableObject)
	{
		if (this.OnObjectBuilt != null) {
			this.OnObjectBuilt (buildableObject);
		}
	}

	public event InternalEventManager.OnObjectDestructedHandler OnObjectDestructed;

	public void RaiseOnObjectDestructed(BuildableObject buildableObject)
	{
		if (this.OnObjectDestructed != null) {
			this.OnObjectDestructed (buildableObject);
		}
	}

	public event InternalEventManager.OnUpdateTrackBuilderOptionsHandler OnUpdateTrackBuilderOptions;

	public void RaiseOnUpdateTrackBuilderOptions()
	{
		if (this.OnUpdateTrackBuilderOptions != null) {
			this.OnUpdateTrackBuilderOptions ();
		}
	}

	public event InternalEventManager.OnWindowOpenedHandler OnWindowOpened;

	public void RaiseOnWindowOpened(UIWindowFrame windowFrame)
	{
		if (this.OnWindowOpened != null) {
			this.OnWindowOpened (windowFrame);
		}
	}

	public event InternalEventManager.OnCursorChangedHandler OnCursorChanged;

	public void RaiseOnCursorChanged()
	{
		if (this.OnCursorChanged != null) {
			this.OnCursorChanged ();
		}
	}

	public event InternalEventManager.OnActiveMouseToolChangedHandler OnActiveMouseToolChanged;

	public void RaiseOnActiveMouseToolChanged()
	{
		if (this.OnActiveMouseToolChanged != null) {
			this.OnActiveMouseToolChanged ();
		}
	}

	public event InternalEventManager.OnCampaignProgressChangedHandler OnCampaignProgressChanged;

	public void RaiseOnCampaignProgressChanged()
	{
		if (this.OnCampaignProgressChanged != null) {
			this.OnCampaignProgressChanged ();
		}
	}

	public event InternalEventManager.OnStatVisualizerChangedHandler OnStatVisualizerChanged;

	/// <summary>
	/// One event covers both switching a visualizer on and switching it off, through the enabled
	/// flag.
	/// </summary>
	public void RaiseOnStatVisualizerChanged(StatVisualizer visualizer, bool enabled)
	{
		if (this.OnStatVisualizerChanged != null) {
			this.OnStatVisualizerChanged (visualizer, enabled);
		}
	}

	public event InternalEventManager.OnTrackedRideStatsChangedHandler OnTrackedRideStatsChanged;

	public void RaiseOnTrackedRideStatsChanged(TrackedRide trackedRide)
	{
		if (this.OnTrackedRideStatsChanged != null) {
			this.OnTrackedRideStatsChanged (trackedRide);
		}
	}

	public event InternalEventManager.OnModEnableHandler OnModEnable;

	/// <summary>
	/// Enabling and disabling are separate events that carry the same ModEntry payload.
	/// </summary>
	public void RaiseOnModEnable(ModManager.ModEntry modEntry)
	{
		if (this.OnModEnable != null) {
			this.OnModEnable (modEntry);
		}
	}

	public event InternalEventManager.OnModDisableHandler OnModDisable;

	public void RaiseOnModDisable(ModManager.ModEntry modEntry)
	{
		if (this.OnModDisable != null) {
			this.OnModDisable (modEntry);
		}
	}

	public event InternalEventManager.OnBeforeLoadParkHandler OnBeforeLoadPark;

	/// <summary>
	/// OnBeforeLoadPark, OnBeforeInitializePark and OnParkDeserialized carry no data; their order
	/// relative to each other depends on the code that raises them.
	/// </summary>
	public void RaiseOnBeforeLoadPark()
	{
		if (this.OnBeforeLoadPark != null) {
			this.OnBeforeLoadPark ();
		}
	}

	public event InternalEventManager.OnBeforeInitializeParkHandler OnBeforeInitializePark;

	public void RaiseOnBeforeInitializePark()
	{
		if (this.OnBeforeInitializePark != null) {
			this.OnBeforeInitializePark ();
		}
	}

	public event InternalEventManager.OnParkDeserializedHandler OnParkDeserialized;

	public void RaiseOnParkDeserialized()
	{
		if (this.OnParkDeserialized != null) {
			this.OnParkDeserialized ();
		}
	}

	public event InternalEventManager.OnMultiplayerSpeedChangedHandler OnMultiplayerGameSpeedChanged;

	public void RaiseOnMultiplayerGameSpeedChanged(float oldGameSpeed, float newGameSpeed)
	{
		// The null-conditional Invoke behaves like the explicit null checks elsewhere. It passes
		// both the previous and the new speed so subscribers can compare them.
		OnMultiplayerGameSpeedChanged?.Invoke(oldGameSpeed, newGameSpeed);
	}

	public event InternalEventManager.OnPlayerBannedHandler OnPlayerBanned;

	public void RaiseOnPlayerBanned(BannedPlayer bannedPlayer)
	{
		// Banning and unbanning share the BannedPlayer payload type.
		if (this.OnPlayerBanned != null) {
			this.OnPlayerBanned (bannedPlayer);
		}
	}

	public event InternalEventManager.OnPlayerUnbannedHandler OnPlayerUnbanned;

	public void RaiseOnPlayerUnbanned(BannedPlayer bannedPlayer)
	{
		if (this.OnPlayerUnbanned != null) {
			this.OnPlayerUnbanned (bannedPlayer);
		}
	}

	public event InternalEventManager.OnBuildableObjectTriggeringNoPauseGoalFailBuiltHandler OnBuildableObjectTriggeringNoPauseGoalFailBuilt;

	public void RaiseOnBuildableObjectTriggeringNoPauseGoalFailBuilt(BuildableObject buildableObject)
	{
		// Paired with the Removed event below, so subscribers can track such objects as they
		// appear and disappear.
		if (this.OnBuildableObjectTriggeringNoPauseGoalFailBuilt != null) {
			this.OnBuildableObjectTriggeringNoPauseGoalFailBuilt (buildableObject);
		}
	}

	public event InternalEventManager.OnBuildableObjectTriggeringNoPauseGoalFailRemovedHandler OnBuildableObjectTriggeringNoPauseGoalFailRemoved;

	public void RaiseOnBuildableObjectTriggeringNoPauseGoalFailRemoved(BuildableObject buildableObject)
	{
		if (this.OnBuildableObjectTriggeringNoPauseGoalFailRemoved != null) {
			this.OnBuildableObjectTriggeringNoPauseGoalFailRemoved (buildableObject);
		}
	}

	/// <summary>
	/// Unity calls this when the component or its GameObject is destroyed. Clearing the static
	/// field makes the next Instance access build a fresh hub and makes Exists report false.
	/// </summary>
	private void OnDestroy()
	{
		InternalEventManager.__instance = null;
	}

	public InternalEventManager()
	{
	}

	/// <summary>
	/// On first use, creates a GameObject named InternalEventManager that carries this component;
	/// later calls return the same component until it is destroyed.
	/// </summary>
	public static InternalEventManager Instance
	{
		get
		{
			if (InternalEventManager.__instance == null) {
				GameObject gameObject = new GameObject("InternalEventManager");
				InternalEventManager.__instance = gameObject.AddComponent<InternalEventManager>();
			}
			return InternalEventManager.__instance;
		}
	}

	/// <summary>
	/// Reads the field without creating anything, so code can check for the hub without spawning
	/// one.
	/// </summary>
	public static bool Exists
	{
		get
		{
			return InternalEventManager.__instance != null;
		}
	}

	/// <summary>
	/// Backing field for Instance; Unity's overloaded null comparison also treats a destroyed
	/// component as null here.
	/// </summary>
	private static InternalEventManager __instance;

	/// <summary>
	/// Delegate types for the events above; the parameterless ones send no data, so subscribers
	/// read any changed state from its source.
	/// </summary>
	public delegate void OnGridLinesIntensityChangedHandler();

	public delegate void OnUIScaleChangedHandler();

	public delegate void OnZoomLevelChangedHandler(float zoomPercentage);

	public delegate void OnCameraSnapAngledChangedHandler();

	public delegate void OnDefaultCameraControllerEnabledChangedHandler(bool enabled);

	public delegate void OnAutoSaveIntervalChangedHandler();

	public delegate void OnObjectBuiltHandler(BuildableObject buildableObject);

	public delegate void OnObjectDestructedHandler(BuildableObject buildableObject);

	public delegate void OnUpdateTrackBuilderOptionsHandler();

	public delegate void OnWindowOpenedHandler(UIWindowFrame windowFrame);

	public delegate void OnCursorChangedHandler();

	public delegate void OnActiveMouseToolChangedHandler();

	public delegate void OnCampaignProgressChangedHandler();

	public delegate void OnStatVisualizerChangedHandler(StatVisualizer visualizer, bool enabled);

	public delegate void OnTrackedRideStatsChangedHandler(TrackedRide trackedRide);

	public delegate void OnModEnableHandler(ModManager.ModEntry modEntry);

	public delegate void OnModDisableHandler(ModManager.ModEntry modEntry);

	public delegate void OnBeforeLoadParkHandler();

	public delegate void OnBeforeInitializeParkHandler();

	public delegate void OnParkDeserializedHandler();

	/// <summary>
	/// Used by OnMultiplayerGameSpeedChanged; unlike the other pairs, its name differs from the
	/// event's name.
	/// </summary>
	public delegate void OnMultiplayerSpeedChangedHandler(float oldGameSpeed, float newGameSpeed);

	public delegate void OnPlayerBannedHandler(BannedPlayer bannedPlayer);

	public delegate void OnPlayerUnbannedHandler(BannedPlayer bannedPlayer);

	public delegate void OnBuildableObjectTriggeringNoPauseGoalFailBuiltHandler(BuildableObject buildableObject);

	public delegate void OnBuildableObjectTriggeringNoPauseGoalFailRemovedHandler(BuildableObject buildableObject);
}
