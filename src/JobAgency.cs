/*
 * Owns the park's job list and hands jobs to employees. addJob initializes and appends a job;
 * cancelJob and onJobFinished call Job.onRemove and then remove it; rejectJob records refusals and
 * cooldowns. onStartGame must run before work, because it caches the employee list that work loops
 * over; it also re-initializes loaded jobs and drops null entries. Each work call looks at the
 * jobs in a rotated order and deals with at most one job that can be worked on, either assigning
 * it or marking it unassignable. The find helpers scan from the end of the list by type, matching
 * a subject building or an item.
 */
using System.Collections.Generic;

public class JobAgency : SerializedRawObject
{
    public Park park;

    public MainThreadEvent<Job> OnNewJob = new MainThreadEvent<Job>();

    /// <summary>
    /// Filled by onStartGame; work depends on it being set.
    /// </summary>
    private IList<Employee> employees;

    [Serialized] private List<Job> jobs = new List<Job>();

    /// <summary>
    /// IMPOSSIBLE also multiplies the job's cooldown by 1.5, while UNREACHABLE only records the
    /// refusal. Both release the job back to WAITING through addRejectedBy.
    /// </summary>
    public void rejectJob(Employee employee, Job job, RejectionReason rejectionReason)
    {
        if (job == null)
        {
            UnityEngine.Debug.LogWarning("The job that's supposed to be rejected is null.");
            return;
        }
            
        if (rejectionReason == RejectionReason.IMPOSSIBLE)
        {
            job.increaseCooldown(1.5f);
        }
        
        job.addRejectedBy(employee);
    }

    public enum RejectionReason
    {
        UNREACHABLE,
        IMPOSSIBLE,
    }

    public void addJob(Job job)
    {
        if (jobs.Contains(job))
        {
            UnityEngine.Debug.LogWarning("This job already exists in the job agencys job list!");
            return;
        }

        if (job == null)
        {
            UnityEngine.Debug.LogWarning("The job that's supposed to be added is null.");
            return;
        }

        // onCreate runs before the job is appended and before OnNewJob, so listeners see a WAITING
        // job with its creation time set.
        job.onCreate();
        
        jobs.Add(job);
        
        OnNewJob.raise(job);
    }

    public void cancelJob(Job job)
    {
        if (job == null) {
            UnityEngine.Debug.LogWarning("Canceling a job that is null.");
        } else {
            job.onRemove(false);
        }
        
        // This runs even for null, which removes a null entry if one is present.
        jobs.Remove(job);
    }
    
    public delegate bool JobSelector<T>(T job) where T : Job;
    /// <summary>
    /// The search runs lazily and scans from the end. Because of this, removing the job just
    /// yielded only shifts entries that have already been visited.
    /// </summary>
    public IEnumerable<T> findJobs<T>(JobSelector<T> jobSelector) where T : Job
    {
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (!(jobs[i] is T)) continue;

            var job = jobs[i] as T;
            if (!jobSelector(job)) continue;
            yield return job;
        }
    }

    public void cancelJobs<T>(BuildableObject subject) where T : Job, ISubjectJob
    {
        // Each cancelJob call removes the job from the list while the lazy search is still
        // running. The backward scan keeps the remaining jobs in place.
        foreach (var job in findJobs<T>(subject)) cancelJob(job);
    }

    /// <summary>
    /// Returns the matching job with the highest index, or null if there is none; subjects are
    /// compared with ==.
    /// </summary>
    public T findJob<T>(BuildableObject subject) where T : Job, ISubjectJob
    {
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (!(jobs[i] is T)) continue;

            var job = jobs[i] as T;
            if (job.subject == subject) return job;
        }

        return null;
    }

    public IEnumerable<T> findJobs<T>(BuildableObject subject) where T : Job, ISubjectJob
    {
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (!(jobs[i] is T)) continue;

            var job = jobs[i] as T;
            if (job.subject == subject) yield return job;
        }
    }
    
    public void cancelItemJobs<T>(SerializedMonoBehaviour item) where T : Job, IItemJob
    {
        foreach (var job in findItemJobs<T>(item)) cancelJob(job);
    }

    public T findItemJob<T>(SerializedMonoBehaviour item) where T : Job, IItemJob
    {
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (!(jobs[i] is T)) continue;

            var job = jobs[i] as T;
            if (job.item == item) return job;
        }

        return null;
    }

    public IEnumerable<T> findItemJobs<T>(SerializedMonoBehaviour item) where T : Job, IItemJob
    {
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (!(jobs[i] is T)) continue;

            var job = jobs[i] as T;
            if (job.item == item) yield return job;
        }
    }

    /// <summary>
    /// Unlike cancelJob, this neither checks for null nor marks the job CANCELLED.
    /// </summary>
    public void onJobFinished(Job job)
    {
        job.onRemove(true);
        jobs.Remove(job);
    }

    public void onStartGame()
    {
        employees = park.getEmployees();

        // do the job initialization
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            var job = jobs[i];
            if (job != null)
            {
                job.Initialize();
                continue;
            }
            
            jobs.RemoveAt(i);
        }
    }

    public void work()
    {
        if (jobs.Count == 0) return;

        // for loops are order-sensitive, so we shift the start by elapsed logic steps, to ensure not all employees have the same priorities all the time
        var add = CommandController.Instance.logicTickCount();

        for (int offset = jobs.Count - 1; offset >= 0; offset--)
        {
            // cancelJob can empty the list during this loop; this check prevents a modulo by zero.
            if (jobs.Count == 0)
            {
                continue;
            }
            int idx = (offset + add) % jobs.Count;

            var job = jobs[idx];
            if (job.hasBecomeIrrelevant())
            {
                cancelJob(job);
                continue;
            }

            if (job.state != Job.State.WAITING || job.isOnCooldown())
            {
                continue;
            }

            if (!job.canBeWorkedOn())
            {
                continue;
            }

            bool hadEmployeeInRange = false;
            bool activeEmployeeInRange = false;

            // The first employee, in list order, that passes every check gets the job, and the
            // call ends.
            foreach (var employee in employees)
            {
                if (job.hasBeenRejectedBy(employee)) continue;
                if (!job.canBeAssignedTo(employee)) continue;
                if (employee.assignedToZone != null && !job.belongsToZone(employee.assignedToZone)) continue;
                // At this point the employee qualifies for the job in every respect except current
                // availability.
                hadEmployeeInRange = true;
                if (!employee.canWorkOnJob()) continue;
                activeEmployeeInRange = true;
                
                job.assignTo(employee);
                return;
            }

            // couldn't assign it to anybody, try again good later -> increase cooldown
            if (!hadEmployeeInRange && employees.Count > 0)
            {
                job.increaseCooldown(1.25f);
            }

            // No qualifying employee was free, so the rejection list is cleared and every employee
            // can be considered again.
            if (!activeEmployeeInRange)
            {
                job.resetRejectedBy();
                job.onCanCurrentlyNotBeWorkedOnByAnyone();
            }

            // Any job that reached the employee loop ends the call, whether or not it was
            // assigned.
            return; // do this for only one item per update request cycle in JobAgency
        }
    }

    /// <summary>
    /// Returns a read-only view of the live list, not a copy.
    /// </summary>
    public ICollection<Job> getJobList()
    {
        return jobs.AsReadOnly();
    }
}
