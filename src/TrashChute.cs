/*
 * Takes trash bags and passes them to the park's first deliveries building, counting each bag it
 * receives. Initialize marks the entrance tile walkable, spawns a transport system connector and
 * registers the chute as a trash bag receiver; onKill kills the connector and unregisters it. Each
 * update calls updatePipState, which at most once per second shows a no connection pip when no
 * deliveries building reaches the connector. It kills the base path pip for that time and runs the
 * base pip handling only while that pip is absent.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrashChute : UtilityBuilding, ITrashBagReceiver, ISerialized, IUpdateEvent, IEventedObject
{
    public TransportSystemConnector transportSystemConnector { get; private set; }

    /// <summary>Where to spawn the transportSystemConnectorPiece</summary>
    public Vector3 transportSystemConnectorLocalPosition;
    public GameObject transportSystemConnectorPiece;

    /// <summary>
    /// Entrance tile, set by spawnPlatformTiles or found by position in Initialize. It is also the
    /// trash dump block.
    /// </summary>
    private UtilityBuildingPlatform buildingBlock;

    /// <summary>
    /// Not kept in blueprints or scenarios.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int trashBagsTransported { get; private set; }

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    // An InfoPip to tell the player, that the TrashChute is not part of any recycler path network
    private Parkitect.UI.InfoPip noTransportSystemConnectionInfoPip;
    
    
    /// <summary>When the info pip state was last updated.</summary>
    private float lastNotConnectedInfoPipUpdate = float.MinValue;

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            // Tiles that did not come through spawnPlatformTiles leave this null, so the entrance
            // tile is found by comparing tile centers with the entrance position.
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
            // WALKABLE, the same flag spawnPlatformTiles uses.
            buildingBlock.walkableFlag = Block.WalkableFlagType.WALKABLE;
        }

        transportSystemConnector = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
        // Only the preview parents the connector to the building.
        if (isPreview)
            transportSystemConnector.transform.parent = transform;
        // The local offset is turned into a world position through the building's rotation.
        transportSystemConnector.transform.position = transform.TransformPoint(transportSystemConnectorLocalPosition);
        transportSystemConnector.isPreview = isPreview;
        transportSystemConnector.dontRegisterBlock = isPreview;
        transportSystemConnector.dontSerialize = dontSerialize;
        transportSystemConnector.setCanBeDestroyed(false);
        transportSystemConnector.Initialize();

        // Only placed chutes register, and the first pip check passes the throttle because the
        // timestamp starts at float.MinValue.
        if (!isPreview)
        {
            gameController.park.trashBagReceivers.Add(this);
            updatePipState();
        }
    }

    /// <summary>
    /// The pip is a separately instantiated object, so it is destroyed along with the chute.
    /// </summary>
    protected override void OnDestroy()
    {
        if (noTransportSystemConnectionInfoPip != null)
            Destroy(noTransportSystemConnectionInfoPip.gameObject);

        base.OnDestroy();
    }

    protected override void updatePipState()
    {
        // Have this function rerun at most every second, to aboid unnecessary computation time comsumption
        if (isPreview || Time.unscaledTime - lastNotConnectedInfoPipUpdate < 1f)
            return;

        // Example: after a run at 5.0 seconds, calls before 6.0 return early.
        lastNotConnectedInfoPipUpdate = Time.unscaledTime;

        // Check for transport system connection
        var hasTransportSystemConnection = false;
        // Any deliveries building whose connector reaches this chute's connector counts. An empty
        // list leaves the flag false.
        for (var i = 0; i < gameController.park.deliveriesBuildings.Count; i++)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(gameController.park.deliveriesBuildings[i].transportSystemConnector, transportSystemConnector))
            {
                hasTransportSystemConnection = true;
                break;
            }
        }

        // Acts only on a change, so an existing pip is kept rather than rebuilt.
        if (hasTransportSystemConnection && noTransportSystemConnectionInfoPip != null)
        {
            noTransportSystemConnectionInfoPip.Kill();
            noTransportSystemConnectionInfoPip = null;
        }
        else if (!hasTransportSystemConnection && noTransportSystemConnectionInfoPip == null)
        {
            // Clears the base path pip directly instead of activeInfoPip, and the new pip is not
            // recorded as activeInfoPip.
            noPathConnectionInfoPip?.Kill();
            noPathConnectionInfoPip = null;

            noTransportSystemConnectionInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoConnection);
            // Anchored to the building's own transform, not its entrance.
            noTransportSystemConnectionInfoPip.target = transform;
            // No need to unsubscribe, because the object gets destroyed anyway
            noTransportSystemConnectionInfoPip.OnClicked += onOpenInfoWindow;
        }

        // Make sure the noTransportSystemConnectionInfoPip doesn't overlap with the noPathConnectionInfoPip
        if (noTransportSystemConnectionInfoPip == null)
        {
            // Base pip handling runs only while no transport pip is shown.
            base.updatePipState();
        }
    }

    protected override void spawnPlatformTiles()
    {
        foreach (var tile in platformTiles)
            tile.Kill();
        platformTiles.Clear();
        buildingBlock = spawnPlatformTile(entranceX, entranceZ, Block.WalkableFlagType.WALKABLE);
    }
    
    /// <summary>Trash chutes handle trash bags by moving them to the first delivery building.</summary>
    public void onTrashBagReceived(TrashBag trashBag)
    {
        // Counted before the check, so a bag counts even when there is no deliveries building to
        // take it.
        trashBagsTransported++;

        if (gameController.park.deliveriesBuildings.Count <= 0)
        {
            return;
        }

        // Always handed to the first deliveries building in the park list.
        gameController.park.deliveriesBuildings[0].receiveTrashBag(trashBag);
    }

    public bool canReceiveTrashBag()
    {
        // True once any deliveries building's connector is reachable from this chute's connector.
        foreach (var otherBuilding in gameController.park.deliveriesBuildings) {
            if (ConnectivityMapper.Instance.canReachEmployees(transportSystemConnector, otherBuilding.transportSystemConnector)) {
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
        return (GameController.Instance.park.deliveriesBuildings.Count > 0 || GameController.Instance.isInScenarioEditor) 
            && base.isAvailable();
    }

    public override bool onOpenInfoWindow()
    {
        Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.trashChuteInfoWindowGO, this).setObject(this);
        return true;
    }

    public void eventUpdate()
    {
        updatePipState();
    }
    
    public override string getAdditionalStatsString()
    {
        return I18N.GetString("<b>Trash bags transported:</b> {0}", TextUtility.formatNumber(trashBagsTransported));
    }
    
    /// <summary>
    /// Kills the connector and takes the chute out of the park's trash bag receivers. Neither is
    /// done before the base onKill runs.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();
        
        transportSystemConnector.Kill();

        gameController.park.trashBagReceivers.Remove(this);
    }
}
