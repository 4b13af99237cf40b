/*
 * Job for a janitor with taskEmptyTrashBins set to carry a TrashBag out of the park. The bag is
 * exposed as the IItemJob item, so JobAgency can find or cancel jobs by bag. The job becomes
 * irrelevant when the bag is null or its dontSerialize flag is set. Eligibility, distance and zone
 * are all judged from the bag's pickup position.
 */
using UnityEngine;

public class TransportTrashOutOfParkJob : Job, IItemJob
{
    [SerializedReference] public TrashBag trashBag { get; private set; }

    public SerializedMonoBehaviour item
    {
        get { return trashBag; }
    }

    public TransportTrashOutOfParkJob()
    {
    }

    public TransportTrashOutOfParkJob(TrashBag trashBag)
    {
        this.trashBag = trashBag;
    }
    
    public override bool hasBecomeIrrelevant()
    {
        // Checked before the other overrides read the bag's pickup position.
        return base.hasBecomeIrrelevant() || (trashBag == null || trashBag.dontSerialize);
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Janitor) || !(employee as Janitor).taskEmptyTrashBins) return false;
        // The reachability test comes before the proximity radius, which widens the longer the job
        // stays unassigned.
        if (!ConnectivityMapper.Instance.canReachEmployees(employee.currentPosition, trashBag.getPickupPosition())) return false;
        return isWithinProximity(employee.currentPosition, trashBag.getPickupPosition());
    }

    public override bool belongsToZone(Zone zone)
    {
        return zone.contains(trashBag.getPickupPosition());
    }

    public override bool canBeWorkedOn()
    {
        return true;
    }

    protected override void onAssignTo(Employee employee)
    {
        var behaviour = employee.getBehaviour<TransportTrashOutOfParkBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Transport trash out of park");
    }

    public override Sprite getIcon()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.jobIconTrash;
    }
}
