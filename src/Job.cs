/*
 * Abstract base for a unit of work that the job agency hands to employees. It tracks a state that
 * moves from WAITING to ACTIVE through setBeingWorkedOnBy, back to WAITING when the worker drops
 * or rejects it, and to CANCELLED when removed unfinished. Each state write raises OnStateChanged,
 * and the first removal raises OnRemoved. A per-job cooldown grows by multiplication up to a cap,
 * and a list of rejecting employees is kept; the assignment loop reads both to skip jobs and
 * employees. Subclasses decide who may take the job, which zone it lies in, how assignment starts,
 * and what text and icon it shows.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Job : SerializedRawObject
{
    public MainThreadEvent OnStateChanged = new MainThreadEvent();
    public MainThreadEvent<bool> OnRemoved = new MainThreadEvent<bool>();

    /// <summary>
    /// Upper bound for cooldownStep, in the same units as ThreadTime.time.
    /// </summary>
    private const float maxCooldownTime = 30;

    /// <summary>
    /// Current cooldown length, multiplied on each increaseCooldown call: starting at 4 with factor
    /// 1.5 it goes 6, 9, 13.5, 20.25, then 30.375, which is clamped to 30.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] 
    private float cooldownStep = 4;

    /// <summary>
    /// Set by the first onRemove so later calls do nothing; isValid reports its negation.
    /// </summary>
    [Serialized, DontSerializeIfValue(false), OnlySerializeIn(SerializationContext.Context.Multiplayer)] 
    private bool removed;

    [SerializedReference][DontSerializeEmpty, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private List<Employee> rejectedByEmployees = new(); // a list of employees who can't do the job right now

    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] // is the parktime since the object was created, used to increase the proximity for the employees in case it stays unfinished for a while
    public int createdAtTime;

    [Serialized, DontSerializeIfValue(0.0), OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private double cooldownUntil; // job is considered unavailable because it recently has been rejected -> used to avoid busy loops in the job assignment

    [Serialized]
    public State state
    {
        get => __state;
        // Every write raises OnStateChanged, even when the value does not change, such as WAITING
        // to WAITING after a rejection.
        private set
        {
            __state = value;
            OnStateChanged.raise();
        }
    }

    public enum State
    {
        WAITING,
        ACTIVE,
        CANCELLED,
    }

    [Serialized, DontSerializeIfValue(null), OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public Employee assignedTo { get; private set; }

    private State __state;


    public virtual void Initialize()
    {
    }

    /// <summary>
    /// JobAgency.addJob calls this before appending the job. Jobs loaded from a save skip it,
    /// because onStartGame calls Initialize directly, so their state and createdAtTime come from
    /// the saved data.
    /// </summary>
    public void onCreate()
    {
        state = State.WAITING;
        createdAtTime = ParkInfo.ParkTime;
        Initialize();
    }

    /// <summary>
    /// Only the first call has an effect. An unfinished removal sets CANCELLED, which raises
    /// OnStateChanged before OnRemoved; a finished removal leaves the state as it was.
    /// </summary>
    public void onRemove(bool finished)
    {
        if (removed) return;

        removed = true;
        if (!finished)
            state = State.CANCELLED;

        OnRemoved.raise(finished);
    }

    public bool isValid()
    {
        return !removed;
    }

    /// <summary>
    /// The step grows before the deadline is set, so even the first call with 1.5 gives a cooldown
    /// of 6 rather than 4.
    /// </summary>
    public void increaseCooldown(float multiplicator)
    {
        cooldownStep *= multiplicator;
        if (cooldownStep > maxCooldownTime) cooldownStep = maxCooldownTime;
        cooldownUntil = ThreadTime.time + cooldownStep;
    }
    
    /// <summary>
    /// A null source is ignored. The rejection list is replaced, not merged.
    /// </summary>
    public void copyCooldownStateFrom(Job otherJob)
    {
        if (otherJob == null) return;
        
        cooldownStep = otherJob.cooldownStep;
        cooldownUntil = otherJob.cooldownUntil;
        
        rejectedByEmployees.Clear();
        rejectedByEmployees.AddRange(otherJob.rejectedByEmployees);
    }

    public bool isOnCooldown()
    {
        return ThreadTime.time < cooldownUntil;
    }

    /// <summary>
    /// Duplicates are not added. The job is also released: the worker is cleared and the state
    /// returns to WAITING.
    /// </summary>
    public void addRejectedBy(Employee employee)
    {
        if (!rejectedByEmployees.Contains(employee)) rejectedByEmployees.Add(employee);
        onNotBeingWorkedOnAnymore();
    }

    public void onNotBeingWorkedOnAnymore()
    {
        assignedTo = null;
        state = State.WAITING;
    }

    /// <summary>
    /// Hook that JobAgency.work calls when no eligible employee was available to take this job.
    /// </summary>
    public virtual void onCanCurrentlyNotBeWorkedOnByAnyone()
    {
    }

    public void resetRejectedBy()
    {
        rejectedByEmployees.Clear();
    }

    public bool hasBeenRejectedBy(Employee employee)
    {
        return rejectedByEmployees.Contains(employee);
    }

    public override bool canBeReferenced()
    {
        return true;
    }

    /// <summary>
    /// Only starts the subclass's assignment. The state moves to ACTIVE only when
    /// setBeingWorkedOnBy is called.
    /// </summary>
    public void assignTo(Employee employee)
    {
        onAssignTo(employee);
    }

    protected abstract void onAssignTo(Employee employee);

    public abstract bool canBeAssignedTo(Employee employee);

    public void setBeingWorkedOnBy(Employee employee)
    {
        assignedTo = employee;
        state = State.ACTIVE;
    }

    public abstract bool canBeWorkedOn();

    public abstract bool belongsToZone(Zone zone);

    public abstract string getDescription();

    public abstract Sprite getIcon();

    public virtual void drawDebugUI()
    {
        GUILayout.Label("[" + state + "] " + this);

        if (GUILayout.Button("Cancel"))
        {
            // Cancels through the agency, so the job is also dropped from the agency's list, not
            // only marked removed.
            GameController.Instance.park.jobAgency.cancelJob(this);
        }

        GUILayout.Label(getDescription());
        GUILayout.Label(getStateDescription());

        GUILayout.Label("Rejected by: " + rejectedByEmployees.Count);

        if (isOnCooldown())
        {
            GUILayout.Label("Cooldown: " + Mathf.RoundToInt((float)(cooldownUntil - ThreadTime.time)) + "s");
        }
        else
        {
            GUILayout.Label("No Cooldown");
        }

        GUILayout.Space(20f);
    }

    /// <summary>
    /// The allowed radius grows by 100 per 60 units of park time since creation and is never below
    /// 10. At age 3 the raw value is 5, so 10 is used; at age 120 the radius is 200. The local
    /// named maxDistance holds the actual distance that is compared.
    /// </summary>
    protected bool isWithinProximity(Vector3 position, Vector3 targetPosition)
    {
        double maxDistance = (position - targetPosition).magnitude;
        
        // how long does the job exist already
        float timeSinceJobHasBeenCreated = ParkInfo.ParkTime - createdAtTime;

        // the employees look for the job higher distances the longer the job exists already
        const float minProximity = 10;
        float maxProximity = Mathf.Max(minProximity, timeSinceJobHasBeenCreated / 60 * 100); // 100 per minute passed since the job has been created
        return maxDistance <= maxProximity;
    }

    /// <summary>
    /// JobAgency.work cancels any job for which this returns true; subclasses add their own
    /// conditions with a logical OR.
    /// </summary>
    public virtual bool hasBecomeIrrelevant()
    {
        return state == State.CANCELLED;
    }

    public virtual string getStateDescription()
    {
        if (assignedTo != null)
        {
            return I18N.GetString("Being worked on by {0} ({1})", assignedTo.getName(), assignedTo.getJobName());
        }

        // The age is rounded to whole minutes: an age of 300 gives 5, which selects the "since 5
        // minutes" text. Anything that rounds below 5 shows the generic waiting text.
        int minutesSinceCreated = Mathf.RoundToInt((ParkInfo.ParkTime - createdAtTime) / 60f);
        return minutesSinceCreated < 5
            ? I18N.GetString("Waiting for available worker...")
            : I18N.GetString("Waiting for available worker since {0} minutes...", minutesSinceCreated);
    }

    /// <summary>
    /// ManShopJob overrides this to return false.
    /// </summary>
    public virtual bool exposeInUI()
    {
        return true;
    }
}
