/*
 * Lists each job the park's job agency returns, and lets every job draw its own debug controls.
 */
using UnityEngine;

public class JobAgencyMenu :  DebugWindow
{
    protected override void drawUI()
    {
        foreach (Job job in gameController.park.jobAgency.getJobList())
        {
            job.drawDebugUI();
        }
    }

    public override string getName()
    {
        return "Open Jobs";
    }
}
