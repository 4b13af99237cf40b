/*
 * Runs a park-border building that turns incoming resource deliveries into depot hand-offs and
 * accepts trash bags. Initialize always creates a new transport system connector. It creates a
 * deliveries pad and a trash dump only when none were restored by serialization, then subscribes
 * dispatchDelivery to the pad so each new delivery is tried at once. eventFixedUpdate retries
 * every delivery still on the pad about every 10 seconds, so failed hand-offs are tried again
 * later. receiveTrashBag places bags on the dump and plays the chute animation only when the
 * building is visible. onKill kills the three helper objects and undoes the subscription and park
 * registration that Initialize made.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeliveriesBuilding : UtilityBuilding, IFixedUpdateEvent {
    public Vector3 transportSystemConnectorLocalPosition;
    public GameObject transportSystemConnectorPiece;

    public Vector3 deliveriesPlatformLocalPosition;
    /// <summary>
    /// Serialized so a loaded building reuses its saved pad; Initialize creates a new one only when
    /// this is still null.
    /// </summary>
    [Serialized]
    private DeliveriesPad deliveriesPlatform;

    public Transform trashSpawnPoint;
    [Serialized]
    private TrashDump trashDumpPlatform;

    /// <summary>
    /// Drives the trash chute. Its state is marked to serialize only in the multiplayer context,
    /// and when no state was restored Initialize creates one that starts CLOSED.
    /// </summary>
    private RestraintController trashChuteRestraintController;
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private RestraintControllerState trashChuteRestraintControllerState;

    private Renderer meshRenderer;
    private Coroutine closeTrashChuteCoroutine;

    /// <summary>
    /// Counts down in seconds; a building that was not restored starts at 0, so its first
    /// eventFixedUpdate dispatches at once.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float nextDispatchTimer; //We want to dispatch all deliveries at once not once per frame, so save the handling state

    public TransportSystemConnector transportSystemConnector { get; private set; }

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    public override void Initialize()
    {
        base.Initialize();

        trashChuteRestraintController = GetComponent<RestraintController>();
        if (trashChuteRestraintControllerState == null)
        {
            trashChuteRestraintControllerState = new RestraintControllerState();
            trashChuteRestraintControllerState.currentState = RestraintControllerState.State.CLOSED;
        }
        trashChuteRestraintController.Initialize(trashChuteRestraintControllerState);

        meshRenderer = GetComponent<MeshRenderer>();

        // The connector is not serialized by this class, so it is instantiated on every
        // Initialize; it is parented to this building only for a preview.
        transportSystemConnector = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
        if (isPreview)
        {
            transportSystemConnector.transform.parent = this.transform;
        }
        // transportSystemConnectorLocalPosition is in building space, and TransformPoint turns it
        // into a world position so the building's rotation and position are applied.
        transportSystemConnector.transform.position = this.transform.TransformPoint(transportSystemConnectorLocalPosition);
        transportSystemConnector.isPreview = isPreview;
        // A preview's helper objects carry the same isPreview and dontRegisterBlock values as this
        // building; the pad and the dump below follow the same pattern.
        transportSystemConnector.dontRegisterBlock = isPreview;
        transportSystemConnector.setCanBeDestroyed(false);
        transportSystemConnector.Initialize();

        if (deliveriesPlatform == null)
        {
            deliveriesPlatform = ScriptableSingleton<AssetManager>.Instance
                .instantiatePrefab<DeliveriesPad>(Prefabs.DeliveriesPadDeliveriesBuilding);

            // Tile (2, 0) is on the building's z = 0 row; the trash dump uses the neighbouring
            // tile (3, 0).
            deliveriesPlatform.transform.position = this.getTilePos(2, 0);
            deliveriesPlatform.isPreview = isPreview;
            deliveriesPlatform.dontRegisterBlock = isPreview;
            deliveriesPlatform.Initialize();
        }
        // These are set on both a newly created pad and a restored one, so they also hold after a
        // load.
        deliveriesPlatform.belongsToDeliveriesBuilding = true;
        deliveriesPlatform.setCanBeDestroyed(false);
        // Each Initialize call adds one handler and onKill removes one, so Initialize must run
        // only once per instance or deliveries are dispatched twice.
        deliveriesPlatform.OnDeliveryReceived += this.dispatchDelivery;

        if (isPreview)
        {
            deliveriesPlatform.transform.parent = this.transform;
        }

        if (trashDumpPlatform == null)
        {
            trashDumpPlatform = ScriptableSingleton<AssetManager>.Instance
                .instantiatePrefab<TrashDump>(Prefabs.TrashDumpDeliveriesBuilding);

            trashDumpPlatform.transform.position = this.getTilePos(3, 0);
            trashDumpPlatform.isPreview = isPreview;
            trashDumpPlatform.dontRegisterBlock = isPreview;
            trashDumpPlatform.Initialize();
        }
        trashDumpPlatform.canBeRefunded = false;
        trashDumpPlatform.setCanBeDestroyed(false);
        if (isPreview)
        {
            trashDumpPlatform.transform.parent = this.transform;
        }

        // Previews never join the park's list; onKill removes the building from it again.
        if(!isPreview)
        {
            gameController.park.deliveriesBuildings.Add(this);
        }
    }

    public void eventFixedUpdate()
    {
        //No guarantees with deliveries order
        nextDispatchTimer -= Time.deltaTime;
        // Only one batch runs per call, even if the timer has fallen far below zero. Adding 10
        // keeps the overshoot, so -0.02 becomes 9.98 rather than 10.
        if(nextDispatchTimer <= 0)
        {
            nextDispatchTimer += 10; //Try every 10ish seconds

            foreach (var delivery in deliveriesPlatform.getDeliveries())
            {
                dispatchDelivery(delivery);
            }
        }
    }

    /// <summary>
    /// A hand-off needs a target depot and an employee path between the depot's connector and this
    /// building's connector. On success the delivery leaves the pad, its job is stopped, and the
    /// depot then receives it. On failure it stays on the pad with its job started again, and the
    /// next timed batch retries it.
    /// </summary>
    private void dispatchDelivery(ResourceDelivery delivery)
    {
        if (delivery.deliverTo != null && delivery.deliverTo.depot != null && ConnectivityMapper.Instance.canReachEmployees(delivery.deliverTo.depot.transportSystemConnector, transportSystemConnector))
        {
            deliveriesPlatform.removeDelivery(delivery);
            delivery.stopDeliveryJob();
            delivery.deliverTo.depot.receiveDelivery(delivery);
        }
        else
        {
            //Transport system got disconnected or depot got destroyed. As soon as it reconnects our deliveries will get started again
            delivery.startDeliveryJob();
        }
    }

    /// <summary>
    /// Rebuilds the walkable tiles: every row from z = 1 up across the full width, plus only the
    /// last two tiles of row 0. For xSize 5 and zSize 3 this gives 5 * 2 + 2 = 12 tiles.
    /// </summary>
    protected override void spawnPlatformTiles()
    {
        // Existing tiles are killed and the list is cleared first, so repeated calls do not pile
        // up tiles.
        foreach (UtilityBuildingPlatform platformTile in this.platformTiles)
        {
            platformTile.Kill();
        }
        this.platformTiles.Clear();

        for (int i = 0; i < this.xSize; ++i)
        {
            for (int j = 1; j < this.zSize; ++j)
            {
                this.spawnPlatformTile(i, j);
            }
        }
        this.spawnPlatformTile(xSize - 1, 0); //Add some passable platform on the outside
        this.spawnPlatformTile(xSize - 2, 0);
    }

    /// <summary>
    /// Adds the pad and the dump after the objects the base class reports; the connector is not
    /// added here.
    /// </summary>
    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        objectsBelongingToThis.Add(deliveriesPlatform);
        objectsBelongingToThis.Add(trashDumpPlatform);
    }

    public void receiveTrashBag(TrashBag trashBag)
    {
        // Bags land in a 1 x 1 area: the dump's tile position shifted by separate random values in
        // [0, 1] on x and z.
        Vector3 dropPosition = trashDumpPlatform.tilePosition + new Vector3(Random.value, 0f, Random.value);

        // Bags that are off screen skip the chute animation and are dropped at once.
        if (meshRenderer.isVisible)
        {
            StartCoroutine(tossTrashBag(trashBag, dropPosition));
        }
        else
        {
            trashBag.drop(dropPosition);
        }
    }

    /// <summary>
    /// The bag is hidden at the spawn point and marked dontSerialize for the 0.5 s wait. Both are
    /// undone just before the toss.
    /// </summary>
    private IEnumerator tossTrashBag(TrashBag trashBag, Vector3 dropPosition)
    {
        trashBag.dontSerialize = true;
        trashBag.gameObject.SetActive(false);
        trashBag.transform.position = this.trashSpawnPoint.position;

        trashChuteRestraintController.isOpen();
        yield return new WaitForSeconds(0.5f);

        trashBag.gameObject.SetActive(true);
        trashBag.toss(dropPosition);
        trashBag.dontSerialize = false;
        // Restarting the close coroutine closes the chute 1 s after the most recent toss, so
        // tosses that follow quickly keep it open.
        if (closeTrashChuteCoroutine != null)
        {
            StopCoroutine(closeTrashChuteCoroutine);
        }
        closeTrashChuteCoroutine = StartCoroutine(closeTrashChute());
    }

    private IEnumerator closeTrashChute()
    {
        yield return new WaitForSeconds(1.0f);
        trashChuteRestraintController.isClosed();
    }

    protected override void onKill()
    {
        base.onKill();
        transportSystemConnector.Kill();
        // The handler is removed before the pad is killed, so the pad holds no reference back to
        // this building.
        deliveriesPlatform.OnDeliveryReceived -= this.dispatchDelivery;
        deliveriesPlatform.Kill();
        trashDumpPlatform.Kill();
        gameController.park.deliveriesBuildings.Remove(this);
    }

    public override bool isAvailable()
    {
        // Together with canBeDestroyed, this makes both checks return false outside the scenario
        // editor.
        return GameController.Instance.isInScenarioEditor && base.isAvailable();
    }

    public override bool canBeDestroyed()
    {
        return base.canBeDestroyed() && GameController.Instance.isInScenarioEditor;
    }

    /// <summary>
    /// The last two rows (z = zSize-2 and zSize-1) must lie outside the park: NONE passes, while
    /// FOR_SALE or OWNED fails at the first such tile. The first two rows (z = 0 and 1) must all be
    /// OWNED. With zSize 4, rows 2 and 3 lie outside and rows 0 and 1 inside, so the building
    /// straddles the park border.
    /// </summary>
    public override BuildableObject.CanBuild canBuild()
    {
        BuildableObject.CanBuild baseResult = base.canBuild();
        if (!baseResult.result)
            return baseResult;

        for (int z = this.zSize - 2; z < this.zSize; ++z)
        {
            for (int x = 0; x < this.xSize; ++x)
            {
                Vector3 tilePosition = this.getTilePos(x, z);
                OwnershipState lastTerrainOwnership = gameController.park.getTerrain(tilePosition).Ownership;
                if (lastTerrainOwnership == OwnershipState.NONE)
                {
                    continue;
                }

                if (lastTerrainOwnership == OwnershipState.FOR_SALE)
                {
                    baseResult.message = I18N.GetString("This cannot be placed on purchasable terrain.");
                    baseResult.result = false;
                    return baseResult;
                }
                if (lastTerrainOwnership == OwnershipState.OWNED)
                {
                    baseResult.message = I18N.GetString("This should be placed on the border of the park.");
                    baseResult.result = false;
                    return baseResult;
                }
            }
        }

        for (int z = 0; z < 2; ++z)
        {
            for (int x = 0; x < this.xSize; ++x)
            {
                Vector3 tilePosition = this.getTilePos(x, z);
                OwnershipState lastTerrainOwnership = gameController.park.getTerrain(tilePosition).Ownership;
                if (lastTerrainOwnership != OwnershipState.OWNED)
                {
                    baseResult.message = I18N.GetString("This should be placed on the border of the park.");
                    baseResult.result = false;
                    return baseResult;
                }
            }
        }

        return baseResult;
    }
}
