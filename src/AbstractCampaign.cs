/*
 * Base for timed campaigns: subclasses supply cost, name, runtime choices and the start, tick and
 * end hooks, while this class keeps the serialized start time and run length and derives elapsed
 * and post-end time from ParkInfo.ParkTime.
 */
using Parkitect.UI;
using UnityEngine;

public abstract class AbstractCampaign : SerializedRawObject
{
    [Serialized]
    public int started = 0;
    
    [Serialized]
    public int runTime { get; private set; }

    public int runningFor => ParkInfo.ParkTime - started;

    /// <summary>
    /// Negative while the campaign still runs: started 1000, runTime 300 and ParkTime 1200 give
    /// runningFor 200 and endedFor -100.
    /// </summary>
    public int endedFor => ParkInfo.ParkTime - (started + runTime);

    public abstract void tick();

    public abstract void start();

    public abstract void end();

    public abstract float getCost();

    public abstract string getName();

    public virtual bool isAvailable()
    {
        return true;
    }

    public abstract bool isFullySetUp();

    public abstract int[] getRuntimes();

    public void setRunTime(int runTime)
    {
        this.runTime = runTime;
    }

    public abstract string getEndingNotificationText();

    public abstract string getEndingNotificationAdditionalText();

    public abstract void onEndingNotificationClicked();

    public abstract bool sameCampaign(AbstractCampaign other);

    
}
