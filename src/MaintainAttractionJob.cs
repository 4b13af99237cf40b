/*
 * Maintenance job for an attraction that only mechanics with taskMaintainRides set can take; the
 * remaining checks are left to the AttractionJob base. On assignment, the mechanic's
 * MaintainAttractionBehaviour is pointed at this job and made active.
 */
using UnityEngine;

public class MaintainAttractionJob : AttractionJob
{
    public MaintainAttractionJob() : base(null)
    {
    }

    public MaintainAttractionJob(Attraction attraction) : base(attraction)
    {
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Mechanic) || !(employee as Mechanic).taskMaintainRides) return false;
        return base.canBeAssignedTo(employee);
    }

    protected override void onAssignTo(Employee employee)
    {
        var behaviour = employee.getBehaviour<MaintainAttractionBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Maintain {0}", attraction.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.jobIconMaintenance;
    }
}
