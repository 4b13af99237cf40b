/*
 * Holds references to UI windows, entries, tooltips, panels, sprites, textures, a GUI skin and
 * status colors on one singleton, so they are reached from a single place. Most fields are typed
 * by the component the referenced object carries, while panels without a dedicated script are held
 * as RectTransform and a few as bare GameObject. The only behavior is onStartGame, which pools the
 * person highlighter.
 */
using UnityEngine;
using Parkitect.UI;

public class UIAssetManager : ScriptableSingleton<UIAssetManager>
{	
	/// <summary>
	/// Windows without their own script type are held as the base UIWindow; the achievement, guest
	/// overview, track builder and land generator windows all share this type.
	/// </summary>
	public UIWindow achievementWindowGO;
	public AngleTooltip angleTooltipGO;
	/// <summary>
	/// RectTransform fields give callers only the panel's layout transform, not a custom component.
	/// </summary>
	public RectTransform attractionFinancePanelGO;
	public AttractionInfoWindow attractionInfoWindowGO;
	public AttractionListEntry attractionListEntryGO;
	/// <summary>
	/// Attraction setting widgets come in duration, number slider, dropdown and toggle variants,
	/// one field per widget type.
	/// </summary>
	public AttractionSettingDurationUI attractionSettingDurationUIGO;
	public AttractionSettingNumberSliderUI attractionSettingNumberSliderUIGO;
	public AttractionSettingDropdownUI attractionSettingDropdownUIGO;
	public RectTransform attractionSettingsPanelGO;
	public AttractionSettingToggleUI attractionSettingToggleUIGO;
	public RectTransform attractionStatsPanelGO;
	public RectTransform attractionTestResultsPanelGO;
	/// <summary>
	/// The number and order of these logos are set wherever the asset is filled in; this class does
	/// not check them.
	/// </summary>
	public Sprite[] bankLogos;
	public BlockBrakeSettingsUI blockBrakeSettingsUIGO;
	public BlueprintBuilderEntry blueprintBuilderEntryGO;
	public BlueprintEntry blueprintEntryGO;
	public BlueprintInfoTooltip blueprintInfoTooltipGO;
	public BlueprintWindow blueprintWindowGO;
	public RectTransform boatRideBoatSettingsPanelGO;
	public RectTransform boatRideColorsSettingsPanelGO;
	public BoatRideStationLengthHandle boatRidestationLengthHandleGO;
	public Sprite cameraSpriteGO;
	public CampaignEntry campaignEntryGO;
	public CampaignFeedbackWindow campaignFeedbackWindowGO;
	public CategoryColumnCategory categoryColumnCategoryGO;
	public CategoryColumnGroup categoryColumnGroupGO;
	public ChangeCarRotationSettingsUI changeCarRotationSettingsUIGO;
	public ChangeTrainTargetVelocitySettingsUI changeTrainTargetVelocitySettingsUIGO;
	public RectTransform cinema4DSettingsPanelGO;
	public CoasterStatLabel coasterStatLabelGO;
	public ColorPickerButton colorPickerButton;
	public ColorPickerPaletteWindow colorPickerPaletteWindowGO;
	public ColorPickerWindow colorPickerWindowGO;
	public ConfirmationBubble confirmationBubbleGO;
	public ConfirmationWindow confirmationWindowGO;
	public ConnectedShopEntry connectedShopEntryGO;
	/// <summary>
	/// Two fields share ConnectionsVisualization: a general one and one named for resource
	/// deliveries, each a separate reference.
	/// </summary>
	public ConnectionsVisualization connectionsVisualizationGO;
	public ConnectionsVisualization connectionsVisualizationResourceDeliveriesGO;
	public ContentManagerItemEntry contentManagerItemEntryGO;
	public ContentManagerSharedToEntry contentManagerSharedToEntryGO;
	public ContentManagerWindow contentManagerWindowGO;
	/// <summary>
	/// UtilityBuildingInfoWindow is the type of four fields (depot, staff room, training room,
	/// trash chute), so each building kind can point at its own object of the same type.
	/// </summary>
	public UtilityBuildingInfoWindow depotInfoWindowGO;
	public DecoEffectEditorPanel decoEffectEditorPanel;
	public DesyncErrorWindow desyncErrorWindowGO;
	public DevlogDateEntry devlogDateEntryGO;
	public DLCButton dlcButton;
	public EffectBoxEffectEditorPanel effectBoxEffectEditorPanel;
	public EffectEditorWindow effectsEditorWindowGO;
	/// <summary>
	/// Effect icons are four separate sprites: fireworks, generic, light and speaker.
	/// </summary>
	public Sprite effectIconFireworks;
	public Sprite effectIconGeneric;
	public Sprite effectIconLight;
	public Sprite effectIconSpeaker;
	public EffectsTargetSelectionHeightHandle effectsTargetSelectionHeightHandle;
	public EmotiFloat emotiFloatGO;
	public EmployeeEntry employeeEntryGO;
	public EmployeeInfoWindow employeeInfoWindowGO;
	public EnterPasswordWindow enterPasswordWindowGO;
	public ErrorUIWindowsController errorUiWindowsControllerGO;
	public ErrorWindow errorWindowGO;
	public FinancesMonthColumn financesMonthColumnGO;
	public FireworksEditorPanel fireworksEditorPanel;
	public RectTransform flatRideColorSettingsPanelGO;
	public FormValidationMessage formValidationErrorMessageGO;
	public GameOverMenu gameOverMenuGO;
	public GuestEntry guestEntryGO;
	public GuestInfoWindow guestInfoWindowGO;
	public UIWindow guestsOverviewWindowGO;
	/// <summary>
	/// GUISkin is the style set for Unity's immediate-mode GUI, unlike the component-typed fields
	/// around it.
	/// </summary>
	public GUISkin guiSkin;
	public HeightLineDrawer heightLineDrawerGO;
	public HeightTooltip heightTooltipGO;
	public RectTransform highlightGO;
	public HintMessageEntry hintMessageEntryGO;
	public HoldingBrakeSettingsUI holdingBrakeSettingsUIGO;
	public ImageBannerConfigWindow imageBannerConfigWindowGO;
	public InviteFriendEntry inviteFriendEntryGO;
	public InviteFriendsWindow inviteFriendsWindowGO;
	/// <summary>
	/// Held as a plain UnityEngine.UI Toggle rather than a custom component, like the titlebar
	/// toggle and buttons further down.
	/// </summary>
	public UnityEngine.UI.Toggle inviteFriendsWindowSocialPlatformToggleGO;
	public JoinGameRequestWindow joinGameRequestWindowGO;
	public JobEntry jobEntryGO;
	/// <summary>
	/// Job icons are five separate sprites: cleaning, deliveries, maintenance, manning a shop and
	/// trash.
	/// </summary>
	public Sprite jobIconCleaning;
	public Sprite jobIconDeliveries;
	public Sprite jobIconMaintenance;
	public Sprite jobIconManShop;
	public Sprite jobIconTrash;
	public KeyRebindEntry keyRebindEntryGO;
	/// <summary>
	/// Held as a bare GameObject, as personHighlighterGO is, so no component reference comes with
	/// it.
	/// </summary>
	public GameObject keyRebindGroupHeaderEntryGO;
	public LaunchSpeedSettingsUI launchSpeedSettingsUIGO;
	public LayeredTextInfoWindow layeredTextInfoWindow;
	public LegendEntry legendEntryGO;
	public Legend legendGO;
	public LoadBlueprintWindow loadBlueprintWindowGO;
	public LoadGameWindow loadGameWindowGO;
	/// <summary>
	/// loadingTexture and noImageTexture are typed Texture, broader than the Texture2D used for the
	/// provider icons and borders.
	/// </summary>
	public Texture loadingTexture;
	public LSMLaunchSpeedSettingsUI lsmLaunchSpeedSettingsUIGO;
	public MessageBubble messageBubbleGO;
	public ModIOLoginWindow modIOLoginWindowGO;
	public Texture2D modIOProviderIcon;
	public Texture2D modIOBorderBackground;
	public Texture2D modIOBorderForeground;
	public ModIOBrowserScreen modIOBrowserScreenGO;
	public MoneyBalanceDetailsEntry moneyBalanceDetailsEntryGO;
	public MoneyBalanceEntry moneyBalanceEntryGO;
	public MoneyLabel moneyLabelGO;
	public MoneyLabelMerger moneyLabelMergerGO;
	public RectTransform motionSimulatorSettingsPanelGO;
	public MultiplayerCursor multiplayerCursorGO;
	public MultiplayerCursorPing MultiplayerCursorPingGO;
	public MultiplayerLobbyWindow multiplayerLobbyWindowGO;
	public NewGameWindow newGameWindowGO;
	public Texture noImageTexture;
	public NotificationBarEntry notificationBarEntryGO;
	public OptionsMenu optionsMenuGO;
	public ParkFinanceWindow parkFinanceWindowGo;
	public ParkInfoWindow parkInfoWindowGO;
	public ParkRatingEntry parkRatingGO;
	public PathTextSignInfoWindow pathTextSignInfoWindowGO;
	public SpeakerInfoWindow speakerInfoWindowGO;
	public PerformanceIssuesWindow performanceIssuesWindowGO;
	public PersonExperienceLogEntry personExperienceLogEntryGO;
	public PersonExperienceTooltip personExperienceTooltipGO;
	public PersonGhost personGhostGO;
	public GameObject personHighlighterGO;
	public PersonInventoryItemMoneyEntry personInventoryItemMoneyEntryGO;
	/// <summary>
	/// The path drawer is reached through its BezierPath component.
	/// </summary>
	public BezierPath personPathDrawerGO;
	public PersonRenameWindow personRenameWindowGO;
	public PersonThoughtMarker personThoughtMarkerGO;
	public PersonThoughtTooltip personThoughtTooltipGO;
	public PlayerEntry playerEntryGO;
	public BannedPlayerEntry bannedPlayerEntryGO;
	public ProductEffectEntry productEffectEntryGO;
	/// <summary>
	/// Held as a TextMesh Pro text component rather than a dedicated entry type.
	/// </summary>
	public TMPro.TextMeshProUGUI productEffectEntryMoreGO;
	public ProductIngredientEntry productIngredientEntryGO;
	public ProductProfitPerSaleEntry productProfitPerSaleEntryGO;
	public RenameWindow renameWindowGO;
	public ResearchWindow researchWindowGo;
	public SaveBlueprintWindow saveBlueprintWindowGO;
	public SavegameEntry savegameEntryGO;
	public SaveGameWindow saveGameWindowGO;
	public ScenarioMarkerTooltip scenarioMarkerTooltipGO;
	public SettingsWindow settingsWindowGO;
	public ShareItemWindow shareItemWindowGO;
	public RectTransform shopFinancePanelGO;
	public RectTransform shopInfoPanelGO;
	public ShopInfoTooltip shopInfoTooltipGO;
	public ShopInfoWindow shopInfoWindowGO;
	public ShopListEntry shopListEntryGO;
	public ShopProductEffectsInfoEntry shopProductEffectsInfoEntryGO;
	public ShopProductInfoEntry shopProductInfoEntryGO;
	public ProductSelectEntry shopProductSelectEntry;
	public ProductSelectWindow shopProductsWindow;
	public RectTransform shopStatsPanelGO;
	public SizeChangerWindow sizeChangerWindowGO;
	public SpeakerEditorPanel speakerEditorPanel;
	public AnimationTriggerEffectEditorPanel animationTriggerEffectEditorPanel;
	public StacktraceErrorWindow stacktraceErrorWindowGO;
	public UtilityBuildingInfoWindow staffRoomInfoWindowGO;
	public UnityEngine.UI.Button statusbarPanToButtonGO;
	public StatWindow statWindowGO;
	public Texture2D steamWorkshopProviderIcon;
	public SteamWorkshopProviderSpecificContent steamWorkshopProviderSpecificContentGO;
	public SynchronizedStationEntry synchronizedStationEntryGO;
	public SynchronizedStationsVisualization synchronizedStationsVisualizationGO;
	public SystemNotification systemNotificationGO;
	public RectTransform tasksJanitorPanelGO;
	public RectTransform tasksMechanicPanelGO;
	/// <summary>
	/// A tooltip shows only in the inspector; nothing in this class compares the array with
	/// Thought.Emotion, so a wrong order or length is not caught here.
	/// </summary>
	[Tooltip("See Thought.Emotion for proper order of this array.")]
	public Sprite[] thoughtEmotionIcons;
	public UnityEngine.UI.Toggle titlebarFavoriteToggleGO;
	public UnityEngine.UI.Button titlebarRenameButtonGO;
	public Sprite tokenActive;
	public Sprite tokenInactive;
	public TokenRequirementTooltip tokenRequirementTooltipGO;
	public TowerRideHeightHandle towerRideHeightHandleGO;
	public UIWindow trackBuilderWindowGO;
	public TrackedRideStatsLabel trackedRideStatsLabelGO;
	public RectTransform trackedRideColorsSettingsPanelGO;
	public RectTransform trackedRidePhotoSettingsPanelGO;
	public RectTransform trackedRideStatsPanelGO;
	public RectTransform trackedRideTrainSettingsPanelGO;
	public UtilityBuildingInfoWindow trainingRoomInfoWindowGO;
	public TrashBinInfoWindow trashBinInfoWindowGO;
	public UtilityBuildingInfoWindow trashChuteInfoWindowGO;
	public BrakeSettingsUI trimBrakeSettingsUIGO;
	public TutorialWindow tutorialWindowGO;
	public TwoLineWorldTooltip twoLineWorldTooltipGO;
	/// <summary>
	/// Two UIWorldSpaceText fields exist: this centered one and uiWorldSpaceTextGO, which share one
	/// component type.
	/// </summary>
	public UIWorldSpaceText uiCenteredWorldSpaceTextGO;
	public UIColorPaletteButton uiColorPaletteButton;
	public UIColorPickerPalettedButton uiColorPickerPalettedButton;
	public UISizeChangerButton uiSizeChangerButton;
	public UIWindowFrame uiWindowFrameGO;
	public UIWindowsController uiWindowsControllerGO;
	public UIWorldSpaceText uiWorldSpaceTextGO;
	public UtilityBuildingBuilderWindow utilityBuildingBuilderWindowGO;
	public RectTransform utilityBuildingFinancePanelGO;
	public RectTransform utilityBuildingStatsPanelGO;
	public Sprite visualizationPatternStripes;
	public WorldTooltip worldTooltipGO;
	public ZoneEntry zoneEntryGO;
	public ZoneInfoWindow zoneInfoWindowGO;
	public ZonesDrawer zonesDrawerGO;
	public ZoneVisualization zoneVisualizationGO;
	public Sprite platformIconSteam;
	public Sprite platformIconDiscord;
	
