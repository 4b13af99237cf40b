/*
 * Walks a person to a given exit position through GoToPlan, refuses to be abandoned, and reports
 * an unreachable exit to the person.
 */
using UnityEngine;

public class LeaveParkPlan : GoToPlan
{
    public LeaveParkPlan() : base() {}

    public LeaveParkPlan(Vector3 target) : base(target) {}

    protected override void onPlanFailed()
    {
        base.onPlanFailed();
        person.onCantReachParkExit();
    }

    public override bool canBeAbandoned()
    {
        return false;
    }

    public override string getDescription()
    {
        return I18N.GetString("Leaving the park");
    }
}
