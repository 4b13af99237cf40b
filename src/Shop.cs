/*
 * Abstract base for a placeable shop block that guests rate, pay at and enter only from allowed
 * sides. Initialize registers the shop with the park, the visibility grid, the month-change event
 * and a maintenance processor, and onKill undoes those registrations. Opening or closing raises
 * OnStateChanged, whose handler updates the shutter animation, light effects, forced-open doors
 * and the no-path info pip. Revenue, expenses and satisfaction build up from transactions and
 * ratings. Dirtiness only applies to subclasses that allow cleaning, and it queues a CleanShopJob
 * once it passes the cleaning threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public abstract class Shop : Block, IOpinionableObject, ICustomizableName, IResearchable, IAdvertisable, ISerialized, IBuildingMaintenance, IVisibilityGridEntry, IVisibilityGridEntryPrepareUse, IOnPreviewRendered {
	/// <summary>
	/// Per-month transaction records. Like the counters below, they are left out of blueprints and
	/// scenarios, so a placed copy starts without the original's finances.
	/// </summary>
	[Serialized] [DontSerializeIn( SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario )] private ShopTransactionHistories transactionHistories = new ShopTransactionHistories();
	/// <summary>
	/// Smoothed guest satisfaction in 0..1, updated by receiveRating. The 0.5 start gives a new
	/// shop a neutral rating.
	/// </summary>
	[Serialized] [DontSerializeIn( SerializationContext.Context.Blueprint )] private float satisfactionRate = .5f;
	[Serialized] public bool opened { get; private set; } = true;
	/// <summary>
	/// Starts true so the first updateShutterState call on a usable shop runs the open animation.
	/// </summary>
	private bool shuttersClosed = true;
	
	[Serialized] private string customizedName = null;
	/// <summary>
	/// Cache for getCustomizedColorizedName. It is reset to null whenever the name changes.
	/// </summary>
	private string __customizedColorizedName = null;

	protected int instanceID;
	

	[SerializeField] float maintenanceCost;
	[Serialized] private BuildingMaintenancePaymentProcessor maintenancePaymentProcessor;

	// visual
	Transform shutter;
	Material shutterMaterialInstance;
	GameObject tile;
	/// <summary>
	/// Backing value for dirtiness, kept in 0..1 by the property setter.
	/// </summary>
	[Serialized][DontSerializeIn( SerializationContext.Context.Blueprint )] float _dirtiness = 0f;
	
	[System.NonSerialized] [Serialized] public float cleaningThreshold = 0.75f;
	[System.NonSerialized] [Serialized] public bool synchronizedCleaningThreshold = true;


	protected CleanShopJob cleanShopJob;

	public event OnStateChangedHandler OnStateChanged;

	public delegate void OnStateChangedHandler();
	
	public event OnCustomerCountChangedHandler OnCustomersCountChanged;

	public delegate void OnCustomerCountChangedHandler();
	
	public event OnMissedCustomersLastMonthCountChangedHandler OnMissedCustomersLastMonthCountChanged;

	public delegate void OnMissedCustomersLastMonthCountChangedHandler();
	
	public event OnCleaningThresholdChangedHandler OnCleaningThresholdChanged;

	public delegate void OnCleaningThresholdChangedHandler();
	
	public event OnSynchronizeCleaningThresholdChangedHandler OnSynchronizeCleaningThresholdChanged;

	public delegate void OnSynchronizeCleaningThresholdChangedHandler();

	public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;
	
	/// <summary>
	/// The total amount of customers who entered this.shop for a visit and have paid since it was build.
	/// </summary>
	[Serialized] [DontSerializeIn( SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario )]
	public int customersCount { get; private set; }

	[Serialized] [DontSerializeIn( SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario )]
	public int missedCustomersLastMonthCount { get; private set; }

	[Serialized] [DontSerializeIn( SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario )]
	public int missedCustomersCurrentMonthCount { get; private set; }
	
	/// <summary>
	/// Reads as 0 and ignores writes unless canBeCleaned is true, so shops that cannot be cleaned
	/// never get dirty.
	/// </summary>
	public float dirtiness {
		get {
			if( !this.canBeCleaned ) {
				return 0f;
			}
			return this._dirtiness;
		}
		protected set {
			if( !this.canBeCleaned ) {
				return;
			}

			// Only an increase can start a cleaning job. Cleaning, which lowers the value, never
			// queues a new one.
			bool dirtier = value > this._dirtiness;
			this._dirtiness = Mathf.Clamp01( value );
			
			if(dirtier)
				this.checkTriggerCleanShopJob();
			
			// Raised on every successful set, even when the clamped value is unchanged.
			this.OnDirtinessChanged.raise();
		}
	}

	/// <summary>
	/// Fraction of the way from the threshold to fully dirty, clamped to 0..1. With threshold 0.75
	/// and dirtiness 0.875 this gives 0.5. Any dirtiness at or below the threshold gives 0.
	/// </summary>
	public float needsCleaningPercentage {
		get {
			return Mathf.InverseLerp( cleaningThreshold, 1f, dirtiness );
		}
	}
	
	[Serialized][DontSerializeIn( SerializationContext.Context.Blueprint )]
	public int lastCleanedTime { get; protected set; }

	/// <summary>
	/// Base shops cannot be cleaned. Subclasses override this to enable the whole dirtiness and
	/// cleaning path.
	/// </summary>
	public virtual bool canBeCleaned {
		get {
			return false;
		}
	}

	protected Shop() { }

	protected override void Awake()
	{
		base.Awake();
		this.instanceID = base.GetInstanceID();

		// Reading renderer.material creates a per-object material copy, so the shutter UV offset
		// can be animated without affecting other shops. onKill destroys that copy.
		this.shutter = transform.FindRecursive( "shutter" );
		if( this.shutter != null )
		{
			this.shutterMaterialInstance = this.shutter.GetComponent<Renderer>().material;
		}
	}

	protected override void Reset()
	{
		base.Reset();
		this.collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		// Every later open or close goes through onStateChanged, so the visuals, doors and pip
		// follow the opened flag.
		OnStateChanged += onStateChanged;

		if(!dontSerialize)
			this.gameController.park.addShop(this);
		
		if( !this.isPreview )
		{
			ConnectivityMapper.Instance.triggerRemapping();
			this.gameController.park.visibilityGrid.add(this);
			
			// A freshly built shop on a zoned tile is named after the zones, e.g. zones A and B
			// give "A, B ShopName". Loaded shops keep their saved name.
			if( !this.isDeserialized ) {
				LandPatch patch = this.gameController.park.getTerrain( this.tilePosition.x, this.tilePosition.z );
				if ( patch != null && patch.hasZone() ) {
					string zoneNames = "";

					var patchZones = patch.getZones();
					for ( int i = 0; i < patchZones.Count; i++ ) {
						if(i > 0)
							zoneNames += ", ";
						zoneNames += patchZones[i].Name;
					}
					setCustomizedName( zoneNames + " " + getName() );
				}
			}
		}

		// Rolls the missed-customer counters each month. onKill removes this handler.
		EventManager.Instance.OnMonthChanged += updateMissedCustomersCount;
		
		if( !isPreview ) {
			// A processor loaded from a save is reused. Either way its building link is set before
			// initialize is called.
			if ( maintenancePaymentProcessor == null ) {
				maintenancePaymentProcessor = new BuildingMaintenancePaymentProcessor();
			}
			maintenancePaymentProcessor.building = this;
			maintenancePaymentProcessor.initialize();
		}
		
		// New shops count as just cleaned. Loaded shops look up any CleanShopJob still held by the
		// job agency, so hasCleaningJobActive stays correct after loading.
		if(!this.isDeserialized) {
			this.lastCleanedTime = ParkInfo.ParkTime;
		} else {
			this.cleanShopJob = this.gameController.park.jobAgency.findJob<CleanShopJob>( this );
		}
		
		this.updatePipState();
	}

	public void onPreviewRendered()
	{
		if( this.shutterMaterialInstance != null )
		{
			// Shows previews with the shutter texture at the same offset that animateOpen ends on.
			this.shutterMaterialInstance.SetTextureOffset( "_MainTex", new Vector2( 0f, -0.5f ) );
		}
	}

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		this.spawnCorrectTile();
	}

	public override void onNeighbouringBlockStyleChanged()
	{
		base.onNeighbouringBlockStyleChanged();
		this.spawnCorrectTile();
	}

	/// <summary>
	/// Rebuilds connector pieces on every call: it discards the previous "Connectors" group, then
	/// adds one connector per adjacent path, using that path's material and facing the path's side.
	/// </summary>
	protected virtual void spawnCorrectTile()
	{
		if( this.tile != null )
		{
			DestroyPart( this.tile );
			this.tile = null;
		}

		foreach( BlockNeighbour neighbour in getConnected() ) {
			if( neighbour.block is Path ) {
				Path path = ( Path ) neighbour.block;
				GameObject connector = Instantiate( ScriptableSingleton<AssetManager>.Instance.pathTileMapper.tileShopConnectorGO );
				connector.GetComponent<Renderer>().sharedMaterial = path.getPathStyleContainer()
					.getPathStyle( path.pathStyleID ).material;

				if( this.tile == null ) {
					// The group object is created lazily, so a shop with no adjacent path has no
					// connector object.
					this.tile = new GameObject( "Connectors" );
					this.tile.transform.parent = this.transform;
					this.tile.transform.localPosition = new Vector3( 0f, 0.004f, 0f );
				}

				connector.transform.parent = this.tile.transform;
				connector.transform.localPosition = Vector3.zero;
				connector.transform.forward = this.getAttachmentForward( neighbour.side );

				// Copies the path's per-renderer colour overrides when the path has a tile
				// renderer. Otherwise it falls back to the path's CustomColors component, if one
				// exists.
				if( path.tileMeshRenderer != null ) {
					MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
					path.tileMeshRenderer.GetPropertyBlock( propertyBlock );
					connector.GetComponent<MeshRenderer>().SetPropertyBlock( propertyBlock );
				} else {
					CustomColors customColors = path.GetComponent<CustomColors>();
					if( customColors != null ) {
						connector.AddComponent<CustomColors>().setColors( customColors.getColors(), false );
					}
				}
			}
		}
	}

	public override Vector3 getAttachmentForward( int side )
	{
		// Shops return the reverse of the base block's attachment direction. spawnCorrectTile uses
		// this to orient each connector.
		return -base.getAttachmentForward( side );
	}

	public virtual float gaugeInterest( Person person )
	{
		// The subclass interest is scaled by a satisfaction factor and the park's campaign
		// multiplier, then clamped to 0..1. Mathf.Lerp clamps its input, so the satisfaction
		// factor always lies between 0.1 and 1, and a poorly rated shop keeps a tenth of its
		// interest.
		return Mathf.Clamp01( calculateInterest( person ) * Mathf.Lerp(0.1f,1f,Utility.normalizedSigmoid( 0,1, this.satisfactionRate ) ) * GameController.Instance.park.getExtraCampaignInterestMultiplier( this, person ) );
	}

	protected abstract float calculateInterest( Person person );
	
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo) {
		// The target is first moved to the shop's border point nearest the walker. Then its offset
		// along the edge is kept inside the 0.3..0.7 walk range.
		walkTo = getClosestBorderPoint(walkFrom, 0.499f);

		Vector3 dirLocal = walkTo - (Vector3)tilePosition;
		// A walker outside the shop's z span approaches across a z edge, so x is clamped.
		// Otherwise z is clamped. For example, an x offset of 0.1 is moved by 0.2 to 0.3.
		if (walkFrom.z < tilePosition.z || walkFrom.z > tilePosition.z + 1)
		{
			if (dirLocal.x < getMinWalkRange())
			{
				walkTo.x += getMinWalkRange() - dirLocal.x;
			} 
			else if (dirLocal.x > getMaxWalkRange())
			{
				walkTo.x += getMaxWalkRange() - dirLocal.x;
			}
		}
		else
		{
			if (dirLocal.z < getMinWalkRange())
			{
				walkTo.z += getMinWalkRange() - dirLocal.z;
			}
			else if (dirLocal.z > getMaxWalkRange())
			{
				walkTo.z += getMaxWalkRange() - dirLocal.z;
			}
		}
		
		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}

	public override float getMinWalkRange() {
		return 0.3f;
	}

	public override float getMaxWalkRange() {
		return 0.7f;
	}

	public void receiveRating( float satisfaction )
	{
		// Exponential moving average that gives each rating 5% weight. A rate of 0.5 followed by a
		// rating of 1 becomes 0.525. Out-of-range ratings are clamped first.
		this.satisfactionRate = this.satisfactionRate * 0.95f + ( Mathf.Clamp( satisfaction, 0, 1 ) ) * 0.05f;
		this.OnSatisfactionRateChanged.raise();
	}

	public float getAttractedGuests()
	{
		return this.satisfactionRate * 5f;
	}

	public float getSatisfactionRate()
	{
		return this.satisfactionRate;
	}
	
	public override bool canPathThrough()
	{
		return false;
	}

	public override bool canBeWanderedOn( Block fromBlock, Person byPerson ) {
		// don't allow people to wander to shops
		return false;
	}

	public override bool canBeSteppedOn( Block fromBlock, IPathfindingAgent byPerson = null )
	{
		// A null agent counts as a guest. Employees skip this check and use the base rule.
		if ( walkableFlag == WalkableFlagType.DIRECTIONAL && ( byPerson == null || !byPerson.isEmployee() ) )
		{
			var dir = (fromBlock.centerPosition - centerPosition);
			dir.y = 0f;
			dir.Normalize();

			// A neighbour can step in only if it lies in front of the shop, meaning a positive dot
			// product with the shop's forward vector on the horizontal plane.
			float dot = Vector3.Dot( cachedTransform.forward, dir );

			return dot > 0;
		}

		return base.canBeSteppedOn( fromBlock, byPerson );
	}

	/// <summary>
	/// Whether the shop is open/animatronics active/employee can be loaded at a work position/is an active attraction.
	/// </summary>
	public virtual bool canBeUsed() {
		return this.opened;
	}

	public override void registerDoor(Door door)
	{
		base.registerDoor(door);
		this.updateDoorsState();
	}

	/// <summary>
	/// Prevents guests from passing through the shop when it's closed.
	/// </summary>
	protected void updateDoorsState() {
		if( this.doors == null ) {
			return;
		}

		bool canBeUsed = this.canBeUsed();

		// Only doors whose far side passes canBeSteppedOn are forced open. That check runs with no
		// agent, so it uses the guest direction rule.
		foreach( Door door in this.doors ) {
			Block otherBlock = door.block1;
			if( otherBlock == this )
				otherBlock = door.block2;

			if( this.canBeSteppedOn( otherBlock ) ) {
				door.setForceOpen( canBeUsed );
			}
		}
	}
	
	protected void increaseCustomersCount()
	{
		this.customersCount++;
		if(this.OnCustomersCountChanged != null)
			this.OnCustomersCountChanged();
	}
	
	protected virtual MonthlyTransactions.Transaction getTransactionType()
	{
		return MonthlyTransactions.Transaction.SOUVENIR;
	}

	public virtual string getAdditionalStatsString()
	{
		return String.Empty;
	}

	/// <summary>
	/// Does nothing if the shop is already open, so the sound and OnStateChanged fire only on a
	/// real change. close follows the same rule.
	/// </summary>
	public void open() {
		if( this.opened ) {
			return;
		}

		ScriptableSingleton<SoundAssetManager>.Instance.uiRideOpen.play2D();

		this.opened = true;
		if( this.OnStateChanged != null ) {
			this.OnStateChanged();
		}
	}

	protected virtual void onStateChanged() {
		// Uses Unity's overloaded equality to skip the update when the shop's object has already
		// been destroyed.
		if ( (UnityEngine.Object) this != (UnityEngine.Object) null ) {
			this.updateShutterState();
			updatePipState();
		}
	}
	/// <summary>
	/// Always succeeds and returns an empty message.
	/// </summary>
	public bool canOpen( out string errorMessage ) {
		errorMessage = "";

		return true;
	}

	protected void openShutters() {
		if( shutter != null && shuttersClosed )
		{
			// Coroutines are started and stopped by name, so an animation in progress in the other
			// direction is cancelled before the new one begins.
			StopCoroutine( "animateClose" );
			StartCoroutine( "animateOpen" );
		}

		shuttersClosed = false;
	}

	IEnumerator animateOpen() {
		Vector2 uvOffset = new Vector2( 0, 0 );
		Vector2 targetOffset = new Vector2( 0, -.5f );

		float t = 0;
		// Moves the shutter texture offset from 0 to -0.5 over about one second of frame time,
		// then hides the shutter object.
		while( t < 1f ) {
			t = Mathf.Clamp01( t + Time.deltaTime );

			uvOffset = Vector2.Lerp( uvOffset, targetOffset, t );
			shutterMaterialInstance.SetTextureOffset( "_MainTex", uvOffset );

			yield return null;
		}

		shutter.gameObject.SetActive( false );
	}

	public void close() {
		if( !this.opened ) {
			return;
		}

		ScriptableSingleton<SoundAssetManager>.Instance.uiRideClose.play2D();

		this.opened = false;
		if( this.OnStateChanged != null ) {
			this.OnStateChanged();
		}
	}

	protected void updateShutterState() {
		if( this.canBeUsed() ) {
			this.openShutters();
		} else {
			this.closeShutters();
		}

		this.updateLightEffectsState();
		this.updateDoorsState();
	}

	protected void closeShutters() {
		if( shutter != null && !shuttersClosed )
		{
			StopCoroutine( "animateOpen" );
			StartCoroutine( "animateClose" );
		}
		shuttersClosed = true;
	}

	IEnumerator animateClose() {
		// The shutter is reactivated first because animateOpen leaves it hidden.
		shutter.gameObject.SetActive( true );

		Vector2 uvOffset = new Vector2( 0, -.5f );
		Vector2 targetOffset = new Vector2( 0, 0 );
		
		float t = 0;
		while( t < 1f ) {
			t = Mathf.Clamp01( t + Time.deltaTime );

			uvOffset = Vector2.Lerp( uvOffset, targetOffset, t );
			shutterMaterialInstance.SetTextureOffset( "_MainTex", uvOffset );

			yield return null;
		}
	}
	
	public override bool onOpenInfoWindow()
	{
		// Always returns true. updatePipState also subscribes this method to the pip's click
		// event.
		UIWindowsController.Instance.spawnWindowFromPrefab<ShopInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.shopInfoWindowGO, this).setObject(this);
		return true;
	}
	
	public void setCustomizedName( string attractionName )
	{
		this.customizedName = attractionName;
		this.__customizedColorizedName = null;

		if( this.OnCustomizedNameChanged != null )
			this.OnCustomizedNameChanged();
	}

	public string getCustomizedName()
	{
		if( this.customizedName != null )
			return this.customizedName;
		return this.getName();
	}

	public string getCustomizedColorizedName()
	{
		// The string is built once per name and wraps the name in a colour tag and a link carrying
		// instanceID.
		if( this.__customizedColorizedName == null )
			this.__customizedColorizedName = "<color=#ed7600><link=\"" + this.instanceID + "\">" + this.getCustomizedName() + "</link></color>";
		return this.__customizedColorizedName;
	}
	
	public string getAdvertisedObjectName( bool customizedName = true )
	{
		if( !customizedName )
			return this.getName();

		return this.getCustomizedName();
	}
	
	/// <summary>
	/// Reverses the registrations made in Awake and Initialize: the maintenance processor, the
	/// material copy, the park shop list, the visibility grid and the month event.
	/// </summary>
	protected override void onKill()
	{
		base.onKill();

		if ( this.maintenancePaymentProcessor != null ) {
			this.maintenancePaymentProcessor.kill();
		}

		if( this.shutterMaterialInstance != null )
		{
			Destroy( this.shutterMaterialInstance );
		}

		this.gameController.park.removeShop(this);

		if( !this.isPreview ) {
			ConnectivityMapper.Instance.triggerRemapping();
			this.gameController.park.visibilityGrid.remove(this);
		}

		EventManager.Instance.OnMonthChanged -= updateMissedCustomersCount;
	}
	
	public virtual List<RectTransform> getInfoUIPanels()
	{
		return new List<RectTransform>() { Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopInfoPanelGO) };
	}
	
	/// <summary>
	/// Returns the default stats list as [0] and finance panel as [1].
	/// Additional UI panels can be used by overriding this method.
	/// </summary>
	public virtual List<RectTransform> getStatsUIPanels()
	{
		var uiPanels = new List<RectTransform>() {
			Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopStatsPanelGO),
			Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopFinancePanelGO)
		};

		return uiPanels;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		
		if( this.notConnectedPip != null )
			Destroy( this.notConnectedPip.gameObject );
	}
	
	protected Parkitect.UI.InfoPip notConnectedPip;
	
	/// <summary>
	/// Updates the info, "needs path connection"-pip state.
	/// </summary>
	protected virtual void updatePipState()
	{
		// Previews never show the pip.
		if( this.isPreview )
		{
			return;
		}

		bool connected = false;
		foreach( BlockNeighbour neighbour in getConnected() )
		{
			if( neighbour.block is Path )
			{
				Path path = neighbour.block as Path;

				// Directional and forward-walkable shops count as connected only if a path lies in
				// front. Other shops are connected by any adjacent path.
				if ( this.walkableFlag == WalkableFlagType.DIRECTIONAL || this.walkableFlag == WalkableFlagType.FORWARD )
				{
					Vector3 dir = (path.transform.position - this.transform.position).normalized;
					connected = Vector3.Dot( this.transform.forward, dir ) > 0;
					if( connected )
						break;
				}
				else
				{
					connected = true;
				}
			}
		}

		// The warning appears only while the shop is open. The existing pip is killed or a new one
		// created only when that state changes.
		bool showPip = !connected && this.opened;
		
		if( !showPip && this.notConnectedPip != null )
		{
			this.notConnectedPip?.Kill();
			this.notConnectedPip = null;
		}
		else if( showPip && this.notConnectedPip == null )
		{
			this.notConnectedPip = Instantiate( ScriptableSingleton<AssetManager>.Instance.infoPipNoPath );
			this.notConnectedPip.target = transform;
			
			this.notConnectedPip.OnClicked += onOpenInfoWindow;
		}
	}

	protected override void onConnectivityChanged()
	{
		base.onConnectivityChanged();
		
		// The pip refresh is deferred through DelayedExecution instead of running inside the
		// connectivity callback.
		DelayedExecution.add(this.gameObject, updatePipState, -1f );
	}

	public override void serialize( SerializationContext context, Dictionary<string, object> values )
	{
		base.serialize( context, values );

		// Settings are stored as a nested object under "settings". deserialize fills the object
		// returned by getSettings, so subclasses must return their live settings instance.
		values.Add( "settings", Serializer.serialize( context, this.getSettings() ) );
	}

	public abstract ShopSettings getSettings();
	
	public override void deserialize( SerializationContext context, Dictionary<string, object> values )
	{
		base.deserialize( context, values );

		Serializer.deserialize( context, this.getSettings(), (Dictionary<string, object>)values["settings"] );

		// Saves below version 55 rebuild the running totals by summing every history entry, e.g.
		// entries with revenue 40 and 60 give totalRevenue 100.
		if( context.header.savegameVersion < 55 ) {
			this.totalExpenses = 0.0;
			this.totalRevenue = 0.0;
			
			foreach( ShopTransactionHistories.HistoryEntry entry in this.transactionHistories.getHistoriesINTERNAL() ) {
				this.totalExpenses += entry.totalExpenses;
				this.totalRevenue += entry.totalRevenue;
			}
			
			this.transactionHistories.getCurrentEntry();
		}
	}

	public ResearchCategoryType getResearchCategory()
	{
		return ResearchCategoryType.SHOPS;
	}

	public string getResearchReferenceName()
	{
		return this.getReferenceName();
	}

	public string getResearchName()
	{
		return this.getName();
	}

	public bool isResearchableInPark()
	{
		return DLC.isOwnedAndEnabledInCurrentPark(this.dlcID);
	}

	public override bool isAvailable()
	{
		// Requires the base check, and also either no scenario, the item unlocked in the
		// scenario's research, or the scenario editor being open.
		return base.isAvailable() && ( GameController.Instance.park.scenario == null ||
               GameController.Instance.park.scenario.research.isUnlocked( this.getResearchReferenceName() ) ||
               GameController.Instance.isInScenarioEditor );
	}

	public void onGuestReject()
	{
		this.missedCustomersCurrentMonthCount++;
	}
	
	/// <summary>
	/// Called on each month change. It moves this month's rejections to last month and resets the
	/// current count to 0.
	/// </summary>
	public void updateMissedCustomersCount()
	{
		this.missedCustomersLastMonthCount = this.missedCustomersCurrentMonthCount;
		this.missedCustomersCurrentMonthCount = 0;

		if( this.OnMissedCustomersLastMonthCountChanged != null )
			this.OnMissedCustomersLastMonthCountChanged();
	}

	public float getRevenueLastMonth()
	{
		// Skips the newest entry and reads the one before it. With fewer than two entries the
		// result is 0. getProfitLastMonth follows the same rule.
		ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> entries = this.transactionHistories.getHistories();
		if( entries.Count >= 2 )
		{
			return entries[entries.Count - 2].totalRevenue;
		}

		return 0f;
	}

	public float getProfitLastMonth()
	{
		ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> entries = this.transactionHistories.getHistories();
		if( entries.Count >= 2 )
		{
			return entries[entries.Count - 2].totalProfit;
		}

		return 0f;
	}

	/// <summary>
	/// Sum of all negative transaction amounts, so this value is zero or negative.
	/// </summary>
	[Serialized][DontSerializeIn( SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario )]
	private double totalExpenses = 0.0;
	
	[Serialized][DontSerializeIn( SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario )]
	private double totalRevenue = 0.0;

	public double getTotalProfit() {
		// Adds the totals because expenses are stored as negative numbers. Revenue 100 and
		// expenses -30 give a profit of 70.
		return totalRevenue + totalExpenses;
	}
	
	public double getTotalRevenue() {
		return totalRevenue;
	}
	
	public void addTransaction( string key, float amount )
	{
		// Positive amounts count as revenue. Zero and negative amounts go to expenses, where a
		// zero adds nothing.
		if( amount > 0f )
			this.totalRevenue += amount;
		else
			this.totalExpenses += amount;
		
		this.transactionHistories.addTransaction( key, amount );
	}

	public ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> getTransactionHistories()
	{
		return this.transactionHistories.getHistories();
	}

	public float getMaintenanceCost()
	{
		// Closed shops report no maintenance cost.
		if ( !opened ) {
			return 0f;
		}
		
		return maintenanceCost;
	}

	public void onMaintenancePaid( float amount )
	{
		// Recorded as a negative transaction with a null key, so it counts toward totalExpenses.
		addTransaction( null, -amount );
	}
	
	/// <summary>
	/// Triggers a cleaning job if necessary.
	/// </summary>
	private void checkTriggerCleanShopJob() {
		// Cleaning is queued automatically only for an open, non-preview shop that is above its
		// threshold and has no valid job pending.
		if(!this.opened || this.isPreview || !this.requiresCleaning() || this.hasCleaningJobActive() )
			return;
		
		enqueueCleaningJob(false);
	}
	
	/// <summary>
	/// Triggers a cleaning job by player request, if the ride does not have an clean-job pending.
	/// </summary>
	public virtual void triggerClean() {
		if(canBeCleaned && !hasCleaningJobActive())
			enqueueCleaningJob(true);
	}
	
	/// <summary>
	/// Do we have a cleaning job active?
	/// </summary>
	public bool hasCleaningJobActive() {
		return cleanShopJob != null && cleanShopJob.isValid();
	}
	
	/// <summary>
	/// Is any janitor currently cleaning our machine?
	/// </summary>
	public bool isBeingCleaned() {
		// Active means a janitor is working on the job, not just that it is queued.
		return hasCleaningJobActive() && cleanShopJob.state == Job.State.ACTIVE;
	}

	public bool requiresCleaning() {
		// Compares against the local cleaningThreshold field, not getCleaningThreshold.
		return canBeCleaned && this.dirtiness > this.cleaningThreshold;
	}

	public CleanShopJob getCleaningJob() {
		return this.cleanShopJob;
	}

	public bool isClean() {
		// Dirtiness of 0.01 or less counts as clean, which ends cleaning early and avoids chasing
		// exact zero.
		return this.dirtiness <= 0.01f;
	}

	public virtual void clean( float cleanAmount ) {
		if( this.isClean() ) {
			return;
		}

		// Each set of dirtiness goes through the clamping property setter.
		this.dirtiness -= cleanAmount;
		this.dirtiness = Mathf.Clamp01( this.dirtiness );

		// Once clean, the cleaned time is recorded and both events fire. The global event reports
		// whether the current job was requested by the player.
		if( this.isClean() ) {
			this.lastCleanedTime = ParkInfo.ParkTime;

			OnShopCleaned.raise();
			EventManager.Instance.RaiseOnShopCleaned(this, this.cleanShopJob.manually );
		}
	}

	public float getCleaningThreshold() {
		// While synchronized, the park's shared value is returned instead of the local field.
		if( this.synchronizedCleaningThreshold ) {
			return GameController.Instance.park.getSynchronizedCleaningThreshold( this );
		}

		return this.cleaningThreshold;
	}

	public void setCleaningThreshold( float cleaningThreshold ) {
		// The park's shared value is updated when synchronized. The local field is always written
		// too, so it stays current if synchronization is later turned off.
		if( this.synchronizedCleaningThreshold ) {
			GameController.Instance.park.setSynchronizedCleaningThreshold( this, cleaningThreshold );
		}

		this.cleaningThreshold = cleaningThreshold;

		if( this.OnCleaningThresholdChanged != null )
			this.OnCleaningThresholdChanged();
	}

	public void setSynchronizeCleaningThreshold( bool sync ) {
		this.synchronizedCleaningThreshold = sync;

		if( sync ) {
			// Turning synchronization on pushes this shop's current threshold to the park.
			GameController.Instance.park.setSynchronizedCleaningThreshold( this, this.cleaningThreshold );
		}

		if( this.OnSynchronizeCleaningThresholdChanged != null )
			this.OnSynchronizeCleaningThresholdChanged();
	}

	/// <summary>
	/// Disables light effects if the component is shut. (e.g. light beams)
	/// </summary>
	protected void updateLightEffectsState() {
		bool canBeUsed = this.canBeUsed();
		// Searches the children on every call, so light effects added after spawning are included.
		foreach( ILightEffect effect in this.GetComponentsInChildren<ILightEffect>() ) {
			effect.setEnabled(canBeUsed);
		}
	}

	protected void enqueueCleaningJob( bool manually ) {
		// Replaces any previous job reference. Callers check hasCleaningJobActive first to avoid
		// duplicate jobs.
		this.cleanShopJob = new CleanShopJob( this, manually );
		this.gameController.park.jobAgency.addJob( this.cleanShopJob );

		this.OnCleanShopJobStarted.raise( this.cleanShopJob );
	}
	
	public MainThreadEvent OnSatisfactionRateChanged { get; } = new MainThreadEvent();
	public MainThreadEvent OnDirtinessChanged = new MainThreadEvent();
	public MainThreadEvent OnShopCleaned = new MainThreadEvent();
	public MainThreadEvent<CleanShopJob> OnCleanShopJobStarted = new MainThreadEvent<CleanShopJob>();
	
	public VisibilityGridEntryData visibilityGridData { get; set; }
	
	public void onBeforeUseInVisibilityGrid()
	{
		getReferenceName();
	}
	
	public VoxelizeInstruction getVoxelizeInstruction()
	{
		return new VoxelizeInstruction {
			flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
			localToWorldMatrix = logicTransform.localToWorldMatrix,
			obj = this
		};
	}

	public virtual VisualScoreInfo getVisualScore()
	{
		// Every shop gets a flat visual score of 0.05 unless a subclass overrides this.
		return new VisualScoreInfo( 0.05f );
	}

	public uint getVisibilityGridOctreeID()
	{
		return objectID;
	}

	public BuildableObject getBuildableObject()
	{
		return this;
	}

}

public class ShopSettings : SerializedRawObject {

}