	/// <summary>
	/// Header only groups the following fields under a heading in the Unity inspector and has no
	/// effect at runtime.
	/// </summary>
	[Header("Colors")]
	public Color colorStatusNeutral;
	public Color colorStatusGood;
	public Color colorStatusAttention;
	public Color colorStatusBad;
	public Color colorMessageBubbleBackgroundError;
	
	[Header("Scenario editor")]
	public UIWindow landGeneratorWindowGO;
	
	[Header("Goals")]
	public GoalNumberEditorPanel numberEditorPanelGO;
	public GoalMoneyEditorPanel moneyEditorPanelGO;
	public GoalPercentageEditorPanel percentageEditorPanelGO;
	public GoalOptionsEditorPanel optionsEditorPanelGO;
	public GoalTerrainEditorPanel terrainEditorPanelGO;
	public GoalCoastersEditorPanel coastersEditorPanelGO;
	public GoalDateEditorPanel dateEditorPanelGO;
	public ParkGoalRewardText parkGoalRewardTextGO;
	public ParkGoalRewardTerrain parkGoalRewardTerrainGO;

	/// <summary>
	/// Only the person highlighter is pooled here; this method sets up none of the other
	/// references.
	/// </summary>
	public void onStartGame()
	{
		personHighlighterGO.CreatePool();
	}
}
