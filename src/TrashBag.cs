/*
 * A trash bag that workers carry out of the park. When first created it queues a
 * TransportTrashOutOfParkJob. On drop it hands itself to any ITrashBagReceiver that owns the block
 * below. A bag left in a TrashDump records droppedAtTime, and eventUpdate kills it 600 park-time
 * units later; picking it up clears that time and restores the carried look.
 */
using UnityEngine;

[SerializedPosition, SerializedRotation]
public class TrashBag : Item, CarriedItem, IUpdateEvent
{
    private const int disappearAfterTime = 600;
    public Transform carriedState;
    public Transform[] droppedStates;
    public CaldavoEvent dropSound;

    [Serialized]
    private int droppedAtTime;

    public TransportTrashOutOfParkJob transportJob { get; private set; }

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    protected override void Awake()
    {
        base.Awake();

        enablePickedupState();
    }

    public override void Initialize()
    {
        base.Initialize();

        if (!isDeserialized)
        {
            addTransportJob();
        }
    }

    public override void eventFixedStart()
    {
        base.eventFixedStart();

        if (isDeserialized && deserializedFromContext.header.savegameVersion == 3)
            updateDroppedAtTime();

        // For saves older than version 52, the drop-time and job bookkeeping is redone once after
        // loading.
        if(isDeserialized && deserializedFromContext.header.savegameVersion < 52)
            updateDroppedAtTime();
    }

    private void addTransportJob()
    {
        transportJob = new TransportTrashOutOfParkJob(this);
        gameController.park.jobAgency.addJob(transportJob);
    }

    public void eventUpdate()
    {
        // Example: dropped in a dump at park time 5000, the bag is killed once ParkTime exceeds
        // 5600.
        if (droppedAtTime > 0 && ParkInfo.ParkTime > droppedAtTime + disappearAfterTime)
            Kill();
    }

    protected override void onPickup()
    {
        base.onPickup();

        droppedAtTime = 0;
        enablePickedupState();
    }

    protected override void onDrop()
    {
        base.onDrop();

        bool consumedByReceiver = false;

        var block = gameController.park.blockData.getBlock(transform.position);
        if (block != null)
        {
            var mon = block.GetComponentInParent<ITrashBagReceiver>();

            if (mon != null)
            {
                // A receiver whose dump block isn't a TrashDump consumes the bag, so it skips the
                // dropped look and the timer below.
                consumedByReceiver = !(mon.getTrashDumpBlock() is TrashDump);

                mon.onTrashBagReceived(this);
            }
            
            // The drop sound plays on any block, whether or not a receiver was found.
            dropSound.playFlat(transform);
        }

        if (!consumedByReceiver)
        {
            enableDroppedState();

            updateDroppedAtTime();
        }
        
        // Keeps the bag upright however it landed.
        transform.up = Vector3.up;
    }

    private void enablePickedupState()
    {
        carriedState.gameObject.SetActive(true);
        foreach (Transform trans in droppedStates)
            trans.gameObject.SetActive(false);
    }

    private void enableDroppedState()
    {
        carriedState.gameObject.SetActive(false);
        foreach (Transform trans in droppedStates)
            trans.gameObject.SetActive(false);
        // Random.Range with integers excludes the upper bound, so any index from 0 to Length - 1
        // can be chosen; at least one dropped state must exist.
        droppedStates[UnityEngine.Random.Range(0, droppedStates.Length)].gameObject.SetActive(true);
    }

    private void updateDroppedAtTime()
    {
        bool putDownInDumpster = gameController.park.blockData.getBlock(transform.position) is TrashDump;

        // In a dump, only the first drop time is kept.
        if (putDownInDumpster && droppedAtTime <= 0)
            droppedAtTime = ParkInfo.ParkTime;

        // Outside a dump, a bag without a timestamp or a job first reuses any job the agency
        // already has for it, and only creates a new one if none exists.
        if (!putDownInDumpster && droppedAtTime == 0 && transportJob == null)
        {
            transportJob = gameController.park.jobAgency.findItemJob<TransportTrashOutOfParkJob>(this);
            if (transportJob == null)
                addTransportJob();
        }
    }

    public override bool isValidLandingBlock(Block block)
    {
        // && binds before ||, so a receiver's utility platform is accepted in addition to whatever
        // the base class allows.
        return block is UtilityBuildingPlatform && ((UtilityBuildingPlatform)block).GetComponentInParent<ITrashBagReceiver>() != null || base.isValidLandingBlock(block);
    }
}
