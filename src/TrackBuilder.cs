/*
 * Runs the track editor for one tracked ride: it requests an edit lock, previews the next segment
 * as a ghost after the cursor, limits the toolbar to what may be built there, and sends build and
 * remove commands. Editing only becomes active in the lock-success callback, which hooks the track
 * events and adds a preview train. Many UI handlers end in generateNewGhost, which runs
 * updateBuildOptions and setSegmentPrefab to turn toggle states into trackSegmentSettings and a
 * prefab before rebuilding the ghost. Commands lock the panel until they finish, and the track's
 * add and remove events then move the cursor, refresh marks and reload the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Editor panel for one tracked ride at a time; trackedRide, trackCursorPosition, mode and
/// trackSegmentSettings together form the editing state that most methods read and update.
/// </summary>
public class TrackBuilder : TabbedBuilderBase
{
	/// <summary>
	/// In EDIT, generateNewGhost builds a preview segment after the cursor; in SELECTION no ghost
	/// is built, the cursor segment is highlighted, and settings changes go to that built segment
	/// through a command.
	/// </summary>
	private enum Mode
	{
		SELECTION = 0,
		EDIT = 1
	}

	public Material ghostTrainMaterial;

	/// <summary>
	/// Static, so every TrackBuilder shares it; when set it adds its own track options and build
	/// checks on top of the ride's, and it is told about each built segment. Null means no extra
	/// rules.
	/// </summary>
	public static TrackBuilderSegmentValidator segmentValidator;

	public GameObject coasterGO;

	public GameObject ghostGO;

	public GameObject buildDirectionIndicatorGO;

	public Material currentlySelectedSegmentMaterial;

	public GameObject trackShapeModule;

	public GameObject angleModule;

	public GameObject bankingModule;

	public GameObject segmentWidthModule;

	public TrackBuilderToggle directionAngleToggle;

	public Image directionAngleDisabledImage;

	public Slider segmentWidthSlider;

	public GameObject specialSegmentModule;

	public Toggle showHeightMarksToggle;

	public Toggle showGhostStatsToggle;

	private UIBankingAngleSlider bankingAngleSlider;

	public TrackBuilderToggle straightToggle;

	public TrackBuilderToggle flatToggle;

	public TrackBuilderToggle stationToggle;

	public ToggleGroup segmentModifiersToggleGroup;

	public TrackBuilderToggle liftToggle;

	public TrackBuilderToggle brakeToggle;

	public TrackBuilderToggle blockBrakeToggle;

	public TrackBuilderToggle holdingBrakeToggle;

	public TrackBuilderToggle changeCarRotationToggle;

	public TrackBuilderToggle changeTrainTargetVelocityToggle;

	public ToggleGroup segmentBuildersToggleGroup;

	public Toggle buildRiverRapidsBumperToggle;

	public Toggle buildJeepRideBumpButton;

	public Toggle buildJeepRideBumpTallButton;

	public Toggle buildRideCameraToggle;

	public Toggle buildSplashBattleTargetButton;

	public TrackBuilderToggle changeCannonAimLockToggle;

	public TrackBuilderToggle launchToggle;

	public TrackBuilderToggle changeSpinLockToggle;

	public TrackBuilderToggle rapidsToggle;

	public TrackBuilderToggle waterfallsLeftToggle;

	public TrackBuilderToggle waterfallsRightToggle;

	public TrackBuilderToggle magneticKickerToggle;

	public TrackBuilderToggleGroup slopeToggleGroup;

	public SlopeButton[] slopeButtons;

	public TrackBuilderToggleGroup curveToggleGroup;

	public CurveButton[] curveButtons;

	public InputField segmentSizeInputField;

	public Button increaseSegmentSizeButton;

	public Button decreaseSegmentSizeButton;

	public Button resetBankingAngleButton;

	public TrackBuilderToggleGroup specialSegmentToggleGroup;

	public Transform specialSegmentContentPanel;

	public Transform specialSegmentSettingsPanel;

	public TrackBuilderSpecialSegmentEntry specialSegmentEntryGO;

	public CaldavoEvent destroySegmentSound;

	public TrackedRideVisualizerSelectionDropdown visualizerSelectionDropdown;

	public CanvasGroup removePanel;

	/// <summary>
	/// Toggle entries created in onStartEditing, one for each special segment the current ride
	/// offers; rebuilt each time editing starts.
	/// </summary>
	private TrackBuilderSpecialSegmentEntry[] specialSegmentEntries;

	/// <summary>
	/// Private copy of the highlight material, so the pulsing colour set in Update changes only
	/// this builder's highlight and not the shared asset.
	/// </summary>
	private Material currentlySelectedSegmentMaterialInstance;

	/// <summary>
	/// Tag under which the highlight material manager is attached to a segment; the same tag is
	/// used to find and remove it again.
	/// </summary>
	private const string selectedSegmentHighlightTag = "SelectedSegmentHighlight";

	/// <summary>
	/// Starts in EDIT so the first ghost is built at the open end.
	/// </summary>
	private Mode mode = Mode.EDIT;

	/// <summary>
	/// Prefab the ghost is instantiated from; reassigned by setSegmentPrefab from the toggle
	/// states.
	/// </summary>
	private TrackSegment4 currentSegmentPrefab;

	/// <summary>
	/// Settings of the segment to build next, filled from the toolbar in setSegmentPrefab and from
	/// the settings panels in applySettingsFromUI; the build command is created from it.
	/// </summary>
	private TrackedRideBuildSegmentCommand.TrackSettings trackSegmentSettings;

	/// <summary>
	/// Container object holding the ghost segment, its grid projectors and the direction indicator,
	/// so one Destroy removes them all.
	/// </summary>
	private GameObject ghost;

	private TrackSegment4 ghostSegment;

	/// <summary>
	/// Angle and height tooltips keyed by segment, so each segment has at most one of each and it
	/// can be removed by segment.
	/// </summary>
	private Dictionary<TrackSegment4, AngleTooltip> angleMarks = new Dictionary<TrackSegment4, AngleTooltip>();

	private Dictionary<TrackSegment4, HeightTooltip> heightMarks = new Dictionary<TrackSegment4, HeightTooltip>();

	private MoneyLabel priceTag;

	private TrackedRide trackedRide;

	private Vector2 scrollPosition;

	private Vector2 scrollPositionStats;

	private bool showGs;

	private bool showAirtime;

	private bool showVelocity;

	private bool showStats;

	/// <summary>
	/// Whether the track was a closed loop after the last add or remove; compared with the new
	/// state to detect the loop opening or closing.
	/// </summary>
	private bool wasClosedTrack;

	/// <summary>
	/// Set true only once the edit lock has been granted; it also sets whether the panel is
	/// interactable.
	/// </summary>
	private bool isEditing = false;

	/// <summary>
	/// Index into trackedRide.Track.trackSegments of the segment the builder works from.
	/// </summary>
	private int trackCursorPosition;

	/// <summary>
	/// Secondary builder (entrance, exit, attachment, camera or target) running alongside the
	/// editor; at most one at a time, replaced through stopActiveBuilder.
	/// </summary>
	private Builder activeBuilder;

	private GhostTrainControl ghostTrainControl;

	private List<SegmentSettingsUI> specialSegmentSettingsUIs = new List<SegmentSettingsUI>();

	/// <summary>
	/// Cache keys for the segment settings panels: the segment index, special flags and segment
	/// type they were built for. -1 and null mean nothing is loaded.
	/// </summary>
	private int specialSegmentSettingsUIsLoadedForIndex = -1;

	private int specialSegmentSettingsUIsLoadedForSpecials = -1;

	private CanvasGroup canvasGroup;

	/// <summary>
	/// Build and remove commands sent by this builder that have not yet reported completion; their
	/// callbacks are detached if editing stops first.
	/// </summary>
	private List<AbstractCommand> waitingForAddRemoveSegmentCommandCompletions = new List<AbstractCommand>();

	/// <summary>
	/// Open confirmation window, if any, kept so OnDisable can cancel it.
	/// </summary>
	private ConfirmationWindow confirmationWindow;

	private Type specialSegmentSettingsUIsLoadedForType;

	/// <summary>
	/// Sets up handlers that live as long as the panel: the banking slider reports delta angles,
	/// and each curve, slope and station toggle builds on a confirm click and regenerates the ghost
	/// when clicked into a new state.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		isMouseTool = false;
		// Straight is the starting prefab until setSegmentPrefab picks one from the toggles.
		currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Straight);
		currentlySelectedSegmentMaterialInstance = Instantiate(currentlySelectedSegmentMaterial);
		bankingAngleSlider = GetComponentInChildren<UIBankingAngleSlider>();
		if (bankingAngleSlider != null)
		{
			bankingAngleSlider.OnDeltaAngleChanged += onSetBankingDeltaAngle;
		}
		foreach (CurveButton curveButton in curveButtons)
		{
			// A confirm click builds the current ghost; a change through a click only refreshes
			// the ghost, with banking snap enabled by passing true.
			curveButton.toggle.OnConfirmClick += build;
			curveButton.toggle.OnHasBeenChangedThroughClick += delegate
			{
				generateNewGhost(true);
			};
		}
		int i;
		// slopeButton is declared inside the loop body, so each lambda captures its own button and
		// its own deltaHeight.
		for (i = 0; i < slopeButtons.Length; i++)
		{
			SlopeButton slopeButton = slopeButtons[i];
			slopeButton.toggle.OnConfirmClick += build;
			slopeButton.toggle.OnHasBeenChangedThroughClick += delegate
			{
				// Registered before the ghost refresh, and multicast handlers run in registration
				// order, so a downward slope can switch the lift toggle off before the ghost is
				// rebuilt.
				onSlopeSelected(slopeButton.deltaHeight);
			};
			slopeButton.toggle.OnHasBeenChangedThroughClick += delegate
			{
				generateNewGhost(true);
			};
		}
		stationToggle.OnConfirmClick += build;
		// Station changes regenerate the ghost without banking snap.
		stationToggle.OnHasBeenChangedThroughClick += delegate
		{
			generateNewGhost(false);
		};
		canvasGroup = GetComponent<CanvasGroup>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Resets the build settings each time the panel opens; size starts at 0 here and
		// setSegmentPrefab clamps it to 1 on the first update, matching the "1" written to the
		// input field.
		trackSegmentSettings = default(TrackedRideBuildSegmentCommand.TrackSettings);
		if (segmentSizeInputField != null)
		{
			segmentSizeInputField.text = "1";
		}
		// The ride is forgotten until onStartEditing is called, so generateNewGhost returns early
		// in the meantime.
		trackedRide = null;
		// Lets other code request a refresh of the toggle availability; unsubscribed again in
		// OnDisable.
		InternalEventManager.Instance.OnUpdateTrackBuilderOptions += updateBuildOptions;
		if (AudioController.Instance != null)
		{
			AudioController.Instance.setTrackBuilderOpened(true);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// When the game is quitting, all cleanup below is skipped, including the unlock command
		// sent by onStopEditing.
		if (GameController.Instance.isQuittingGame)
		{
			return;
		}
		InternalEventManager.Instance.OnUpdateTrackBuilderOptions -= updateBuildOptions;
		// The lock handlers are removed here too, so a panel closed while a lock request is
		// pending no longer reacts to its answer.
		gameController.park.lockManager.onBehaviourLockFailed -= onStartEditingLockFailed;
		gameController.park.lockManager.onBehaviourLocked -= onStartEditingLockSuccess;
		onStopEditing();
		removeHeightmarks();
		removeAnglemarks();
		if (AudioController.Instance != null)
		{
			AudioController.Instance.setTrackBuilderOpened(false);
		}
		// A pending confirmation is cancelled so its confirm handler cannot build or remove after
		// the panel is gone.
		if (confirmationWindow != null)
		{
			confirmationWindow.cancel();
			confirmationWindow = null;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (GameController.Instance.isQuittingGame)
		{
			return;
		}
		onStopEditing();
		removeHeightmarks();
		removeAnglemarks();
		// Unlike OnDisable, this also destroys the secondary builder.
		stopActiveBuilder();
	}

	/// <summary>
	/// Undoes what onStartEditing and the lock-success handler set up: sends the unlock command,
	/// removes the ghost, price tag, settings panels and highlights, detaches track and ride events
	/// and pending command callbacks, and makes the panel non-interactable.
	/// </summary>
	private void onStopEditing()
	{
		CommandController.Instance.addCommand(new UnlockBehaviourCommand(trackedRide));
		CommandController.Instance.multiplayerController?.sendHideCursor();
		killGhost();
		if (priceTag != null)
		{
			Destroy(priceTag.gameObject);
		}
		foreach (SegmentSettingsUI specialSegmentSettingsUI in specialSegmentSettingsUIs)
		{
			Destroy(specialSegmentSettingsUI.gameObject);
		}
		specialSegmentSettingsUIs.Clear();
		// Train settings are refreshed only if this builder held the lock; a ride that is closed
		// also has its vehicles, the preview train among them, despawned.
		if (trackedRide != null && isEditing)
		{
			trackedRide.triggerOnTrainSettingsMightHaveChanged();
			if (trackedRide.state == Attraction.State.CLOSED)
			{
				trackedRide.despawnVehicles();
			}
		}
		if (trackedRide != null)
		{
			if (trackedRide.Track != null)
			{
				foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
				{
					// Null entries in the segment list are skipped before the highlight is
					// removed.
					if (!(trackSegment == null))
					{
						Utility.destroyMaterialManager(trackSegment.transform, selectedSegmentHighlightTag, true);
					}
				}
			}
			trackedRide.Track.OnAddTrackSegment -= onAddSegment;
			trackedRide.Track.OnTrackSegmentAddedAndInitialized -= onTrackSegmentAddedAndInitialized;
			trackedRide.Track.OnRemoveTrackSegment -= onRemoveSegment;
			trackedRide.OnStateChanged.mainThreadEvent -= onRideStateChanged;
			trackedRide.OnKilled -= onRideKilled;
			trackedRide.onRideCameraAdded -= onRideCameraAdded;
			trackedRide.onStopEditing();
		}
		// Pending command callbacks are detached so a command finishing after editing stopped does
		// not re-enable the panel.
		foreach (AbstractCommand waitingForAddRemoveSegmentCommandCompletion in waitingForAddRemoveSegmentCommandCompletions)
		{
			waitingForAddRemoveSegmentCommandCompletion.onAfterCommandRun -= onAddRemoveSegmentCommandCompleted;
		}
		waitingForAddRemoveSegmentCommandCompletions.Clear();
		isEditing = false;
		if (canvasGroup != null)
		{
			canvasGroup.interactable = isEditing;
		}
	}

	/// <summary>
	/// When the edited ride is removed, editing stops; if the ride's prefab can be found by its
	/// reference name, a TrackedRideBuilder for that prefab replaces the active builder, otherwise
	/// the window closes.
	/// </summary>
	private void onRideKilled(SerializedMonoBehaviour ride)
	{
		onStopEditing();
		TrackedRide trackedRidePrefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(ride.getReferenceName()) as TrackedRide;
		if (trackedRidePrefab != null)
		{
			TrackedRideBuilder trackedRideBuilder = Instantiate(ScriptableSingleton<AssetManager>.Instance.trackedRideBuilderGO);
			trackedRideBuilder.setBuiltObject(trackedRidePrefab);
			stopActiveBuilder();
			activeBuilder = trackedRideBuilder;
		}
		else
		{
			GetComponentInParent<UIWindowFrame>().close();
		}
	}

	public void onStartEditing(TrackedRide trackedRide)
	{
		// Editing starts at the first segment not connected to the next one, which is the open
		// end. A fully closed track leaves openEndPosition at 0.
		int openEndPosition = 0;
		for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
		{
			if (!trackedRide.Track.trackSegments[i].isConnectedToNextSegment)
			{
				openEndPosition = i;
				break;
			}
		}
		// Example: four segments where only segment 2 is not connected to its successor give
		// openEndPosition 2.
		onStartEditing(trackedRide, openEndPosition);
	}

	/// <summary>
	/// Starts editing at a given segment; an index past the end is only logged. When that segment
	/// is already joined to its successor there is no open end there, so the builder switches to
	/// SELECTION and calls moveTrackCursorPosition(0) to highlight it without moving.
	/// </summary>
	public void onStartEditingAt(TrackedRide trackedRide, int trackCursorPosition)
	{
		if (trackedRide == null)
		{
			Debug.LogWarning("Can't edit this ride - it's null.");
		}
		else if (trackCursorPosition >= trackedRide.Track.trackSegments.Count)
		{
			Debug.LogWarning("Can't edit track at position " + trackCursorPosition + " - track isn't this long.");
		}
		else
		{
			onStartEditing(trackedRide, trackCursorPosition);
			if (trackedRide.Track.trackSegments[trackCursorPosition].isConnectedToNextSegment)
			{
				mode = Mode.SELECTION;
				moveTrackCursorPosition(0);
			}
		}
	}

	/// <summary>
	/// Prepares the panel for a ride and requests the edit lock; editing only becomes active in
	/// onStartEditingLockSuccess. Everything that depends on the ride's abilities is set here:
	/// banking limits, module visibility, slope buttons, special segment entries, width slider and
	/// angle marks.
	/// </summary>
	private void onStartEditing(TrackedRide trackedRide, int trackCursorPosition)
	{
		// Switching straight from one ride to another first tears down the previous session.
		if (isEditing)
		{
			onStopEditing();
		}
		// Removing before adding keeps exactly one subscription even when this method runs
		// repeatedly.
		gameController.park.lockManager.onBehaviourLockFailed -= onStartEditingLockFailed;
		gameController.park.lockManager.onBehaviourLocked -= onStartEditingLockSuccess;
		this.trackedRide = trackedRide;
		visualizerSelectionDropdown.setTrackedRide(trackedRide);
		wasClosedTrack = trackedRide.Track.isClosedTrack;
		gameController.park.lockManager.onBehaviourLockFailed += onStartEditingLockFailed;
		gameController.park.lockManager.onBehaviourLocked += onStartEditingLockSuccess;
		// The panel stays non-interactable until the lock answer arrives.
		isEditing = false;
		canvasGroup.interactable = isEditing;
		// The lock request; its answer comes back through onBehaviourLocked or
		// onBehaviourLockFailed.
		CommandController.Instance.addCommand(new TrackedRideStartEditingCommand(trackedRide));
		this.trackCursorPosition = trackCursorPosition;
		bankingAngleSlider.angleLimit = trackedRide.maxBankingAngle;
		// The banking slider is shown inverted whenever the mesh generator's getInverted returns
		// anything other than 1.
		bankingAngleSlider.inverted = trackedRide.meshGenerator.getInverted() != 1;
		bankingModule.SetActive(trackedRide.maxBankingAngle != 0);
		// The direction angle module needs DLC1 owned and enabled or a build challenge scenario,
		// and in either case a ride that can change its direction angle.
		angleModule.SetActive((DLC.isOwnedAndEnabledInCurrentPark(DLC_ID.DLC1) || GameController.Instance.park.scenario is BuildChallengeScenario) && trackedRide.canChangeDirectionAngle);
		foreach (SlopeButton slopeButton in slopeButtons)
		{
			bool fitsRange = true;
			bool fitsUpRange = true;
			bool fitsDownRange = true;
			// fitsUpRange is whether the slope's size fits the ride's upward range,
			// fitsDownRange whether it fits the downward range, and fitsRange is the one that
			// applies to this button's direction.
			fitsUpRange = Mathf.Abs(slopeButton.deltaHeight) <= trackedRide.maxDeltaHeightUp && Mathf.Abs(slopeButton.deltaHeight) >= trackedRide.minDeltaHeightUp;
			fitsDownRange = Mathf.Abs(slopeButton.deltaHeight) <= trackedRide.maxDeltaHeightDown && Mathf.Abs(slopeButton.deltaHeight) >= trackedRide.minDeltaHeightDown;
			fitsRange = ((!(slopeButton.deltaHeight > 0f)) ? fitsDownRange : fitsUpRange);
			// When both ranges agree the button is simply shown or hidden. When they disagree it
			// stays in the layout but is disabled and made transparent if it does not fit.
			// Example: up range 1..2, down range 0.5..1 and a +2 button give fitsUpRange true,
			// fitsDownRange false, fitsRange true, so it stays visible and enabled.
			if (fitsUpRange == fitsDownRange)
			{
				slopeButton.toggle.gameObject.SetActive(fitsRange);
				slopeButton.toggle.enabled = fitsRange;
				slopeButton.tooltip.enabled = fitsRange;
				slopeButton.toggle.image.color = new Color(1f, 1f, 1f, 1f);
				continue;
			}
			slopeButton.toggle.enabled = fitsRange;
			slopeButton.tooltip.enabled = fitsRange;
			if (!fitsRange)
			{
				slopeButton.toggle.image.color = new Color(0f, 0f, 0f, 0f);
			}
			else
			{
				slopeButton.toggle.image.color = new Color(1f, 1f, 1f, 1f);
			}
		}
		// Modifier and attachment toggles are shown only for rides that support them; some follow
		// a capability flag, others the ride's type.
		liftToggle.gameObject.SetActive(trackedRide.canHaveLifts);
		brakeToggle.gameObject.SetActive(trackedRide.canHaveBrakes);
		blockBrakeToggle.gameObject.SetActive(trackedRide.canHaveBlockBrakes);
		holdingBrakeToggle.gameObject.SetActive(trackedRide.canHaveHoldingBrakes);
		launchToggle.gameObject.SetActive(trackedRide.canHaveLSM);
		changeCarRotationToggle.gameObject.SetActive(trackedRide.canChangeCarRotation);
		buildRideCameraToggle.gameObject.SetActive(trackedRide.canBuildRideCamera);
		buildJeepRideBumpButton.gameObject.SetActive(trackedRide is JeepRide);
		buildJeepRideBumpTallButton.gameObject.SetActive(trackedRide is JeepRide);
		buildRiverRapidsBumperToggle.gameObject.SetActive(trackedRide is RiverRapids);
		rapidsToggle.gameObject.SetActive(trackedRide is RiverRapids);
		waterfallsLeftToggle.gameObject.SetActive(trackedRide is RiverRapids);
		waterfallsRightToggle.gameObject.SetActive(trackedRide is RiverRapids);
		buildSplashBattleTargetButton.gameObject.SetActive(trackedRide is SplashBattle);
		changeCannonAimLockToggle.gameObject.SetActive(trackedRide is SplashBattle);
		changeSpinLockToggle.gameObject.SetActive(trackedRide.canChangeSpinLock);
		magneticKickerToggle.gameObject.SetActive(trackedRide.canBuildMagneticKickers);
		changeTrainTargetVelocityToggle.gameObject.SetActive(trackedRide.canChangeTargetVelocityPerSegment);
		// Any segment builder toggle left on from a previous session is switched off.
		segmentBuildersToggleGroup.SetAllTogglesOff();
		// Special segment entries are rebuilt from scratch for each ride.
		foreach (Transform child in specialSegmentContentPanel)
		{
			Destroy(child.gameObject);
		}
		List<TrackBuilderSpecialSegmentEntry> entries = new List<TrackBuilderSpecialSegmentEntry>();
		foreach (SpecialSegmentSettings specialSegmentSettings in ScriptableSingleton<AssetManager>.Instance.specialSegments)
		{
			// An entry is skipped when its DLC is not owned and enabled (outside build
			// challenges), when the ride lacks that special segment, or when it is inverted and
			// the ride cannot bank past 90 degrees, unless NO_TRACKBUILDER_RESTRICTIONS is set.
			if (!DLC.isOwnedAndEnabledInCurrentPark(specialSegmentSettings.dlc) && !(GameController.Instance.park.scenario is BuildChallengeScenario))
			{
				continue;
			}
			if (!trackedRide.specialSegments.hasSpecialSegment(specialSegmentSettings))
			{
				continue;
			}
			if (specialSegmentSettings.isInverted && trackedRide.maxBankingAngle <= 90 && !Global.NO_TRACKBUILDER_RESTRICTIONS)
			{
				continue;
			}
			TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry = Instantiate(specialSegmentEntryGO);
			trackBuilderSpecialSegmentEntry.toggle.group = specialSegmentToggleGroup;
			// Each entry gets the same confirm-to-build and click-to-refresh handlers as the curve
			// and slope buttons.
			trackBuilderSpecialSegmentEntry.toggle.OnConfirmClick += build;
			trackBuilderSpecialSegmentEntry.toggle.OnHasBeenChangedThroughClick += delegate
			{
				generateNewGhost(true);
			};
			trackBuilderSpecialSegmentEntry.trackBuilder = this;
			trackBuilderSpecialSegmentEntry.segmentSettings = specialSegmentSettings;
			trackBuilderSpecialSegmentEntry.transform.SetParent(specialSegmentContentPanel, false);
			entries.Add(trackBuilderSpecialSegmentEntry);
		}
		specialSegmentEntries = entries.ToArray();
		showHeightMarksToggle.isOn = Settings.Instance.trackBuilderShowHeightmarks;
		showGhostStatsToggle.isOn = Settings.Instance.trackBuilderShowGhostStats;
		// Regenerates the ghost at the starting cursor, which also runs updateBuildOptions and
		// setSegmentPrefab for the new ride.
		moveTrackCursorPosition(0);
		segmentWidthModule.SetActive(trackedRide.canChangeSegmentWidth);
		// The width slider range comes from the ride and its value from the cursor segment's end
		// width, so the next segment continues at that width.
		if (trackedRide.canChangeSegmentWidth)
		{
			segmentWidthSlider.minValue = trackedRide.minSegmentWidth;
			segmentWidthSlider.maxValue = trackedRide.maxSegmentWidth;
			TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
			segmentWidthSlider.value = trackSegment.specialValueSegmentEndWidth;
			trackSegmentSettings.segmentWidth = segmentWidthSlider.value;
		}
		// Called for every segment; addAnglemarkForSegment keeps only segments with no predecessor
		// whose start rotation is not a whole turn.
		for (int j = 0; j < trackedRide.Track.trackSegments.Count; j++)
		{
			addAnglemarkForSegment(trackedRide.Track.trackSegments[j]);
		}
		// Remove-then-add keeps a single subscription across repeated sessions on the same ride.
		trackedRide.onRideCameraAdded -= onRideCameraAdded;
		trackedRide.onRideCameraAdded += onRideCameraAdded;
	}

	/// <summary>
	/// Ride cameras added while editing are told they were placed in edit mode.
	/// </summary>
	private void onRideCameraAdded(RideCamera rideCamera)
	{
		rideCamera.onPlacedInEditMode();
	}

	/// <summary>
	/// Runs when the lock manager grants a lock and acts only on this player's lock of this ride:
	/// it activates editing, hooks track and ride events and adds the preview train.
	/// </summary>
	private void onStartEditingLockSuccess(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer player)
	{
		// In multiplayer, locks granted to other players are ignored.
		if (CommandController.Instance.isInMultiplayerMode() && player != CommandController.Instance.multiplayerController.ownState.player)
		{
			Debug.Log("skip other player track builder lock success: " + serializedMonoBehaviour);
			return;
		}
		if (serializedMonoBehaviour != trackedRide)
		{
			return;
		}
		// Both lock handlers are removed once an answer for this ride arrives.
		gameController.park.lockManager.onBehaviourLockFailed -= onStartEditingLockFailed;
		gameController.park.lockManager.onBehaviourLocked -= onStartEditingLockSuccess;
		trackedRide.onStartEditing();
		isEditing = true;
		canvasGroup.interactable = isEditing;
		trackedRide.Track.OnAddTrackSegment += onAddSegment;
		trackedRide.Track.OnTrackSegmentAddedAndInitialized += onTrackSegmentAddedAndInitialized;
		trackedRide.Track.OnRemoveTrackSegment += onRemoveSegment;
		trackedRide.OnStateChanged.mainThreadEvent += onRideStateChanged;
		trackedRide.OnKilled += onRideKilled;
		// The preview train is initialized below, once marked as a preview, and never saved. It is removed
		// again through despawnVehicles when editing stops in planning.
		Train train = trackedRide.addTrain(trackedRide.trainGO, initialize: false);
		train.isPreview = true;
		train.dontSerialize = true;
		// GhostTrainControl is attached and configured before train.Initialize is called, and its
		// stats visibility follows the toggle.
		ghostTrainControl = train.gameObject.AddComponent<GhostTrainControl>();
		ghostTrainControl.ghostMaterial = ghostTrainMaterial;
		ghostTrainControl.showStats(showGhostStatsToggle.isOn);
		train.Initialize();
		train.setRestraintsClosed();
	}

	/// <summary>
	/// Handles a refused lock. In multiplayer, failures reported for this same player are ignored;
	/// otherwise an error names the player holding the lock when their state is known, the session
	/// is torn down and the window closes.
	/// </summary>
	private void onStartEditingLockFailed(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer player)
	{
		if (CommandController.Instance.isInMultiplayerMode() && player == CommandController.Instance.multiplayerController.ownState.player)
		{
			Debug.Log("skip same player track builder lock failed: " + serializedMonoBehaviour);
			return;
		}
		if (serializedMonoBehaviour != trackedRide)
		{
			return;
		}
		if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(player.getID(), out var networkState))
		{
			ErrorMessageController.showErrorMessage(GlobalStrings.getTrackAlreadyBeingEditedString(networkState.formattedPlayerName));
		}
		else
		{
			ErrorMessageController.showErrorMessage(GlobalStrings.getTrackAlreadyBeingEditedString());
		}
		gameController.park.lockManager.onBehaviourLockFailed -= onStartEditingLockFailed;
		gameController.park.lockManager.onBehaviourLocked -= onStartEditingLockSuccess;
		Debug.LogWarning("Cannot edit track " + trackedRide?.ToString() + ". Is locked by #" + player.getID());
		isEditing = false;
		canvasGroup.interactable = isEditing;
		onStopEditing();
		removeHeightmarks();
		removeAnglemarks();
		stopActiveBuilder();
		GetComponentInParent<UIWindowFrame>().close();
	}

	/// <summary>
	/// Editing goes on only while the ride is closed; any state change that leaves it not closed,
	/// or a missing ride, closes the window.
	/// </summary>
	private void onRideStateChanged(Attraction.State previousState)
	{
		if (trackedRide == null || trackedRide.state != Attraction.State.CLOSED)
		{
			GetComponentInParent<UIWindowFrame>().close();
		}
	}

	/// <summary>
	/// Copies one settings panel's values into trackSegmentSettings.trackSpecialSegmentSettings,
	/// picking fields by the panel's type; panels of other types change nothing. The result is then
	/// applied to the segment being edited.
	/// </summary>
	public void applySettingsFromUI(SegmentSettingsUI settingsUI)
	{
		switch (settingsUI)
		{
		// Pattern cases are tested top to bottom and the first match wins.
		case ChangeCarRotationSettingsUI changeCarRotationSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.carRotationAngle = changeCarRotationSettingsUI.rotationAngle;
			break;
		case ChangeTrainTargetVelocitySettingsUI changeTrainTargetVelocitySettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.trainTargetVelocity = changeTrainTargetVelocitySettingsUI.targetVelocity;
			break;
		case LaunchSpeedSettingsUI launchSpeedSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.launchSpeed = launchSpeedSettingsUI.targetSpeed;
			break;
		case LSMLaunchSpeedSettingsUI lSMLaunchSpeedSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.launchSpeed = lSMLaunchSpeedSettingsUI.targetSpeed;
			trackSegmentSettings.trackSpecialSegmentSettings.launchAcceleration = lSMLaunchSpeedSettingsUI.targetAcceleration;
			break;
		case HoldingBrakeSettingsUI holdingBrakeSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.holdingBrakeDuration = holdingBrakeSettingsUI.holdingDuration;
			break;
		case BlockBrakeSettingsUI blockBrakeSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.maxSpeed = blockBrakeSettingsUI.maxSpeed;
			trackSegmentSettings.trackSpecialSegmentSettings.hasSpeedLimit = blockBrakeSettingsUI.actAsTrimBrake;
			break;
		case BrakeSettingsUI brakeSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.maxSpeed = brakeSettingsUI.maxSpeed;
			break;
		case ElevatorStraightSettingsUI elevatorStraightSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.elevatorHeight = elevatorStraightSettingsUI.elevatorHeight;
			trackSegmentSettings.trackSpecialSegmentSettings.duration = elevatorStraightSettingsUI.duration;
			trackSegmentSettings.trackSpecialSegmentSettings.elevatorReversing = elevatorStraightSettingsUI.reversing;
			break;
		case HelixSettingsUI helixSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.deltaHeight = helixSettingsUI.deltaHeight;
			break;
		case HalfLoopSettingsUI halfLoopSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.offset = halfLoopSettingsUI.offset;
			break;
		case TurntableSettingsUI turntableSettingsUI:
			trackSegmentSettings.trackSpecialSegmentSettings.reversing = turntableSettingsUI.reversing;
			break;
		}
		// In SELECTION the target is a built segment, so the change goes through a command; in
		// EDIT it is the local ghost, changed directly, and the null-conditional call covers a
		// missing ghost.
		if (mode == Mode.SELECTION)
		{
			CommandController.Instance.addCommand(new TrackedRideApplySegmentSettingsCommand(getEditingTrackSegment(), trackSegmentSettings.trackSpecialSegmentSettings));
		}
		else
		{
			getEditingTrackSegment()?.applySpecialSegmentSettings(trackSegmentSettings.trackSpecialSegmentSettings);
		}
	}

	/// <summary>
	/// The highlight colour pulses between 0.5 and 1.5 times white as ghostPulse changes; sin 1
	/// gives 1.5. The Remove button is handled only when no input field has focus and both the
	/// remove panel and the whole builder are interactable, so it is ignored while a command is
	/// pending.
	/// </summary>
	protected void Update()
	{
		currentlySelectedSegmentMaterialInstance.color = Color.white * (1f + Mathf.Sin(ghostPulse) * 0.5f);
		if (Input.GetButtonDown("Remove") && !UIUtility.isInputFieldFocused() && removePanel.interactable && canvasGroup.interactable)
		{
			remove();
		}
	}

	/// <summary>
	/// Debug panel drawn only when drawDebugUI is on: a stats column and a column of build buttons
	/// that set trackSegmentSettings and the prefab directly before regenerating the ghost.
	/// </summary>
	private void OnGUI()
	{
		if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
		{
			return;
		}
		if (trackedRide != null && showStats)
		{
			GUILayout.BeginArea(new Rect(Screen.width - 480, 0f, 220f, Screen.height));
			scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
			GUILayout.BeginVertical();
			if (trackedRide.Track.trains.Count > 0)
			{
				// Multiplying metres per second by 3.6 gives km/h; e.g. 10 becomes 36.
				GUILayout.Label("Velocity: " + (trackedRide.Track.trains[0].velocity * 3.6f).ToString("#.00") + "km/h");
			}
			GUILayout.Label("Excitement: " + trackedRide.stats.ratingExcitement);
			GUILayout.Label("Intensity: " + trackedRide.stats.ratingIntensity);
			GUILayout.Label("Nausea: " + trackedRide.stats.ratingNausea);
			GUILayout.Label("Velocity (max): " + (trackedRide.stats.maxVelocity * 3.6f).ToString("#.00") + "km/h");
			GUILayout.Label("Velocity (avg): " + (trackedRide.stats.averageVelocity * 3.6f).ToString("#.00") + "km/h");
			GUILayout.Label("Vertical G (min): " + trackedRide.stats.minVertG.ToString("#.00"));
			GUILayout.Label("Vertical G (max): " + trackedRide.stats.maxVertG.ToString("#.00"));
			GUILayout.Label("Lateral G (min): " + trackedRide.stats.minLatG.ToString("#.00"));
			GUILayout.Label("Lateral G (max): " + trackedRide.stats.maxLatG.ToString("#.00"));
			GUILayout.Label("Longitudinal G (min): " + trackedRide.stats.minLongG.ToString("#.00"));
			GUILayout.Label("Longitudinal G (max): " + trackedRide.stats.maxLongG.ToString("#.00"));
			GUILayout.Label("Drops: " + trackedRide.stats.drops);
			GUILayout.Label("Inversions: " + trackedRide.stats.inversions);
			GUILayout.Label("Head Choppers: " + trackedRide.stats.headChoppers);
			GUILayout.Label("Air Time: " + trackedRide.stats.airTime + "s");
			GUILayout.Label("Length: " + trackedRide.stats.rideLengthDistance + "m");
			GUILayout.Label("Length (underground): " + trackedRide.stats.rideLengthDistanceUnderground + "m");
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}
		GUILayout.BeginArea(new Rect(Screen.width - 240, 0f, 240f, Screen.height));
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Coaster");
		Settings.Instance.trackBuilderShowHeightmarks = GUILayout.Toggle(Settings.Instance.trackBuilderShowHeightmarks, "Heightmarks");
		GUILayout.EndHorizontal();
		if (GUILayout.Button("Build"))
		{
			build();
		}
		if (GUILayout.Button("Remove"))
		{
			remove();
		}
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		if (GUILayout.Button("Straight"))
		{
			setCurve(0);
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Left"))
		{
			setCurve(-90);
		}
		if (GUILayout.Button("Right"))
		{
			setCurve(90);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Left45"))
		{
			setCurve(-45);
		}
		if (GUILayout.Button("Right45"))
		{
			setCurve(45);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 1f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -1f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up 1/2"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 0.5f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down 1/2"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -0.5f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up 1/4"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 0.25f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down 1/4"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -0.25f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Up 1/8"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = 0.125f;
			generateNewGhost();
		}
		if (GUILayout.Button("Down 1/8"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
			trackSegmentSettings.deltaHeight = -0.125f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Brake"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Brake);
			generateNewGhost();
		}
		if (GUILayout.Button("BlockBrake"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.BlockBrake);
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Loop"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Loop);
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("CorkLeft"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Corkscrew);
			trackSegmentSettings.curveAngle = -90f;
			generateNewGhost();
		}
		if (GUILayout.Button("CorkRight"))
		{
			currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Corkscrew);
			trackSegmentSettings.curveAngle = 90f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		bool lifthillOn = GUILayout.Toggle(trackSegmentSettings.hasSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL), "Lifthill");
		if (lifthillOn != trackSegmentSettings.hasSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL))
		{
			trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL, lifthillOn);
			generateNewGhost();
		}
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		GUILayout.Label("Size");
		GUILayout.BeginHorizontal();
		int previousSize = trackSegmentSettings.size;
		// TryParse writes 0 on failure, so text that is not a number counts as a change and is
		// raised to 1.
		int.TryParse(GUILayout.TextField(trackSegmentSettings.size.ToString()), out trackSegmentSettings.size);
		if (trackSegmentSettings.size != previousSize)
		{
			if (trackSegmentSettings.size < 1)
			{
				trackSegmentSettings.size = 1;
			}
			generateNewGhost();
		}
		if (GUILayout.Button("+"))
		{
			trackSegmentSettings.size++;
			generateNewGhost();
		}
		if (GUILayout.Button("-"))
		{
			// The minus button cannot take the size below 1.
			trackSegmentSettings.size--;
			if (trackSegmentSettings.size < 1)
			{
				trackSegmentSettings.size = 1;
			}
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		GUILayout.Label("Banking Angle");
		GUILayout.BeginHorizontal();
		float previousDeltaRotation = trackSegmentSettings.deltaRotation;
		// Banking text is parsed the same way; a failed parse gives 0.
		float.TryParse(GUILayout.TextField(trackSegmentSettings.deltaRotation.ToString()), out trackSegmentSettings.deltaRotation);
		if (trackSegmentSettings.deltaRotation != previousDeltaRotation)
		{
			generateNewGhost();
		}
		if (GUILayout.Button("+"))
		{
			// Each press moves the banking by 5 degrees.
			trackSegmentSettings.deltaRotation += 5f;
			generateNewGhost();
		}
		if (GUILayout.Button("-"))
		{
			trackSegmentSettings.deltaRotation -= 5f;
			generateNewGhost();
		}
		GUILayout.EndHorizontal();
		if (GUILayout.Button("Open"))
		{
			trackedRide.setState(Attraction.State.OPENED);
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	/// <summary>
	/// True when building now would break a scenario goal against building while paused; the
	/// optional flag is not used here.
	/// </summary>
	protected virtual bool requiresConfirmation()
	{
		return GameController.Instance.park.scenario.goals.buildingWillFailNoBuildingWhilePausingGoal(out var optional);
	}

	/// <summary>
	/// UI entry point for building; when confirmation is needed, buildSegment runs only after the
	/// player confirms.
	/// </summary>
	public void build()
	{
		if (requiresConfirmation())
		{
			launchConfirmationWindow(delegate
			{
				buildSegment();
			});
		}
		else
		{
			buildSegment();
		}
	}

	/// <summary>
	/// Follow-up for a segment joining the track, called from onAddSegment: plays the sound, moves
	/// the cursor to the new segment, informs the validator, updates closed state and UI, and
	/// resets the one-shot toggles.
	/// </summary>
	private void onTrackSegmentAdded(TrackSegment4 trackSegment)
	{
		trackedRide.trackSpawnSound.play2D();
		// The cursor follows the new segment wherever the track placed it in the list.
		trackCursorPosition = trackedRide.Track.trackSegments.IndexOf(trackSegment);
		if (segmentValidator != null)
		{
			segmentValidator.onBuilt();
		}
		onAddOrRemoveTrackPiece(trackSegment, remove: false);
		// Closing the loop opens the ride's info window.
		if (trackedRide.Track.isClosedTrack)
		{
			trackedRide.onOpenInfoWindow();
		}
		// These per-segment toggles are cleared after each build; lift, trim brake, block brake
		// and launch stay on.
		changeCannonAimLockToggle.isOn = false;
		changeSpinLockToggle.isOn = false;
		changeCarRotationToggle.isOn = false;
		changeTrainTargetVelocityToggle.isOn = false;
		holdingBrakeToggle.isOn = false;
		// With -1, getNextSegmentPosition gives the previous index, wrapping to the last segment
		// from index 0.
		int nextSegmentPosition = getNextSegmentPosition(trackCursorPosition, -1);
		TrackSegment4 previousSegment = trackedRide.Track.trackSegments[nextSegmentPosition];
		// The lift is switched off at a crest: the previous segment climbed and the new one
		// descends.
		if (previousSegment != trackSegment && previousSegment.getDeltaHeight() > 0f && trackSegment.getDeltaHeight() < 0f)
		{
			liftToggle.isOn = false;
		}
	}

	/// <summary>
	/// Runs after the new segment is initialized. If it joined the following segment there is no
	/// open end left to build at, so it is highlighted and the builder enters SELECTION; the price
	/// tag floats away and the ghost is regenerated.
	/// </summary>
	private void onTrackSegmentAddedAndInitialized(TrackSegment4 trackSegment)
	{
		if (trackSegment.isConnectedToNextSegment)
		{
			Utility.attachMaterialManagerRecursive(trackSegment.transform, selectedSegmentHighlightTag, currentlySelectedSegmentMaterialInstance, null, false);
			mode = Mode.SELECTION;
		}
		if (priceTag != null)
		{
			priceTag.floatAwayFast();
			priceTag = null;
		}
		generateNewGhost(true);
	}

	/// <summary>
	/// After a removal the builder is back in EDIT; the UI follow-up is skipped when the track is
	/// now empty, since onAddOrRemoveTrackPiece indexes the segment list.
	/// </summary>
	private void onTrackSegmentRemoved(TrackSegment4 trackSegment)
	{
		destroySegmentSound.play2D();
		mode = Mode.EDIT;
		if (trackedRide.Track.trackSegments.Count > 0)
		{
			onAddOrRemoveTrackPiece(trackSegment, remove: true);
		}
	}

	/// <summary>
	/// Shows a confirmation whose message depends on whether the goal is optional; confirm and
	/// cancel both clear confirmationWindow. If the goal check no longer fails, the action runs at
	/// once with a warning.
	/// </summary>
	protected virtual void launchConfirmationWindow(ConfirmationWindow.OnConfirmedHandler onConfirmedHandler)
	{
		if (GameController.Instance.park.scenario.goals.buildingWillFailNoBuildingWhilePausingGoal(out var optional))
		{
			string message = ((!optional) ? GlobalStrings.BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL : GlobalStrings.BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL_OPTIONAL);
			confirmationWindow = ConfirmationWindow.launch(message, delegate
			{
				confirmationWindow = null;
				onConfirmedHandler();
			}, delegate
			{
				confirmationWindow = null;
			});
		}
		else
		{
			Debug.LogWarning("Builder required a confirmation but did not open any window");
			onConfirmedHandler();
		}
	}

	/// <summary>
	/// Validates the ghost and sends the build command. The checks merge the segment's own
	/// canBuild, the validator's rules and affordability; on failure the message is shown and
	/// colliding objects are highlighted.
	/// </summary>
	private void buildSegment()
	{
		// No ghost exists in SELECTION, so building there is refused.
		if (ghost == null)
		{
			ErrorMessageController.showErrorMessage(I18N.GetString("You can only build track segments at the front end of the track."));
			return;
		}
		segmentBuildersToggleGroup.SetAllTogglesOff();
		BuildableObject.CanBuild before;
		// Settings panels are flushed into trackSegmentSettings first, so the command is created
		// from their current values.
		foreach (SegmentSettingsUI specialSegmentSettingsUI in specialSegmentSettingsUIs)
		{
			applySettingsFromUI(specialSegmentSettingsUI);
		}
		before = ghostSegment.canBuild();
		if (segmentValidator != null)
		{
			before.merge(segmentValidator.canBuildSegment(ghostSegment));
		}
		// Money is checked only when everything else passed, so its message never replaces an
		// earlier reason.
		if (before.result && !GameController.Instance.park.parkInfo.mayDoPurchase(ghostSegment.getRealPrice()))
		{
			before.result = false;
			before.message = GlobalStrings.NOT_ENOUGH_MONEY;
		}
		if (before.result)
		{
			TrackedRideBuildSegmentCommand trackedRideBuildSegmentCommand = new TrackedRideBuildSegmentCommand(trackedRide, trackCursorPosition, trackSegmentSettings);
			// The panel stays disabled until onAddRemoveSegmentCommandCompleted sees this command
			// finish.
			canvasGroup.interactable = false;
			waitingForAddRemoveSegmentCommandCompletions.Add(trackedRideBuildSegmentCommand);
			trackedRideBuildSegmentCommand.onAfterCommandRun += onAddRemoveSegmentCommandCompleted;
			CommandController.Instance.addCommand(trackedRideBuildSegmentCommand);
			return;
		}
		ErrorMessageController.showErrorMessage(before.message);
		if (before.collidesWithObjects)
		{
			highlightCollidingObjects(new BuildableObject[1] { ghostSegment });
		}
	}

	/// <summary>
	/// UI entry point for removal, behind the same confirmation gate as build.
	/// </summary>
	public void remove()
	{
		if (requiresConfirmation())
		{
			launchConfirmationWindow(delegate
			{
				removeSegment();
			});
		}
		else
		{
			removeSegment();
		}
	}

	/// <summary>
	/// Removes the segment under the cursor. The cursor steps back first, so afterwards it points
	/// at the segment before the removed one; e.g. cursor 3 becomes 2, and cursor 0 on five
	/// segments becomes 4.
	/// </summary>
	private void removeSegment()
	{
		if (trackedRide == null || trackCursorPosition < 0 || trackCursorPosition >= trackedRide.Track.trackSegments.Count)
		{
			return;
		}
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		// Segments the player may not destroy are refused with a message.
		if (!trackSegment.canBeDestroyedByPlayer())
		{
			ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
			return;
		}
		segmentBuildersToggleGroup.SetAllTogglesOff();
		trackCursorPosition = getNextSegmentPosition(trackCursorPosition, -1);
		TrackedRideRemoveSegmentCommand trackedRideRemoveSegmentCommand = new TrackedRideRemoveSegmentCommand(trackSegment);
		canvasGroup.interactable = false;
		waitingForAddRemoveSegmentCommandCompletions.Add(trackedRideRemoveSegmentCommand);
		trackedRideRemoveSegmentCommand.onAfterCommandRun += onAddRemoveSegmentCommandCompleted;
		CommandController.Instance.addCommand(trackedRideRemoveSegmentCommand);
	}

	/// <summary>
	/// Called after a build or remove command runs. Only commands flagged isOwnCommand restore
	/// interactivity, and only to the current isEditing value.
	/// </summary>
	private void onAddRemoveSegmentCommandCompleted(AbstractCommand command)
	{
		waitingForAddRemoveSegmentCommandCompletions.Remove(command);
		if (command.isOwnCommand)
		{
			canvasGroup.interactable = isEditing;
		}
	}

	/// <summary>
	/// Only a ghost rebuild is needed; setSegmentPrefab reads the direction toggle during it.
	/// </summary>
	public void onDirectionAngleChanged(bool forwards)
	{
		generateNewGhost();
	}

	/// <summary>
	/// Picking a slope switches off any special segment and segment builder toggle.
	/// </summary>
	public void onSelectedSlopeChanged(bool selected)
	{
		if (selected)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
			segmentBuildersToggleGroup.SetAllTogglesOff();
		}
	}

	public void setSlope(float deltaHeight)
	{
	}

	/// <summary>
	/// Picking a curve switches off any special segment and segment builder toggle.
	/// </summary>
	public void onSelectedCurveChanged(bool selected)
	{
		if (selected)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
			segmentBuildersToggleGroup.SetAllTogglesOff();
		}
	}

	public void setCurve(int angle)
	{
	}

	public void resetBankingAngle()
	{
		bankingAngleSlider.angle = 0;
	}

	/// <summary>
	/// Handler for the banking slider; the delta angle becomes the segment's deltaRotation and the
	/// ghost is rebuilt.
	/// </summary>
	public void onSetBankingDeltaAngle(int deltaAngle)
	{
		segmentBuildersToggleGroup.SetAllTogglesOff();
		trackSegmentSettings.deltaRotation = deltaAngle;
		generateNewGhost();
	}

	/// <summary>
	/// The width goes into the settings and the ghost is rebuilt to show it.
	/// </summary>
	public void onSetSegmentWidth(float segmentWidth)
	{
		segmentBuildersToggleGroup.SetAllTogglesOff();
		trackSegmentSettings.segmentWidth = segmentWidth;
		generateNewGhost();
	}

	/// <summary>
	/// Step buttons for segment size. A step that would reach 0 or below is ignored; otherwise the
	/// size is clamped to 1..the prefab's maximum. Example: size 3, maximum 4, delta +2 gives 4.
	/// </summary>
	public void changeSegmentSize(int delta)
	{
		segmentBuildersToggleGroup.SetAllTogglesOff();
		if (trackSegmentSettings.size + delta > 0)
		{
			trackSegmentSettings.size = Mathf.Clamp(trackSegmentSettings.size + delta, 1, currentSegmentPrefab.getMaximumSize());
			segmentSizeInputField.text = trackSegmentSettings.size.ToString();
			generateNewGhost(true);
		}
	}

	/// <summary>
	/// Stores the preference, then adds marks to every segment and the ghost, or removes all marks
	/// when turned off or with no ride loaded.
	/// </summary>
	public void changeShowHeightmarks(bool showHeightmarks)
	{
		Settings.Instance.trackBuilderShowHeightmarks = showHeightmarks;
		if (showHeightmarks && trackedRide != null)
		{
			for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
			{
				addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
			}
			if (ghostSegment != null)
			{
				HeightTooltip heightTooltip = addHeightmarkForSegment(ghostSegment);
				// The ghost's mark never scales and is shown at once.
				heightTooltip.canScale = false;
				heightTooltip.showInstantly();
			}
		}
		else
		{
			removeHeightmarks();
		}
	}

	public void follow()
	{
		if (trackedRide != null)
		{
			trackedRide.followCamera();
		}
	}

	/// <summary>
	/// Creates or reuses the height tooltip for a segment and places it at the track pivot; returns
	/// null when height marks are switched off.
	/// </summary>
	private HeightTooltip addHeightmarkForSegment(TrackSegment4 trackSegment)
	{
		if (!Settings.Instance.trackBuilderShowHeightmarks)
		{
			return null;
		}
		if (!heightMarks.TryGetValue(trackSegment, out var value))
		{
			value = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.heightTooltipGO);
			heightMarks.Add(trackSegment, value);
		}
		// Previews and segments joined to a predecessor are marked at their end (1); a segment
		// with no predecessor is marked at its start (0).
		float p = (((trackSegment.isPreview || trackSegment.isConnectedToPreviousSegment) ? 1f : 0f));
		Vector3 pointRaw = trackSegment.getPointRaw(p);
		Vector3 edgePosition = trackedRide.meshGenerator.getTrackPivot(pointRaw, trackSegment.getNormal(p));
		value.setData(edgePosition, TextUtility.formatHeightmark(pointRaw.y));
		// Interior segments (joined on both sides) whose ends differ by at most 0.1 in height, or
		// whose direction is not near level (|y| of 0.1 or more), get a scalable mark that starts
		// hidden; other segments show theirs at once. Example: an interior climb from height 2 to
		// 3 that ends level shows its mark.
		if (trackSegment.isConnectedToNextSegment && trackSegment.isConnectedToPreviousSegment && (!(Mathf.Abs(trackSegment.getStartpoint().y - trackSegment.getEndpoint().y) > 0.1f) || !(Mathf.Abs(trackSegment.getDirection().y) < 0.1f)))
		{
			value.canScale = true;
			value.enableButHide();
		}
		else
		{
			value.canScale = false;
			value.showInstantly();
		}
		return value;
	}

	/// <summary>
	/// Adds a banking-angle tooltip at the start of a segment that is not a preview, has no
	/// predecessor and whose start rotation is not a whole turn; 0 or 360 gets none, 45 gets one.
	/// Returns null otherwise.
	/// </summary>
	private AngleTooltip addAnglemarkForSegment(TrackSegment4 trackSegment)
	{
		float segmentStartRotation = trackSegment.getSegmentStartRotation();
		if (!trackSegment.isPreview && !trackSegment.isConnectedToPreviousSegment && segmentStartRotation % 360f != 0f)
		{
			if (!angleMarks.TryGetValue(trackSegment, out var value))
			{
				value = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.angleTooltipGO);
				angleMarks.Add(trackSegment, value);
			}
			float spawnPoint = 0f;
			Vector3 pointPos = trackSegment.getPoint(spawnPoint) - Vector3.up * 0.001f;
			Vector3 trackPivot = trackedRide.meshGenerator.getTrackPivot(pointPos, trackSegment.getNormal(spawnPoint));
			value.setData(trackPivot, segmentStartRotation);
			value.showInstantly();
			return value;
		}
		return null;
	}

	/// <summary>
	/// Destroys and forgets the tooltip for one segment; nothing happens if it has none.
	/// </summary>
	private void removeHeightmarkForSegment(TrackSegment4 trackSegment)
	{
		if (heightMarks.ContainsKey(trackSegment))
		{
			Destroy(heightMarks[trackSegment].gameObject);
			heightMarks.Remove(trackSegment);
		}
	}

	/// <summary>
	/// Destroys and forgets the angle tooltip for one segment; nothing happens if it has none.
	/// </summary>
	private void removeAnglemarkForSegment(TrackSegment4 trackSegment)
	{
		if (angleMarks.ContainsKey(trackSegment))
		{
			Destroy(angleMarks[trackSegment].gameObject);
			angleMarks.Remove(trackSegment);
		}
	}

	/// <summary>
	/// Kills each tooltip, then empties the dictionary so marks are recreated on demand.
	/// </summary>
	private void removeHeightmarks()
	{
		foreach (HeightTooltip value in heightMarks.Values)
		{
			value.kill();
		}
		heightMarks.Clear();
	}

	private void removeAnglemarks()
	{
		foreach (AngleTooltip value in angleMarks.Values)
		{
			value.kill();
		}
		angleMarks.Clear();
	}

	/// <summary>
	/// Stores the preference and updates the preview train's stats display, if one exists.
	/// </summary>
	public void changeShowGhostStats(bool showGhostStats)
	{
		Settings.Instance.trackBuilderShowGhostStats = showGhostStats;
		if (ghostTrainControl != null)
		{
			ghostTrainControl.showStats(showGhostStats);
		}
	}

	/// <summary>
	/// Replaces any secondary builder with the ride's entrance builder.
	/// </summary>
	public void startBuildingEntrance()
	{
		stopActiveBuilder();
		segmentBuildersToggleGroup.SetAllTogglesOff();
		activeBuilder = trackedRide.getNewEntranceBuilderInstance();
	}

	public void startBuildingExit()
	{
		stopActiveBuilder();
		segmentBuildersToggleGroup.SetAllTogglesOff();
		activeBuilder = trackedRide.getNewExitBuilderInstance();
	}

	/// <summary>
	/// Each attachment toggle stops the current secondary builder; turning it on starts a builder
	/// for the attachment prefab and hands it the ride.
	/// </summary>
	public void toggleBuildingRiverRapidsBumper(bool enabled)
	{
		stopActiveBuilder();
		if (enabled)
		{
			activeBuilder = ScriptableSingleton<AssetManager>.Instance.getPrefab<BuildableObject>(Prefabs.RiverRapidsBumper).instantiateBuilder();
			(activeBuilder as TrackAttachmentBuilder).trackedRide = trackedRide;
		}
	}

	public void toggleBuildingJeepRideBump(bool enabled)
	{
		stopActiveBuilder();
		if (enabled)
		{
			activeBuilder = ScriptableSingleton<AssetManager>.Instance.getPrefab<BuildableObject>(Prefabs.JeepRideBump).instantiateBuilder();
			(activeBuilder as TrackAttachmentBuilder).trackedRide = trackedRide;
		}
	}

	public void toggleBuildingJeepRideBumpTall(bool enabled)
	{
		stopActiveBuilder();
		if (enabled)
		{
			activeBuilder = ScriptableSingleton<AssetManager>.Instance.getPrefab<BuildableObject>(Prefabs.JeepRideBumpTall).instantiateBuilder();
			(activeBuilder as TrackAttachmentBuilder).trackedRide = trackedRide;
		}
	}

	/// <summary>
	/// The ride camera builder is tied to the segment returned by getCurrentTrackSegment for the
	/// cursor.
	/// </summary>
	public void toggleBuildingRideCamera(bool enabled)
	{
		stopActiveBuilder();
		if (enabled)
		{
			TrackSegment4 currentTrackSegment = trackedRide.Track.getCurrentTrackSegment(trackCursorPosition, out var _);
			RideCameraBuilder rideCameraBuilder = ScriptableSingleton<AssetManager>.Instance.getPrefab<RideCamera>(Prefabs.RideCamera).instantiateBuilder() as RideCameraBuilder;
			rideCameraBuilder.trackSegment = currentTrackSegment;
			activeBuilder = rideCameraBuilder;
		}
	}

	public void toggleBuildingSplashBattleTarget(bool enabled)
	{
		stopActiveBuilder();
		if (enabled)
		{
			SplashBattleTargetBuilder splashBattleTargetBuilder = ScriptableSingleton<AssetManager>.Instance.getPrefab<SplashBattleTarget>(Prefabs.SplashBattleTarget).instantiateBuilder() as SplashBattleTargetBuilder;
			splashBattleTargetBuilder.splashBattle = trackedRide as SplashBattle;
			activeBuilder = splashBattleTargetBuilder;
		}
	}

	/// <summary>
	/// After an entrance is placed, an exit is started if the ride still needs one, otherwise
	/// another entrance if still needed.
	/// </summary>
	private void onBuildEntrance(SerializedMonoBehaviour builtObjectInstance)
	{
		if (trackedRide.requiresExit())
		{
			startBuildingExit();
		}
		else if (trackedRide.requiresEntrance())
		{
			startBuildingEntrance();
		}
	}

	/// <summary>
	/// After an exit is placed, an entrance is started if still needed, otherwise another exit if
	/// still needed.
	/// </summary>
	private void onBuildExit(SerializedMonoBehaviour builtObjectInstance)
	{
		if (trackedRide.requiresEntrance())
		{
			startBuildingEntrance();
		}
		else if (trackedRide.requiresExit())
		{
			startBuildingExit();
		}
	}

	/// <summary>
	/// Destroying the builder's GameObject ends it; the field is cleared so later checks see no
	/// builder.
	/// </summary>
	private void stopActiveBuilder()
	{
		if (activeBuilder != null)
		{
			Destroy(activeBuilder.gameObject);
			activeBuilder = null;
		}
	}

	/// <summary>
	/// Input field handler. Text that fails to parse (TryParse gives 0) or is not positive leaves
	/// the size alone and only rebuilds the ghost; an unchanged value returns without rebuilding; a
	/// value above the prefab maximum puts the maximum into the field and stores nothing here.
	/// Example: maximum 4 and input 6 put 4 in the field.
	/// </summary>
	public void onChangeSegmentSize(string value)
	{
		int result = 1;
		int.TryParse(value, out result);
		if (result > 0)
		{
			if (trackSegmentSettings.size == result)
			{
				return;
			}
			if (result > currentSegmentPrefab.getMaximumSize())
			{
				segmentSizeInputField.text = currentSegmentPrefab.getMaximumSize().ToString();
				return;
			}
			trackSegmentSettings.size = result;
		}
		generateNewGhost(true);
	}

	/// <summary>
	/// Turning the lift on clears special segments and segment builders; the ghost is rebuilt
	/// either way.
	/// </summary>
	public void changeUseLift(bool useLift)
	{
		if (useLift)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
			segmentBuildersToggleGroup.SetAllTogglesOff();
		}
		generateNewGhost();
	}

	/// <summary>
	/// Trim brakes force the straight toggle on.
	/// </summary>
	public void changeUseBrake(bool useBrake)
	{
		if (useBrake)
		{
			straightToggle.isOn = true;
		}
		generateNewGhost();
	}

	/// <summary>
	/// Block brakes also force the straight toggle on.
	/// </summary>
	public void changeUseBlockBrake(bool useBrake)
	{
		if (useBrake)
		{
			straightToggle.isOn = true;
		}
		generateNewGhost();
	}

	/// <summary>
	/// Station mode locks banking and width, saves and clears the slope and curve selections,
	/// clears modifiers and resets banking to 0. Turning it off restores the saved selections only
	/// if no special segment is active, then refreshes the options.
	/// </summary>
	public void changeUseStation(bool useStation)
	{
		bankingAngleSlider.interactable = !useStation;
		segmentWidthSlider.interactable = !useStation;
		if (useStation)
		{
			slopeToggleGroup.pushStateAndTurnOff();
			curveToggleGroup.pushStateAndTurnOff();
			segmentModifiersToggleGroup.SetAllTogglesOff();
			segmentBuildersToggleGroup.SetAllTogglesOff();
			bankingAngleSlider.angle = 0;
		}
		else if (!specialSegmentToggleGroup.AnyTogglesOn())
		{
			slopeToggleGroup.restoreState();
			curveToggleGroup.restoreState();
			updateBuildOptions();
		}
	}

	/// <summary>
	/// This handler and the ones below for cannon aim lock, magnetic kicker, spin lock, rapids,
	/// both decorations and target velocity share one rule: switching the modifier on switches the
	/// station off, and the ghost is rebuilt either way.
	/// </summary>
	public void changeUseChangeCarRotation(bool useChangeCarRotation)
	{
		if (useChangeCarRotation)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseChangeCannonAimLock(bool useChangeCannonAimLock)
	{
		if (useChangeCannonAimLock)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseMagneticKicker(bool useMagneticKicker)
	{
		if (useMagneticKicker)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUsSpinLock(bool useSpinLock)
	{
		if (useSpinLock)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseRapids(bool useRapids)
	{
		if (useRapids)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseDecorationLeft(bool useDecorationLeft)
	{
		if (useDecorationLeft)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseDecorationRight(bool useDecorationRight)
	{
		if (useDecorationRight)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	public void changeUseChangeTrainTargetVelocity(bool useChangeTrainTargetVelocity)
	{
		if (useChangeTrainTargetVelocity)
		{
			stationToggle.isOn = false;
		}
		generateNewGhost();
	}

	/// <summary>
	/// Launch behaves like the lift toggle: switching it on clears special segments and segment
	/// builders.
	/// </summary>
	public void changeUseLaunch(bool useLaunch)
	{
		if (useLaunch)
		{
			specialSegmentToggleGroup.SetAllTogglesOff();
			segmentBuildersToggleGroup.SetAllTogglesOff();
		}
		generateNewGhost();
	}

	/// <summary>
	/// A non-null special segment saves and clears the slope and curve selections along with
	/// modifiers and builders; null restores the saved selections if no special toggle remains on.
	/// </summary>
	public void changeUseSpecialSegment(SpecialSegmentSettings specialSegment)
	{
		if (specialSegment != null)
		{
			slopeToggleGroup.pushStateAndTurnOff();
			curveToggleGroup.pushStateAndTurnOff();
			segmentModifiersToggleGroup.SetAllTogglesOff();
			segmentBuildersToggleGroup.SetAllTogglesOff();
		}
		else if (!specialSegmentToggleGroup.AnyTogglesOn())
		{
			slopeToggleGroup.restoreState();
			curveToggleGroup.restoreState();
			updateBuildOptions();
		}
	}

	/// <summary>
	/// Choosing a downward slope while the cursor segment is flat or descending switches the lift
	/// off; a downward slope right after a climb keeps it. Example: cursor deltaHeight 0 and slope
	/// -1 turn the lift off.
	/// </summary>
	private void onSlopeSelected(float deltaHeight)
	{
		if (trackedRide.Track.trackSegments.Count != 0)
		{
			TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
			if (deltaHeight < 0f && trackSegment.getDeltaHeight() <= 0f)
			{
				liftToggle.isOn = false;
			}
		}
	}

	/// <summary>
	/// Rebuilds the preview segment after the cursor. updateBuildOptions runs first so toggles and
	/// currentSegmentPrefab match the settings; any secondary builder and the old ghost are
	/// removed. A new ghost is built only in EDIT, placed after the cursor segment and snapped
	/// toward the following one.
	/// </summary>
	public void generateNewGhost(bool snapDeltaAngle = false)
	{
		if (trackedRide == null)
		{
			return;
		}
		updateBuildOptions();
		stopActiveBuilder();
		killGhost();
		if (mode == Mode.EDIT)
		{
			ghost = new GameObject("Ghost");
			TrackSegment4 trackSegment = (ghostSegment = Instantiate(currentSegmentPrefab, ghost.transform));
			trackSegment.setTrack(trackedRide.Track);
			// The ghost is a preview: never refunded and never saved.
			trackSegment.canBeRefunded = false;
			trackSegment.dontSerialize = true;
			trackSegment.isPreview = true;
			trackSegment.initiateFromSettings(trackSegmentSettings, true);
			TrackSegment4 cursorSegment = trackedRide.Track.trackSegments[trackCursorPosition];
			if (trackedRide.Track.trackSegments.Count > 0)
			{
				trackSegment.initiateFromPreviousSegment(cursorSegment);
			}
			// The segment after the cursor wraps to index 0 at the end, so an open end snaps
			// toward the start of the track.
			TrackSegment4 nextSegment = trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition, 1)];
			trackSegment.autoSnap(nextSegment);
			trackSegment.calculateLengthAndNormals();
			// Banking snap onto the segment ahead. nextStartRotation is that segment's start
			// rotation and ghostEndRotation is the ghost's end rotation, both normalized to
			// -180..180. The difference is taken modulo 180 so a half-turn twist counts as no
			// difference. Example: nextStartRotation 90 and ghostEndRotation 0 give bankingDelta 90.
			if (snapDeltaAngle && trackSegment.isWithinSnapDistanceTo(nextSegment))
			{
				float nextStartRotation = MathUtility.normalizeAngle180(nextSegment.getSegmentStartRotation());
				float ghostEndRotation = MathUtility.normalizeAngle180(trackSegment.totalRotation);
				int bankingDelta = Mathf.RoundToInt(nextStartRotation % 180f - ghostEndRotation % 180f);
				if (trackedRide.maxBankingAngle >= 180)
				{
					bankingDelta = Mathf.RoundToInt(Mathf.DeltaAngle(ghostEndRotation, nextStartRotation));
				}
				if (bankingDelta != 0 && Mathf.Abs(bankingDelta) <= 90 * trackSegment.size)
				{
					bankingAngleSlider.angle = Mathf.RoundToInt(ghostEndRotation + (float)bankingDelta);
					return;
				}
			}
			// Likewise a width mismatch with the next segment moves the width slider and ends this
			// pass.
			if (trackedRide.canChangeSegmentWidth && trackSegment.isWithinSnapDistanceTo(nextSegment) && segmentWidthSlider.value != nextSegment.specialValueSegmentStartWidth)
			{
				segmentWidthSlider.value = nextSegment.specialValueSegmentStartWidth;
				return;
			}
			trackSegment.Initialize();
			if (Settings.Instance.trackBuilderShowHeightmarks)
			{
				HeightTooltip heightTooltip = addHeightmarkForSegment(trackSegment);
				heightTooltip.canScale = false;
				heightTooltip.showInstantly();
			}
			// The material shows buildability: the can't-build material when refused, the
			// intersect material when building would remove objects, the normal ghost material
			// otherwise.
			BuildableObject.CanBuild canBuild = ghostSegment.canBuild();
			Material material = ghostCantBuildMaterial;
			if (canBuild.result)
			{
				material = ((!canBuild.removesObjects) ? ghostMaterial : ghostIntersectMaterial);
			}
			clearGhostMaterial();
			turnIntoGhostMaterial(ghost.transform, material);
			// No price tag in the scenario editor; elsewhere the tag at the ghost's end point
			// shows the negated real price with a screen offset of (60, -20).
			if (!GameController.Instance.isInScenarioEditor)
			{
				if (priceTag == null)
				{
					priceTag = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
				}
				priceTag.screenOffset = new Vector3(60f, -20f, 0f);
				priceTag.worldPosition = trackSegment.getEndpoint();
				priceTag.setMoney(-ghostSegment.getRealPrice());
			}
			CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
			// One projector per crossed tile, centred on the tile (+0.5 on x and z) at height 20.
			// crossedSides values 3, 6, 12 and 9 choose the diagonal projector, each with its own
			// forward direction; any other value uses the square projector.
			foreach (CrossedTileInfo crossedTilesInfo in crossedTiles.crossedTilesInfo)
			{
				int crossedSides = crossedTiles.getCrossedSides(crossedTilesInfo.getWorldX(), crossedTilesInfo.getWorldZ());
				bool isDiagonal = false;
				Vector3 diagonalForward = Vector3.forward;
				if (crossedSides == 3)
				{
					isDiagonal = true;
					diagonalForward = Vector3.back;
				}
				else if (crossedSides == 6)
				{
					isDiagonal = true;
					diagonalForward = Vector3.right;
				}
				else if (crossedSides == 12)
				{
					isDiagonal = true;
					diagonalForward = Vector3.forward;
				}
				else if (crossedSides == 9)
				{
					isDiagonal = true;
					diagonalForward = Vector3.left;
				}
				GameObject gridCellProjector;
				if (isDiagonal)
				{
					gridCellProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellDiagonalProjectorGO);
					gridCellProjector.transform.forward = diagonalForward;
				}
				else
				{
					gridCellProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
				}
				gridCellProjector.transform.parent = ghost.transform;
				gridCellProjector.transform.position = new Vector3((float)crossedTilesInfo.getWorldX() + 0.5f, 20f, (float)crossedTilesInfo.getWorldZ() + 0.5f);
			}
			// The arrow sits at the ghost's end point, moved 0.15 against the end normal and 0.1
			// along the direction, and looks along the track with -endNormal as its up vector.
			GameObject directionIndicator = Instantiate(buildDirectionIndicatorGO);
			Vector3 direction = trackSegment.getDirection();
			Vector3 endNormal = trackSegment.getEndNormal().normalized;
			Transform indicatorTransform = directionIndicator.transform;
			indicatorTransform.parent = ghost.transform;
			indicatorTransform.position = trackSegment.getEndpoint() - endNormal * 0.15f + direction * 0.1f;
			indicatorTransform.rotation = Quaternion.LookRotation(direction, -endNormal);
			updateSegmentSettingsUI();
			// The camera pans only when the ghost's end point lies outside the screen.
			gameController.cameraController.panToIfOutsideScreenBounds(trackSegment.getPoint(1f));
		}
	}

	/// <summary>
	/// Moves the cursor by delta and picks the mode. Stepping forward from a selected segment not
	/// joined to its successor enters EDIT without moving; stepping back in SELECTION onto a
	/// segment with an open end moves there in EDIT; stepping back in EDIT from an open end keeps
	/// the cursor and selects that segment; otherwise the cursor moves and the mode follows whether
	/// the target joins its successor.
	/// </summary>
	public void moveTrackCursorPosition(int delta)
	{
		// All highlights are cleared first; the branches re-add one where needed.
		if (mode == Mode.SELECTION)
		{
			foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
			{
				Utility.destroyMaterialManager(trackSegment.transform, selectedSegmentHighlightTag, true);
			}
		}
		// A delta of 0 keeps the cursor in place and only re-evaluates the mode and highlight.
		int nextSegmentPosition = getNextSegmentPosition(trackCursorPosition, delta);
		TrackSegment4 cursorSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		TrackSegment4 nextTrackSegment = trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition, 1)];
		TrackSegment4 targetSegment = trackedRide.Track.trackSegments[nextSegmentPosition];
		TrackSegment4 segmentAfterTarget = trackedRide.Track.trackSegments[getNextSegmentPosition(nextSegmentPosition, 1)];
		if (delta > 0 && mode == Mode.SELECTION && !cursorSegment.isConnectedTo(nextTrackSegment))
		{
			mode = Mode.EDIT;
		}
		else if (delta < 0 && mode == Mode.SELECTION && !targetSegment.isConnectedTo(segmentAfterTarget))
		{
			mode = Mode.EDIT;
			trackCursorPosition = nextSegmentPosition;
		}
		else if (delta < 0 && mode == Mode.EDIT && !cursorSegment.isConnectedTo(nextTrackSegment))
		{
			Utility.attachMaterialManagerRecursive(cursorSegment.transform, selectedSegmentHighlightTag, currentlySelectedSegmentMaterialInstance, null, false);
			mode = Mode.SELECTION;
		}
		else
		{
			trackCursorPosition = nextSegmentPosition;
			if (targetSegment.isConnectedToNextSegment)
			{
				mode = Mode.SELECTION;
			}
			else
			{
				mode = Mode.EDIT;
			}
			if (mode == Mode.SELECTION)
			{
				Utility.attachMaterialManagerRecursive(targetSegment.transform, selectedSegmentHighlightTag, currentlySelectedSegmentMaterialInstance, null, false);
			}
		}
		// Underground mode may be forced on from the tunnel sample below the target segment's end
		// point.
		gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(targetSegment, targetSegment.getPoint(1f), targetSegment.getNormal(1f)));
		generateNewGhost(true);
		updateSegmentSettingsUI();
		// A selected segment has no ghost, so the price tag is removed.
		if (mode == Mode.SELECTION && priceTag != null)
		{
			Destroy(priceTag.gameObject);
			priceTag = null;
		}
	}

	/// <summary>
	/// Adds delta and wraps around the list: any negative result becomes the last index, then the
	/// modulo of the count applies. With five segments, 0 and -1 give 4, and 4 and +1 give 5 % 5 =
	/// 0. With no segments a negative result stays -1.
	/// </summary>
	private int getNextSegmentPosition(int currentPosition, int delta)
	{
		int position = currentPosition + delta;
		if (position < 0)
		{
			position = trackedRide.Track.trackSegments.Count - 1;
		}
		if (trackedRide.Track.trackSegments.Count > 0)
		{
			position %= trackedRide.Track.trackSegments.Count;
		}
		return position;
	}

	/// <summary>
	/// True when the planned segment slopes (|deltaHeight| over 0.1) and its slope differs from the
	/// cursor segment's by more than 0.01. Example: cursor 0 and planned 1 give true; a planned 0
	/// always gives false.
	/// </summary>
	private bool isSlopeTransition()
	{
		float deltaHeight = trackedRide.Track.trackSegments[trackCursorPosition].getDeltaHeight();
		if (Mathf.Abs(trackSegmentSettings.deltaHeight) > 0.1f)
		{
			return Mathf.Abs(deltaHeight - trackSegmentSettings.deltaHeight) > 0.01f;
		}
		return false;
	}

	/// <summary>
	/// True if the cursor segment's |deltaHeight| exceeds 0.55 or, failing that, the planned
	/// segment's exceeds 0.5. Example: cursor 0.5 and planned 1 give true; both 0.5 give false.
	/// </summary>
	private bool isSteepSlope()
	{
		if (!(Mathf.Abs(trackedRide.Track.trackSegments[trackCursorPosition].getDeltaHeight()) > 0.55f))
		{
			return Mathf.Abs(trackSegmentSettings.deltaHeight) > 0.5f;
		}
		return true;
	}

	/// <summary>
	/// Recomputes which options are available at the cursor and pushes that onto every toggle,
	/// button and slider. It starts from the validator's options, switches off all building where
	/// nothing can be added, adds ride limits (unless NO_TRACKBUILDER_RESTRICTIONS) and geometry
	/// limits (unless ALLOW_IMPOSSIBLE_TRACKBUILDER_SEGMENTS), then applies them. setSegmentPrefab
	/// runs before and after, because toggles switched off here change the settings.
	/// </summary>
	private void updateBuildOptions()
	{
		setSegmentPrefab();
		TrackOptions trackOptions = default(TrackOptions);
		if (segmentValidator != null)
		{
			trackOptions.merge(segmentValidator.getTrackOptions());
		}
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		// The modulo wraps the last segment's successor to index 0.
		int index = (trackCursorPosition + 1) % trackedRide.Track.trackSegments.Count;
		TrackSegment4 nextSegment = trackedRide.Track.trackSegments[index];
		float deltaHeight = trackSegment.getDeltaHeight();
		// afterSplashdown holds when the cursor segment is a splashdown that is a Splashdown piece
		// or flat.
		bool afterSplashdown = trackSegment.isSplashdown && (trackSegment is Splashdown || trackSegment.isFlat());
		// When the cursor segment is joined to the next one, or in SELECTION, nothing new can be
		// built, so every build option is switched off.
		if (trackSegment.isConnectedTo(nextSegment) || mode != Mode.EDIT)
		{
			trackOptions.canCurve45.isAvailable = false;
			trackOptions.canCurve90.isAvailable = false;
			trackOptions.canSlope.isAvailable = false;
			trackOptions.canBuildSpecial.isAvailable = false;
			trackOptions.canBuildStation.isAvailable = false;
			trackOptions.canBuildBrakes.isAvailable = false;
			trackOptions.canBuildHoldingBrakes.isAvailable = false;
			trackOptions.canBuildLifts.isAvailable = false;
			trackOptions.canBuildLSMLaunch.isAvailable = false;
			trackOptions.canBuildMagneticKicker.isAvailable = false;
			trackOptions.canBank.isAvailable = false;
			trackOptions.canChangeSegmentWidth.isAvailable = false;
			trackOptions.canIncreaseSize.isAvailable = false;
			trackOptions.canDecreaseSize.isAvailable = false;
			trackOptions.canBuildRapids.isAvailable = false;
			trackOptions.canBuildWaterfalls.isAvailable = false;
		}
		if (!Global.NO_TRACKBUILDER_RESTRICTIONS)
		{
			if (!trackedRide.canBuildCurves)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
			}
			// Vertical pieces (|deltaHeight| over 8) cannot be followed by curves unless the ride
			// allows vertical curves.
			if (Mathf.Abs(deltaHeight) > 8f && !trackedRide.canCurveVertical)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_VERTICAL);
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_VERTICAL);
			}
			if ((deltaHeight > 0f || trackSegmentSettings.deltaHeight > 0f) && !trackedRide.canCurveUp)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if ((Mathf.Abs(deltaHeight) > 0.01f || trackSegmentSettings.deltaHeight != 0f) && !trackedRide.canCurveSlopes)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if (Mathf.Abs(deltaHeight) > 0.01f)
			{
				trackOptions.canChangeSegmentWidth.isAvailable = false;
			}
			// A cursor rotation off a whole turn, or a planned banking change, blocks stations and
			// brakes unless rotated brakes are allowed, and lifts and launches unless rotated
			// lifts are allowed. Example: totalRotation 360 with deltaRotation 0 passes; 30
			// blocks.
			if ((trackSegment.totalRotation % 360f != 0f || trackSegmentSettings.deltaRotation != 0f) && !trackedRide.canBuildRotatedBrakes)
			{
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
			}
			if ((trackSegment.totalRotation % 360f != 0f || trackSegmentSettings.deltaRotation != 0f) && !trackedRide.canBuildRotatedBrakes)
			{
				trackOptions.canBuildBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
			}
			if ((trackSegment.totalRotation % 360f != 0f || trackSegmentSettings.deltaRotation != 0f) && !trackedRide.canBuildRotatedLifts)
			{
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
				trackOptions.canBuildLifts.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
			}
			if (isSteepSlope())
			{
				if (!trackedRide.canBuildSteepSlopeBrakes)
				{
					trackOptions.canBuildBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
				}
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
			}
			if (isSlopeTransition() && !trackedRide.canBuildSlopeTransitionBrakes)
			{
				trackOptions.canBuildBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS);
			}
			// Lifts are blocked when the cursor segment descends and either its slope magnitude or
			// the planned rise exceeds 1.1 times maxDeltaHeightForLift. Example: maximum 1 and
			// cursor -2 block lifts.
			if ((Mathf.Abs(deltaHeight) > trackedRide.maxDeltaHeightForLift * 1.1f || trackSegmentSettings.deltaHeight > trackedRide.maxDeltaHeightForLift * 1.1f) && deltaHeight < 0f)
			{
				trackOptions.canBuildLifts.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
			}
			if (!trackedRide.canCurveLifts && trackSegmentSettings.curveAngle != 0f)
			{
				trackOptions.canBuildLifts.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
			}
			if (trackSegmentSettings.curveAngle != 0f)
			{
				trackOptions.canBuildLSMLaunch.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_CURVED);
			}
			// Holding brakes need a downward planned segment; a deltaHeight of 0 or above blocks
			// them.
			if (trackSegmentSettings.deltaHeight >= 0f)
			{
				trackOptions.canBuildHoldingBrakes.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CAN_ONLY_BUILD_ON_DOWNWARD_SLOPES);
			}
			if (trackSegmentSettings.deltaHeight > 0f)
			{
				trackOptions.canBuildRapids.isAvailable = false;
			}
			// afterSplashdown marks a flat or Splashdown splashdown segment. After it, lifts need a
			// real slope and a straight piece, and stations and brakes are never offered.
			if (afterSplashdown)
			{
				if (Mathf.Abs(trackSegmentSettings.deltaHeight) < 0.1f || trackSegmentSettings.curveAngle != 0f)
				{
					trackOptions.canBuildLifts.isAvailable = false;
				}
				if (trackSegmentSettings.curveAngle != 0f)
				{
					trackOptions.canSlope.isAvailable = false;
				}
				trackOptions.canBuildStation.isAvailable = false;
				trackOptions.canBuildBrakes.isAvailable = false;
			}
			if (stationToggle.isOn)
			{
				trackOptions.canBuildRapids.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_IN_STATIONS);
				trackOptions.canBuildWaterfalls.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_IN_STATIONS);
				trackOptions.canBuildMagneticKicker.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_IN_STATIONS);
			}
			// Size cannot grow once it reaches the prefab's maximum.
			if (trackSegmentSettings.size >= currentSegmentPrefab.getMaximumSize())
			{
				trackOptions.canIncreaseSize.isAvailable = false;
			}
		}
		// Geometry limits: stations need level, non-diagonal track of default width ending near a
		// tile height; 45-degree curves need a level direction; slope transitions block 45-degree
		// curves, and 90-degree curves too when the slopes differ by more than 2.
		if (!Global.ALLOW_IMPOSSIBLE_TRACKBUILDER_SEGMENTS)
		{
			if (Mathf.Abs(deltaHeight) > 0.01f)
			{
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if (Mathf.Abs(trackSegment.getDirection().y) > 0.05f)
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if (Vector3.Dot(Vector3.down, trackSegment.getEndNormal()) < 0f)
			{
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
			}
			if (isSlopeTransition())
			{
				trackOptions.canCurve45.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS);
				if (Mathf.Abs(deltaHeight - trackSegmentSettings.deltaHeight) > 2f)
				{
					trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS);
				}
			}
			if (Vector3.Dot(trackSegment.getHorizontalDirection(), trackSegment.getAxisDirection()) < 0.8f)
			{
				trackOptions.canCurve90.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_DIAGONALLY);
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_DIAGONALLY);
			}
			if (trackSegmentSettings.segmentWidth > trackedRide.defaultSegmentWidth || trackSegment.specialValueSegmentEndWidth > trackedRide.defaultSegmentWidth)
			{
				trackOptions.canBuildStation.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_WIDE_TRACKS);
			}
			if (Mathf.Abs(trackSegment.getEndpoint().y - MathUtility.roundToTileY(trackSegment.getEndpoint().y)) > 0.05f)
			{
				trackOptions.canBuildStation.addNotAvailableReason(I18N.GetString("Must be at a full or half unit height, for example {0} or {1}, not {2}", TextUtility.formatHeightmark(MathUtility.floorToTileY(trackSegment.getEndpoint().y)), TextUtility.formatHeightmark(MathUtility.ceilToTileY(trackSegment.getEndpoint().y)), TextUtility.formatHeightmark(trackSegment.getEndpoint().y)));
			}
		}
		// Curve buttons are enabled by angle: ±90 follow canCurve90, ±45 follow canCurve45.
		foreach (CurveButton curveButton in curveButtons)
		{
			if (Mathf.Abs(curveButton.angle) == 90)
			{
				if (curveButton.toggle != null)
				{
					curveButton.toggle.interactable = trackOptions.canCurve90.isAvailable;
				}
			}
			else if (Mathf.Abs(curveButton.angle) == 45 && curveButton.toggle != null)
			{
				curveButton.toggle.interactable = trackOptions.canCurve45.isAvailable;
			}
		}
		straightToggle.setAvailability(trackOptions.canBuildStraight);
		removePanel.interactable = trackOptions.canRemove.isAvailable;
		Toggle activeCurve = curveToggleGroup.GetActive();
		// If the chosen curve has just become unavailable, the selection falls back to straight.
		if (activeCurve != null && !activeCurve.interactable)
		{
			straightToggle.isOn = true;
		}
		foreach (SlopeButton slopeButton in slopeButtons)
		{
			bool isAvailable = trackOptions.canSlope.isAvailable;
			// A slope button stays available if the cursor segment is nearly flat, the button is
			// flat, both point the same way, or, on a straight piece, the ride can invert slopes
			// and the magnitudes match within 0.1 (or restrictions are off). Example: cursor +1
			// and button -1 on a straight is available only on rides that can invert slopes.
			if (Mathf.Abs(deltaHeight) < 0.1f || slopeButton.deltaHeight == 0f || Mathf.Sign(deltaHeight) == Mathf.Sign(slopeButton.deltaHeight) || (trackSegmentSettings.curveAngle == 0f && (((trackedRide.canInvertSlopes && Mathf.Abs(Mathf.Abs(deltaHeight) - Mathf.Abs(slopeButton.deltaHeight)) < 0.1f) || Global.NO_TRACKBUILDER_RESTRICTIONS))))
			{
				slopeButton.toggle.setAvailability(trackOptions.canSlope, false);
			}
			else
			{
				isAvailable = false;
			}
			// After a splashdown, downward buttons and the 0.25 button are disabled.
			if (afterSplashdown && (slopeButton.deltaHeight < 0f || slopeButton.deltaHeight == 0.25f))
			{
				isAvailable = false;
			}
			// Buttons above 8 are disabled when the cursor segment's rotation is not a multiple of
			// 180.
			if (slopeButton.deltaHeight > 8f && trackSegment.totalRotation % 180f != 0f)
			{
				isAvailable = false;
			}
			if (slopeButton.toggle != null)
			{
				slopeButton.toggle.interactable = isAvailable || Global.ALLOW_IMPOSSIBLE_TRACKBUILDER_SEGMENTS;
			}
		}
		foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in specialSegmentEntries)
		{
			// Each entry merges its own check against the cursor segment with the general
			// special-segment availability; an entry that becomes unavailable is also switched
			// off, and its tooltip lists the reasons.
			TrackOptionAvailability trackOptionAvailability = trackBuilderSpecialSegmentEntry.segmentSettings.segmentPrefab.checkValidBuildOption(trackSegment).merge(trackOptions.canBuildSpecial);
			if (trackBuilderSpecialSegmentEntry.toggle.gameObject != null)
			{
				trackBuilderSpecialSegmentEntry.toggle.interactable = trackOptionAvailability.isAvailable || Global.ALLOW_IMPOSSIBLE_TRACKBUILDER_SEGMENTS;
				trackBuilderSpecialSegmentEntry.toggle.isOn = trackBuilderSpecialSegmentEntry.toggle.isOn && trackBuilderSpecialSegmentEntry.toggle.interactable;
			}
			trackBuilderSpecialSegmentEntry.tooltip.cantBuildReasons = trackOptionAvailability.getNotAvailableReasons();
		}
		stationToggle.setAvailability(trackOptions.canBuildStation);
		brakeToggle.setAvailability(trackOptions.canBuildBrakes);
		blockBrakeToggle.setAvailability(trackOptions.canBuildBrakes);
		holdingBrakeToggle.setAvailability(trackOptions.canBuildHoldingBrakes);
		liftToggle.setAvailability(trackOptions.canBuildLifts);
		launchToggle.setAvailability(trackOptions.canBuildLSMLaunch);
		rapidsToggle.setAvailability(trackOptions.canBuildRapids);
		waterfallsLeftToggle.setAvailability(trackOptions.canBuildWaterfalls);
		waterfallsRightToggle.setAvailability(trackOptions.canBuildWaterfalls);
		magneticKickerToggle.setAvailability(trackOptions.canBuildMagneticKicker);
		// The direction toggle needs the ride ability, a planned deltaHeight other than 10, and a
		// cursor direction whose dot product with up is at least 0.99 in size; when not available,
		// an image replaces it.
		directionAngleToggle.interactable = trackedRide.canChangeDirectionAngle && trackSegmentSettings.deltaHeight != 10f && Mathf.Abs(Vector3.Dot(trackSegment.getDirection(), Vector3.up)) >= 0.99f;
		if (!directionAngleToggle.interactable)
		{
			directionAngleToggle.gameObject.SetActive(false);
			directionAngleDisabledImage.gameObject.SetActive(true);
		}
		else
		{
			directionAngleToggle.gameObject.SetActive(true);
			directionAngleDisabledImage.gameObject.SetActive(false);
			directionAngleToggle.isOn = directionAngleToggle.isOn && directionAngleToggle.interactable;
		}
		changeCarRotationToggle.interactable = trackedRide.canChangeCarRotation;
		changeCarRotationToggle.isOn = changeCarRotationToggle.isOn && changeCarRotationToggle.interactable;
		changeTrainTargetVelocityToggle.interactable = trackedRide.canChangeTargetVelocityPerSegment;
		changeTrainTargetVelocityToggle.isOn = changeTrainTargetVelocityToggle.isOn && changeTrainTargetVelocityToggle.interactable;
		increaseSegmentSizeButton.interactable = trackOptions.canIncreaseSize.isAvailable;
		decreaseSegmentSizeButton.interactable = trackOptions.canDecreaseSize.isAvailable;
		segmentSizeInputField.interactable = trackOptions.canIncreaseSize.isAvailable || trackOptions.canDecreaseSize.isAvailable;
		segmentWidthSlider.interactable = trackOptions.canChangeSegmentWidth.isAvailable;
		// startAngle is the cursor's total rotation plus the prefab's extra UI rotation.
		// Unbankable prefabs and splashdowns force angle 0; bankable prefabs without player
		// control show the start angle modulo 360. canBank off or slopes steeper than 8 lock the
		// slider, and the allowed delta is 90 degrees per size step (size 3 gives 270).
		if (bankingAngleSlider != null)
		{
			float startRotation = trackSegment.totalRotation;
			if (currentSegmentPrefab != null)
			{
				bankingAngleSlider.interactable = currentSegmentPrefab.canControlBanking() && !afterSplashdown;
				startRotation += currentSegmentPrefab.getAdditionalStartRotationForUI();
				if (!currentSegmentPrefab.canBeBanked() || afterSplashdown)
				{
					bankingAngleSlider.angle = 0;
				}
				else if (!bankingAngleSlider.interactable)
				{
					startRotation %= 360f;
					bankingAngleSlider.angle = Mathf.RoundToInt(startRotation);
				}
			}
			bankingAngleSlider.startAngle = Mathf.RoundToInt(startRotation);
			if (!trackOptions.canBank.isAvailable)
			{
				bankingAngleSlider.interactable = false;
				bankingAngleSlider.angle = 0;
			}
			if (Mathf.Abs(deltaHeight) > 8f || Mathf.Abs(trackSegmentSettings.deltaHeight) > 8f)
			{
				bankingAngleSlider.interactable = false;
			}
			if (bankingAngleSlider.interactable)
			{
				bankingAngleSlider.deltaAngleLimit = 90 * trackSegmentSettings.size;
			}
			resetBankingAngleButton.interactable = bankingAngleSlider.interactable;
		}
		// If the chosen slope became unavailable, the selection falls back to flat and the planned
		// deltaHeight is reset to 0.
		Toggle activeSlope = slopeToggleGroup.GetActive();
		if (activeSlope != null && !activeSlope.interactable)
		{
			flatToggle.isOn = true;
			trackSegmentSettings.deltaHeight = 0f;
		}
		// Called again so the settings reflect toggles changed above.
		setSegmentPrefab();
	}

	/// <summary>
	/// The segment the settings panels edit: the built cursor segment in SELECTION, otherwise the
	/// ghost, which may be null.
	/// </summary>
	private TrackSegment4 getEditingTrackSegment()
	{
		if (mode == Mode.SELECTION)
		{
			return trackedRide.Track.trackSegments[trackCursorPosition];
		}
		return ghostSegment;
	}

	/// <summary>
	/// Shows the settings panels for the ghost (index cursor + 1) or, in SELECTION, the cursor
	/// segment. Panels are rebuilt only when the segment's type, index or special flags differ from
	/// the cached keys; otherwise the existing panels just reload values. Example: moving the
	/// cursor one segment changes the index and rebuilds them.
	/// </summary>
	private void updateSegmentSettingsUI()
	{
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		TrackSegment4 settingsSegment = null;
		int settingsSegmentIndex = trackCursorPosition;
		if (ghostSegment != null)
		{
			settingsSegment = ghostSegment;
			settingsSegmentIndex++;
		}
		if (mode == Mode.SELECTION)
		{
			settingsSegment = trackSegment;
		}
		if (settingsSegment == null || specialSegmentSettingsUIsLoadedForType != settingsSegment.GetType() || specialSegmentSettingsUIsLoadedForIndex != settingsSegmentIndex || specialSegmentSettingsUIsLoadedForSpecials != settingsSegment.getSpecials())
		{
			foreach (SegmentSettingsUI specialSegmentSettingsUI in specialSegmentSettingsUIs)
			{
				Destroy(specialSegmentSettingsUI.gameObject);
			}
			specialSegmentSettingsUIs.Clear();
			specialSegmentSettingsUIsLoadedForType = null;
			specialSegmentSettingsUIsLoadedForIndex = -1;
			specialSegmentSettingsUIsLoadedForSpecials = -1;
		}
		if (settingsSegment != null)
		{
			if (specialSegmentSettingsUIs.Count <= 0)
			{
				var settingsUIs = settingsSegment.instantiateSettingsUI();
				foreach (SegmentSettingsUI segmentSettingsUI in settingsUIs)
				{
					// Only panels with a RectTransform are placed into the settings panel; the
					// rest are still tracked and updated.
					if (segmentSettingsUI.GetComponent<RectTransform>() != null)
					{
						segmentSettingsUI.transform.SetParent(specialSegmentSettingsPanel, false);
					}
					specialSegmentSettingsUIs.Add(segmentSettingsUI);
				}
				specialSegmentSettingsUIsLoadedForType = settingsSegment.GetType();
				specialSegmentSettingsUIsLoadedForIndex = settingsSegmentIndex;
				specialSegmentSettingsUIsLoadedForSpecials = settingsSegment.getSpecials();
			}
			foreach (SegmentSettingsUI specialSegmentSettingsUI in specialSegmentSettingsUIs)
			{
				specialSegmentSettingsUI.trackSegment = settingsSegment;
				specialSegmentSettingsUI.trackBuilder = this;
				specialSegmentSettingsUI.loadSettingsFromSegment(settingsSegment);
				if (!specialSegmentSettingsUI.gameObject.activeSelf)
				{
					specialSegmentSettingsUI.gameObject.SetActive(true);
				}
			}
			// The width slider shows the edited segment's end width.
			if (trackedRide.canChangeSegmentWidth)
			{
				segmentWidthSlider.value = settingsSegment.specialValueSegmentEndWidth;
			}
		}
	}

	/// <summary>
	/// Track event for an added segment: refreshes height marks for all segments, drops the angle
	/// mark of the following segment when the new one joins it, since that segment now has a
	/// predecessor, then continues in onTrackSegmentAdded.
	/// </summary>
	private void onAddSegment(TrackSegment4 trackSegment)
	{
		for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
		{
			addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
		}
		if (trackSegment.isConnectedToNextSegment)
		{
			int index = trackedRide.Track.trackSegments.IndexOf(trackSegment);
			int nextIndex = getNextSegmentPosition(index, 1);
			removeAnglemarkForSegment(trackedRide.Track.trackSegments[nextIndex]);
		}
		checkIfTrainSettingsMightHaveChanged(trackSegment);
		onTrackSegmentAdded(trackSegment);
	}

	/// <summary>
	/// Removes the removed segment's marks and re-evaluates marks for all remaining segments, since
	/// one may now lack a predecessor.
	/// </summary>
	private void onRemoveSegment(TrackSegment4 trackSegment)
	{
		removeHeightmarkForSegment(trackSegment);
		removeAnglemarkForSegment(trackSegment);
		for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
		{
			addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
			addAnglemarkForSegment(trackedRide.Track.trackSegments[i]);
		}
		checkIfTrainSettingsMightHaveChanged(trackSegment);
		onTrackSegmentRemoved(trackSegment);
	}

	/// <summary>
	/// Adding or removing block segments and lift hills raises the ride's train-settings
	/// notification.
	/// </summary>
	private void checkIfTrainSettingsMightHaveChanged(TrackSegment4 trackSegment)
	{
		if (trackSegment.isBlockSegment() || trackSegment.isLifthill)
		{
			trackedRide.triggerOnTrainSettingsMightHaveChanged();
		}
	}

	/// <summary>
	/// Shared follow-up for adds and removes: recalculates closed state, clamps the cursor into
	/// range, resets the banking slider to the cursor segment's rotation, reloads the UI where
	/// needed and checks underground mode.
	/// </summary>
	private void onAddOrRemoveTrackPiece(TrackSegment4 trackSegment, bool remove)
	{
		bool wasClosedBefore = wasClosedTrack;
		trackedRide.Track.recalculateIsClosedTrack();
		wasClosedTrack = trackedRide.Track.isClosedTrack;
		// closedStateChanged is true when the add or remove opened or closed the loop. The UI
		// then reloads from the cursor segment.
		bool closedStateChanged = wasClosedBefore != wasClosedTrack;
		// Example: four segments left and cursor 5 give 3.
		trackCursorPosition = Mathf.Clamp(trackCursorPosition, 0, trackedRide.Track.trackSegments.Count - 1);
		TrackSegment4 cursorSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		if (bankingAngleSlider != null)
		{
			bankingAngleSlider.startAngle = Mathf.RoundToInt(cursorSegment.totalRotation);
			bankingAngleSlider.angle = bankingAngleSlider.startAngle;
			bankingAngleSlider.deltaAngleLimit = 90 * trackSegmentSettings.size;
		}
		// After a removal the UI is loaded from the removed segment, so its settings are offered
		// again for the next build; after an add it reloads only when the loop opened or closed.
		if (remove)
		{
			loadSegmentSettingsToUI(trackSegment);
		}
		else if (closedStateChanged)
		{
			loadSegmentSettingsToUI(cursorSegment);
		}
		gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(cursorSegment, cursorSegment.getPoint(1f), cursorSegment.getNormal(1f)));
	}

	/// <summary>
	/// Sets toggles, buttons, field and sliders to match a segment, regenerates the ghost from that
	/// state, then hands the segment to the settings panels. Toggles that are not active and
	/// enabled end up off.
	/// </summary>
	private void loadSegmentSettingsToUI(TrackSegment4 trackSegment)
	{
		if (trackedRide.canChangeSegmentWidth)
		{
			segmentWidthSlider.value = trackSegment.specialValueSegmentEndWidth;
		}
		segmentSizeInputField.text = trackSegment.size.ToString();
		float curveAngle = 0f;
		if (trackSegment is ITracksegmentCurve)
		{
			curveAngle = (trackSegment as ITracksegmentCurve).getCurveAngle();
		}
		foreach (CurveButton curveButton in curveButtons)
		{
			// Only matching buttons are switched on; if none match, the previous selection
			// remains.
			if (curveButton.angle == curveAngle)
			{
				curveButton.toggle.isOn = true;
			}
		}
		float deltaHeight = trackSegment.getDeltaHeight();
		foreach (SlopeButton slopeButton in slopeButtons)
		{
			if (slopeButton.deltaHeight == deltaHeight)
			{
				slopeButton.toggle.isOn = true;
			}
		}
		foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in specialSegmentEntries)
		{
			trackBuilderSpecialSegmentEntry.toggle.isOn = trackBuilderSpecialSegmentEntry.segmentSettings.matches(trackSegment);
		}
		bankingAngleSlider.startAngle = Mathf.RoundToInt(trackSegment.getSegmentStartRotation());
		bankingAngleSlider.deltaAngle = Mathf.RoundToInt(trackSegment.deltaRotation + trackSegment.getAdditionalTotalRotation());
		directionAngleToggle.isOn = trackSegment is ChangeHeight4 && !((trackSegment as ChangeHeight4).deltaDirectionAngle == 0f);
		liftToggle.isOn = liftToggle.isActiveAndEnabled && trackSegment.isLifthill;
		stationToggle.isOn = stationToggle.isActiveAndEnabled && trackSegment is Station;
		launchToggle.isOn = launchToggle.isActiveAndEnabled && trackSegment.isLaunch;
		magneticKickerToggle.isOn = magneticKickerToggle.isActiveAndEnabled && trackSegment.isMagneticKicker;
		changeCarRotationToggle.isOn = changeCarRotationToggle.isActiveAndEnabled && trackSegment.isChangeCarRotation;
		changeCannonAimLockToggle.isOn = changeCannonAimLockToggle.isActiveAndEnabled && trackSegment.isToggleAiming;
		changeSpinLockToggle.isOn = changeSpinLockToggle.isActiveAndEnabled && trackSegment.isToggleSpinning;
		changeTrainTargetVelocityToggle.isOn = changeTrainTargetVelocityToggle.isActiveAndEnabled && trackSegment.isChangeTrainTargetVelocity;
		rapidsToggle.isOn = rapidsToggle.isActiveAndEnabled && trackSegment.isRapids;
		waterfallsLeftToggle.isOn = waterfallsLeftToggle.isActiveAndEnabled && trackSegment.isDecoratedLeft;
		waterfallsRightToggle.isOn = waterfallsRightToggle.isActiveAndEnabled && trackSegment.isDecoratedRight;
		// Holding brake takes precedence over block brake; a segment with neither sets the trim
		// brake toggle from isTrimBrake and clears the other two.
		if (trackSegment.isHoldingBrake)
		{
			holdingBrakeToggle.isOn = holdingBrakeToggle.isActiveAndEnabled;
		}
		else if (trackSegment.isBlockBrake)
		{
			blockBrakeToggle.isOn = blockBrakeToggle.isActiveAndEnabled;
		}
		else
		{
			brakeToggle.isOn = brakeToggle.isActiveAndEnabled && trackSegment.isTrimBrake;
			holdingBrakeToggle.isOn = false;
			blockBrakeToggle.isOn = false;
		}
		generateNewGhost(true);
		foreach (SegmentSettingsUI specialSegmentSettingsUI in specialSegmentSettingsUIs)
		{
			specialSegmentSettingsUI.trackSegment = trackSegment;
			specialSegmentSettingsUI.loadSettingsFromSegment(trackSegment);
			specialSegmentSettingsUI.onAfterLoadedSettingsFromRemovedSegment();
		}
	}

	/// <summary>
	/// Turns the toolbar state into trackSegmentSettings and chooses currentSegmentPrefab.
	/// Precedence: station, then trim brake, then block brake (each only where allowed on slopes),
	/// then a selected special segment, then a fallback from curve and height. Does nothing on an
	/// empty track.
	/// </summary>
	private void setSegmentPrefab()
	{
		if (trackedRide.Track.trackSegments.Count <= 0)
		{
			return;
		}
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL, liftToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.CHANGE_CAR_ROTATION, changeCarRotationToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.TOGGLE_AIMING, changeCannonAimLockToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.TOGGLE_SPINNING, changeSpinLockToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY, changeTrainTargetVelocityToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LAUNCH, launchToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.HOLDING_BRAKE, holdingBrakeToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.RAPIDS, rapidsToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.DECORATED_LEFT, waterfallsLeftToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.DECORATED_RIGHT, waterfallsRightToggle.isOn);
		// Block brakes set TRIM_BRAKE too, so a block brake always carries both flags.
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.TRIM_BRAKE, brakeToggle.isOn || blockBrakeToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.BLOCK_BRAKE, blockBrakeToggle.isOn);
		trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.MAGNETIC_KICKER, magneticKickerToggle.isOn);
		trackSegmentSettings.deltaDirectionAngle = 0;
		if (trackedRide.canChangeDirectionAngle && directionAngleToggle.isOn)
		{
			// The direction toggle adds a 180-degree direction change.
			trackSegmentSettings.deltaDirectionAngle = 180;
		}
		Toggle activeSlope = slopeToggleGroup.GetActive();
		// deltaHeight keeps its previous value when no slope toggle is active, while curveAngle
		// resets to 0 first.
		foreach (SlopeButton slopeButton in slopeButtons)
		{
			if (slopeButton.toggle == activeSlope)
			{
				trackSegmentSettings.deltaHeight = slopeButton.deltaHeight;
				break;
			}
		}
		trackSegmentSettings.curveAngle = 0f;
		Toggle activeCurve = curveToggleGroup.GetActive();
		foreach (CurveButton curveButton in curveButtons)
		{
			if (curveButton.toggle == activeCurve)
			{
				trackSegmentSettings.curveAngle = curveButton.angle;
				break;
			}
		}
		Prefabs? prefabType = null;
		if (stationToggle.isOn)
		{
			prefabType = Prefabs.Station;
		}
		else if (brakeToggle.isOn && (trackedRide.canBuildSlopeTransitionBrakes || !isSlopeTransition()) && (trackedRide.canBuildSteepSlopeBrakes || !isSteepSlope()))
		{
			prefabType = Prefabs.Brake;
		}
		else if (blockBrakeToggle.isOn && (trackedRide.canBuildSlopeTransitionBrakes || !isSlopeTransition()) && (trackedRide.canBuildSteepSlopeBrakes || !isSteepSlope()))
		{
			prefabType = Prefabs.BlockBrake;
		}
		Toggle activeSpecial = specialSegmentToggleGroup.GetActive();
		// When any special flag is already set, the special segment entries are not consulted and
		// the special settings are kept.
		bool usesSpecial = trackSegmentSettings.special != 0;
		if (!usesSpecial)
		{
			foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in specialSegmentEntries)
			{
				if (trackBuilderSpecialSegmentEntry.toggle == activeSpecial)
				{
					prefabType = trackBuilderSpecialSegmentEntry.segmentSettings.segmentPrefab.getPrefabType();
					// The position in AssetManager.specialSegments identifies the special segment
					// in the settings, stored as an sbyte.
					trackSegmentSettings.trackSpecialSegmentSettings.specialSegmentIndex = (sbyte)Array.IndexOf(ScriptableSingleton<AssetManager>.Instance.specialSegments, trackBuilderSpecialSegmentEntry.segmentSettings);
					usesSpecial = true;
					break;
				}
			}
		}
		if (!usesSpecial)
		{
			trackSegmentSettings.trackSpecialSegmentSettings.clear();
		}
		TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
		// Fallback: a straight piece whose height change differs from the cursor's by more than
		// 0.1 becomes ChangeHeight, other straight pieces Straight; curves below -45 become
		// LeftCurve, above 45 RightCurve, others Curve, and any curve after a vertical piece
		// (|deltaHeight| over 8) becomes VerticalCurve. Example: -90 gives LeftCurve, 45 gives
		// Curve.
		if (!prefabType.HasValue)
		{
			if (trackSegmentSettings.curveAngle == 0f && Mathf.Abs(trackSegment.getDeltaHeight() - trackSegmentSettings.deltaHeight) > 0.1f)
			{
				prefabType = Prefabs.ChangeHeight;
			}
			else if (trackSegmentSettings.curveAngle == 0f)
			{
				prefabType = Prefabs.Straight;
			}
			else
			{
				prefabType = ((trackSegmentSettings.curveAngle < -45f) ? Prefabs.LeftCurve : ((!(trackSegmentSettings.curveAngle > 45f)) ? Prefabs.Curve : Prefabs.RightCurve));
				if (Mathf.Abs(trackSegment.getDeltaHeight()) > 8f)
				{
					prefabType = Prefabs.VerticalCurve;
				}
			}
		}
		if (prefabType.HasValue)
		{
			currentSegmentPrefab = getTrackSegmentPrefab(prefabType.Value);
			trackSegmentSettings.segmentType = prefabType.Value;
		}
		currentSegmentPrefab.setTrack(trackedRide.Track);
		// Size is clamped to the chosen prefab's range and the field is rewritten only when
		// clamping changed it. Example: size 5 with maximum 3 becomes 3.
		int clampedSize = Mathf.Clamp(trackSegmentSettings.size, 1, currentSegmentPrefab.getMaximumSize());
		if (clampedSize != trackSegmentSettings.size)
		{
			trackSegmentSettings.size = clampedSize;
			segmentSizeInputField.text = trackSegmentSettings.size.ToString();
		}
	}

	/// <summary>
	/// Removes the ghost's marks before killing the segment and destroying its container, which
	/// also takes the projectors and indicator with it.
	/// </summary>
	private void killGhost()
	{
		if (ghostSegment != null)
		{
			removeHeightmarkForSegment(ghostSegment);
			removeAnglemarkForSegment(ghostSegment);
			ghostSegment.Kill();
			Destroy(ghost);
		}
	}

	private TrackSegment4 getTrackSegmentPrefab(Prefabs prefab)
	{
		return ScriptableSingleton<AssetManager>.Instance.getPrefab<TrackSegment4>(prefab);
	}
}
