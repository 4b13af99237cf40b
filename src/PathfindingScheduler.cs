/*
 * Runs pathfinding jobs on one background thread, in passes started by the main thread. A caller
 * queues a job with createJob, and triggerJobs then wakes the worker, which runs the front jobs to
 * completion in queue order. wait blocks the main thread until that pass ends, completes the
 * finished jobs and moves them to completedJobs. Both threads share activeJobs, and the two wait
 * handles pass control between them. recycleJob returns a job to the pool after its result is
 * read, and cleanup stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Profiling;

public class PathfindingScheduler : SerializedRawObject
{
    [Serialized]
    private List<PathfindingSchedulerJob> activeJobs = new List<PathfindingSchedulerJob>();
    
    [Serialized]
    private List<PathfindingSchedulerJob> completedJobs = new List<PathfindingSchedulerJob>();

    private ObjectPool<PathfindingSchedulerJob> jobPool = new ObjectPool<PathfindingSchedulerJob>();
    
    private Thread thread;
    private CancellationTokenSource cts;
    /// <summary>
    /// Auto-reset, so each triggerJobs signal releases the worker for a single pass over the queue.
    /// </summary>
    private AutoResetEvent noJobsWait;
    /// <summary>
    /// Manual-reset. triggerJobs clears it before waking the worker, and the worker sets it after
    /// each pass, so wait can block until the pass ends.
    /// </summary>
    private ManualResetEvent mainThreadWait;
    /// <summary>
    /// True only between a triggerJobs call that found jobs and the next wait.
    /// </summary>
    private bool isRunning = false;
    private bool hasBeenInitialized = false;
    
    public void wait()
    {
        // Returns without blocking when no pass was started or the scheduler has been cleaned up.
        if (!isRunning) { return; }
        if (cts == null) { return; }
        if (!cts.IsCancellationRequested)
        {
            mainThreadWait.WaitOne();
        }

        isRunning = false;
        
        // Index of the last job at the front of the queue that is no longer active; -1 means none.
        int nlastCompletedJob = -1;
        
        for (int i = 0; i < activeJobs.Count; i++)
        {
            PathfindingSchedulerJob job = activeJobs[i];

            //so we don't return finished detached jobs
            if (job.isActive())
            {
                // Stops at the first job that is still active, so finished jobs are handed back
                // strictly in queue order.
                break;
            }
            
            //we do this here so all result paths are returned on the main thread to the pathfinding agents,
            //otherwise we could end up changing the game state while the scheduler is still working!
            if (job.isWaitingForCompletion())
            {
                job.setCompleted();
                completedJobs.Add(job);
            }
            
            nlastCompletedJob = i;
        }
        
        //If we completed jobs we can remove them from the queue
        if (nlastCompletedJob >= 0)
        {
            // For example, with jobs [waiting, waiting, active] the index ends at 1 and the first
            // two jobs are removed.
            activeJobs.RemoveRange(0, nlastCompletedJob + 1);
        }
    }

    /// <summary>
    /// Runs the connectivity mapping on the calling thread first. It starts the worker on the first
    /// call and wakes it whenever a job is queued. A later wait call collects the results.
    /// </summary>
    public void triggerJobs()
    {
        ConnectivityMapper.Instance.run();
        
        if (!this.hasBeenInitialized)
        {
            this.hasBeenInitialized = true;

            this.cts = new CancellationTokenSource();
            this.noJobsWait = new AutoResetEvent(false);
            this.mainThreadWait = new ManualResetEvent(false);
            
            this.thread = new Thread(() =>
            {
                this.runPathfinding(cts.Token);
            });
            this.thread.Name = "Pathfinding";
            this.thread.Start();
        }

        if (this.activeJobs.Count > 0)
        {
            this.isRunning = true;
            
            this.mainThreadWait.Reset();
            // Reset has to come before Set. Otherwise wait would see the signal left over from the
            // previous pass and return early.
            this.noJobsWait.Set();
        }
    }

    /// <summary>
    /// The returned job is already at the back of the queue.
    /// </summary>
    public PathfindingSchedulerJob createJob()
    {
        PathfindingSchedulerJob job = this.jobPool.spawn();
        
        this.activeJobs.Add(job);
        
        return job;
    }

    /// <summary>
    /// Call this only after the result has been read, since createJob may hand out a pooled job
    /// again.
    /// </summary>
    public void recycleJob(PathfindingSchedulerJob job)
    {
        this.completedJobs.Remove(job);
        this.jobPool.recycle(job);
    }

    /// <summary>
    /// Worker loop. It sleeps until triggered, runs queued jobs front to back with each search run
    /// to its end, and then signals the main thread.
    /// </summary>
    private void runPathfinding(CancellationToken cancelToken)
    {
        while (!cancelToken.IsCancellationRequested)
        {
            this.noJobsWait.WaitOne();
            
            if (cancelToken.IsCancellationRequested)
            {
                break;
            }
            
            try
            {
                // The count is read once, so jobs added during a pass wait for the next pass.
                int maxI = activeJobs.Count;
                for (int i = 0; i < maxI; ++i)
                {
                    PathfindingSchedulerJob job = activeJobs[i];

                    // Ends the pass at the first job that is not active, or, in multiplayer, was
                    // stamped at or after the current network tick, so later jobs never overtake
                    // it. For example, a job stamped 120 waits while the tick is 120 and runs once
                    // the tick is 121.
                    if (cancelToken.IsCancellationRequested || !job.isActive() ||
                        (CommandController.Instance.isInMultiplayerMode() && job.networkTickCount >= CommandController.Instance.networkTickCount()))
                    {
                        break;
                    }

                    job.start();
                    // Each progress call runs one A* step, so this loop spins until the search
                    // ends.
                    while (!job.progress())
                    { }
                }
            }
            catch (Exception e)
            {
                // An exception ends the current pass, but the worker stays alive for later
                // triggers.
                Debug.LogException(e);
            }
            
            // This is also reached after an exception, so a failed pass still releases the main
            // thread.
            this.mainThreadWait.Set();
        }

        Profiler.EndThreadProfiling();
    }

    /// <summary>
    /// Cancels before waking the worker, so the worker sees the request right after its wait and
    /// exits. The join allows one second before logging an error, and the nulled token makes any
    /// later call return at once.
    /// </summary>
    public void cleanup()
    {
        if (cts == null)
            return;
        
        this.cts.Cancel();
        this.cts = null;
        
        activeJobs.Clear();
        
        this.noJobsWait?.Set();
        
        if (this.thread != null && !this.thread.Join(1000))
        {
            Debug.LogError("PathfindingScheduler thread not properly finished!");
        }
    }

    public int getCurrentJobCount()
    {
        return activeJobs.Count;
    }

    public virtual void drawDebugUI()
    {
        GUILayout.Label("PathfindingScheduler");
        GUILayout.Label("Queue length: " + this.getCurrentJobCount());
    }
}
