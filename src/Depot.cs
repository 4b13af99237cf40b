/*
 * Receives resource deliveries on a deliveries pad it spawns. It counts crates delivered, keeps
 * the list of shops linked to it, and hands trash bags on to the park's first deliveries building.
 * Initialize creates a transport system connector and, unless one was restored, the pad; it finds
 * the entrance tile used as trash dump block and registers the depot as a trash bag receiver.
 * onKill undoes each of these. Every update event calls updatePipState, which at most once per
 * second chooses the info pip to show: the missing transport connection pip first, then the base
 * class pips, then the no connected shops pip.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Building where deliveries for connected shops are received</summary>
public class Depot : UtilityBuilding, ITrashBagReceiver, ISerialized, IUpdateEvent, IEventedObject
{
    /// <summary>
    /// Serialized, so a loaded depot already has its pad when Initialize runs, and no second pad is
    /// spawned.
    /// </summary>
    [Serialized]
    public DeliveriesPad deliveriesPlatform { get; private set; }
    
    /// <summary>
    /// Excluded from blueprints and scenarios, so depots placed from those start counting at zero.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int cratesDelivered { get; private set; }
    
    /// <summary>
    /// Not serialized; Initialize spawns a fresh connector on every run, and onKill kills it.
    /// </summary>
    public TransportSystemConnector transportSystemConnector { get; private set; }
    
    /// <summary>Where to spawn the transportSystemConnectorPiece</summary>
    public Vector3 transportSystemConnectorLocalPosition;
    public GameObject transportSystemConnectorPiece;
    /// <summary>
    /// Entrance platform tile. spawnPlatformTiles sets it directly, and Initialize finds it by
    /// position for tiles made another way. getTrashDumpBlock returns it.
    /// </summary>
    private Block buildingBlock;

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
    
    // An InfoPip to tell the player, that the depot is not part of any recycler path network
    private Parkitect.UI.InfoPip noTransportSystemConnectionInfoPip;
    
    public delegate void OnConnectedShopAddedHandler(ProductShop shop);
    public event OnConnectedShopAddedHandler OnConnectedShopAdded;
    public delegate void OnConnectedShopRemovedHandler(ProductShop shop);
    public event OnConnectedShopRemovedHandler OnConnectedShopRemoved;

    /// <summary>
    /// Holds no duplicates because onShopConnectionAdded checks Contains before adding.
    /// </summary>
    private List<ProductShop> connectedShops = new List<ProductShop>();
    
    /// <summary>When the info pip state was last updated.</summary>
    private float lastNotConnectedInfoPipUpdate = float.MinValue;

    // Info pip to tell the player, that no shops are selling products from this depot
    private Parkitect.UI.InfoPip noShopsConnectedInfoPip;

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            // Tiles that did not come through spawnPlatformTiles leave this null, so the entrance
            // tile is found by matching tile center to the entrance position.
            if (buildingBlock == null)
            {
                var entrancePos = getTilePos(entranceX, entranceZ);
                foreach (var t in platformTiles)
                {
                    if (t.centerPosition == entrancePos)
                    {
                        buildingBlock = t;
                        break;
                    }
                }
            }

            // Same walkable flag that spawnPlatformTiles gives the entrance tile.
            buildingBlock.walkableFlag = Block.WalkableFlagType.FORWARD;
        }

        transportSystemConnector = ScriptableSingleton<AssetManager>.Instance
            .instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
        // Only the preview parents the connector, so it follows the ghost building. A placed depot
        // leaves it at the root.
        if (isPreview)
            transportSystemConnector.transform.parent = transform;
        // TransformPoint maps the local offset through the building's rotation, so a rotated depot
        // gets a rotated connector spot.
        transportSystemConnector.transform.position = transform.TransformPoint(transportSystemConnectorLocalPosition);
        transportSystemConnector.isPreview = isPreview;
        transportSystemConnector.isMultiplayerPreview = isMultiplayerPreview;
        transportSystemConnector.dontRegisterBlock = isPreview;
        transportSystemConnector.dontSerialize = dontSerialize;
        // Connector and pad are marked indestructible; the depot kills both itself in onKill.
        transportSystemConnector.setCanBeDestroyed(false);
        transportSystemConnector.Initialize();

        // Skipped when the pad was restored from a save. The settings after this block run in both
        // cases.
        if (deliveriesPlatform == null)
        {
            deliveriesPlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<DeliveriesPad>(Prefabs.DeliveriesPadDepot);
            deliveriesPlatform.transform.position = getTilePos(1,0);
            deliveriesPlatform.isPreview = isPreview;
            deliveriesPlatform.isMultiplayerPreview = isMultiplayerPreview;
            deliveriesPlatform.dontRenderOnStart = true;
            deliveriesPlatform.dontRegisterBlock = isPreview;
            deliveriesPlatform.dontSerialize = dontSerialize;
            deliveriesPlatform.canHaveHandrails = false;
            deliveriesPlatform.setPickupPosition(getTilePos(entranceX, entranceZ));
            deliveriesPlatform.Initialize();
        }
        // Repeated outside the spawn block so that a restored pad also gets these settings.
        deliveriesPlatform.setCanBeDestroyed(false);
        deliveriesPlatform.canHaveHandrails = false;
        if (isPreview)
            deliveriesPlatform.transform.parent = transform;
                                      
        // Pickup spot is the entrance tile, set again for a restored pad.
        deliveriesPlatform.setPickupPosition(getTilePos(entranceX, entranceZ));                               
        
        if (!isPreview)
        {
            // Only placed depots join the park's trash bag receivers; onKill removes them again.
            gameController.park.trashBagReceivers.Add(this);
            // On this first call lastNotConnectedInfoPipUpdate is still float.MinValue, so the one
            // second throttle lets it through.
            updatePipState();
        }
    }

    /// <summary>
    /// The pips are separate instantiated objects, so they are destroyed here along with the depot.
    /// </summary>
    protected override void OnDestroy()
    {
        if (noTransportSystemConnectionInfoPip != null)
            Destroy(noTransportSystemConnectionInfoPip.gameObject);
        if (noShopsConnectedInfoPip != null)
            Object.Destroy(noShopsConnectedInfoPip.gameObject);

        base.OnDestroy();
    }

    protected override void updatePipState()
    {
        // Have this function rerun at most every second, to aboid unnecessary computation time comsumption
        if (isPreview || Time.unscaledTime - lastNotConnectedInfoPipUpdate < 1f)
            return;

        // Example: a run at 10.4 seconds of unscaled time blocks every call until 11.4.
        lastNotConnectedInfoPipUpdate = Time.unscaledTime;

        // Check for transport system connection
        var hasTransportSystemConnection = false;
        // Connected if any deliveries building's connector reaches this one. With no deliveries
        // buildings the flag stays false and the pip appears.
        for (int i = 0; i < gameController.park.deliveriesBuildings.Count; i++)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(gameController.park.deliveriesBuildings[i].transportSystemConnector, transportSystemConnector))
            {
                hasTransportSystemConnection = true;
                break;
            }
        }

        // Acts only on a change of state, so an existing pip is neither recreated nor killed
        // again.
        if (hasTransportSystemConnection && noTransportSystemConnectionInfoPip != null)
        {
            noTransportSystemConnectionInfoPip.Kill();
            noTransportSystemConnectionInfoPip = null;
        }
        else if (!hasTransportSystemConnection && noTransportSystemConnectionInfoPip == null)
        {
            // Kill the InfoPip for connectivity path, because they overlap
            activeInfoPip?.Kill();
            activeInfoPip = null;

            // Anchored to the entrance. A click opens the depot info window.
            noTransportSystemConnectionInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoConnection);
            noTransportSystemConnectionInfoPip.target = entrance.transform;
            // No need to unsubscribe, because the object gets destroyed anyway
            noTransportSystemConnectionInfoPip.OnClicked += onOpenInfoWindow;

            // Recorded as activeInfoPip so that later branches can kill it through that field.
            activeInfoPip = noTransportSystemConnectionInfoPip;
        }

        // Make sure the noTransportSystemConnectionInfoPip doesn't overlap with the noPathConnectionInfoPip
        if (noTransportSystemConnectionInfoPip == null)
        {
            // The base pip handling runs only while no transport pip is shown.
            base.updatePipState();
        }

        // The shop check runs only when neither the path pip nor the transport pip is present.
        // Otherwise an existing shops pip is left untouched.
        if (noPathConnectionInfoPip == null && noTransportSystemConnectionInfoPip == null)
        {
            // Check for connected shops
            if (connectedShops.Count != 0 && noShopsConnectedInfoPip != null)
            {
                noShopsConnectedInfoPip.Kill();
                noShopsConnectedInfoPip = null;
            }
            else if (connectedShops.Count == 0 && noShopsConnectedInfoPip == null)
            {
                // Kill the InfoPip for connectivity path, because they overlap
                activeInfoPip?.Kill();
                activeInfoPip = null;

                // Created only for the change to zero shops, and tracked as activeInfoPip like the
                // transport pip.
                noShopsConnectedInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoShopsConnected);
                noShopsConnectedInfoPip.target = entrance.transform;
                // No need to unsubscribe, because the object gets destroyed anyway
                noShopsConnectedInfoPip.OnClicked += onOpenInfoWindow;

                activeInfoPip = noShopsConnectedInfoPip;
            }
        }
    }

    /// <summary>
    /// Adds the pad to the objects belonging to this depot, alongside those the base collects.
    /// </summary>
    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        objectsBelongingToThis.Add(deliveriesPlatform);
    }

    /// <summary>
    /// The pad takes the delivery before its job starts. Each call adds one crate whatever the
    /// delivery holds.
    /// </summary>
    public void receiveDelivery(ResourceDelivery delivery)
    {
        deliveriesPlatform.receiveDelivery(delivery);
        delivery.startDeliveryJob();
        cratesDelivered++;
    }
    
    /// <summary>
    /// Replaces all platform tiles with a single tile at the entrance and keeps it as
    /// buildingBlock.
    /// </summary>
    protected override void spawnPlatformTiles()
    {
        foreach (var tile in platformTiles)
            tile.Kill();
        platformTiles.Clear();
        buildingBlock = spawnPlatformTile(entranceX, entranceZ, Block.WalkableFlagType.FORWARD);
    }
    
    /// <summary>Called by a shop, when this depot is connected to its purchase pad</summary>
    public void onShopConnectionAdded(ProductShop shop)
    {
        // A duplicate add changes nothing and raises no event.
        if (!connectedShops.Contains(shop))
        {
            connectedShops.Add(shop);
            if (OnConnectedShopAdded != null) 
                OnConnectedShopAdded(shop);
        }
    }

    /// <summary>Called by a shop, when the connection between this depot and the purchase pad is interrupted</summary>
    public void onShopConnectionRemoved(ProductShop shop)
    {
        // Remove returns false for shops not in the list, so the event fires only for shops that
        // were connected.
        if (connectedShops.Remove(shop))
        {
            if (OnConnectedShopRemoved != null) 
                OnConnectedShopRemoved(shop);
        }
    }

    public ReadOnlyCollection<ProductShop> getConnectedShops()
    {
        // Read-only wrapper over the live list, so it shows later additions and removals.
        return connectedShops.AsReadOnly();
    }

    /// <summary>Depots handle trash bags by moving them to the first delivery building.</summary>
    public void onTrashBagReceived(TrashBag trashBag)
    {
        // With no deliveries building the bag is not handed on anywhere.
        if (gameController.park.deliveriesBuildings.Count <= 0)
        {
            return;
        }

        // Always the first listed deliveries building, which may not be the one canReceiveTrashBag
        // found reachable.
        gameController.park.deliveriesBuildings[0].receiveTrashBag(trashBag);
    }

    /// <summary>Trash bags can be received if this depot is connected to a delivery building.</summary>
    public bool canReceiveTrashBag()
    {
        foreach (var otherBuilding in gameController.park.deliveriesBuildings)
        {
            // True as soon as one deliveries building's connector is reachable from this depot's
            // connector.
            if (ConnectivityMapper.Instance.canReachEmployees(transportSystemConnector, otherBuilding.transportSystemConnector))
            {
                return true;
            }
        }

        return false;
    }

    public Block getTrashDumpBlock()
    {
        return buildingBlock;
    }
    
    public override bool isAvailable()
    {
        // Needs at least one deliveries building, or the scenario editor, plus the base
        // availability check.
        return (GameController.Instance.park.deliveriesBuildings.Count > 0
            || GameController.Instance.isInScenarioEditor) && base.isAvailable();
    }

    public override bool onOpenInfoWindow()
    {
        Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.depotInfoWindowGO, this).setObject(this);
        return true;
    }

    public override string getAdditionalStatsString()
    {
        return I18N.GetString("<b>Crates delivered:</b> {0}", TextUtility.formatNumber(cratesDelivered));
    }

    public void eventUpdate()
    {
        updatePipState();
    }
    
    /// <summary>
    /// Before killing the connector and pad, each connected shop is told to drop this depot. The
    /// loop runs from the end so indices stay valid if setDepot removes entries from
    /// connectedShops.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();
        
        // disconnect all shops
        for(int i = connectedShops.Count -1; i >= 0; i--)
            connectedShops[i].setDepot(null);

        transportSystemConnector.Kill();
        deliveriesPlatform.Kill();
        
        gameController.park.trashBagReceivers.Remove(this);
    }
}
