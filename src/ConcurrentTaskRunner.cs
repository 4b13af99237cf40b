using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Runs the visibility grid's work off the main thread in two batches: first the queued adds,
/// updates and removes of objects (in the order they were queued), then the queued visibility and
/// solid cover updates of cells (in parallel, cells being independent). The grid starts a batch and
/// polls until it has finished.
/// </summary>
public class ConcurrentTaskRunner
{
    private readonly VisibilityGrid grid;

    private List<Action> addUpdateRemoveJobs = new List<Action>();
    private List<Action> updateVisibilitySolidCoversJobs = new List<Action>();
    private Task addUpdateRemoveTask;
    private Task updateVisibilitySolidCoversTask;

    public ConcurrentTaskRunner(VisibilityGrid grid)
    {
        this.grid = grid;
    }

    public void Initialize()
    {
        addUpdateRemoveJobs.Clear();
        updateVisibilitySolidCoversJobs.Clear();
    }

    /// <summary>
    /// Waits for running batches and drops everything queued.
    /// </summary>
    public void cleanup()
    {
        addUpdateRemoveTask?.Wait();
        updateVisibilitySolidCoversTask?.Wait();
        addUpdateRemoveJobs.Clear();
        updateVisibilitySolidCoversJobs.Clear();
    }

    public void enqueueAdd(IVisibilityGridEntry obj, VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
    {
        addUpdateRemoveJobs.Add(() => grid.handleAdd(obj, instruction, meta));
    }

    public void enqueueUpdate(IVisibilityGridEntry obj, VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
    {
        addUpdateRemoveJobs.Add(() => grid.handleUpdate(obj, instruction, meta));
    }

    public void enqueueRemove(IVisibilityGridEntry obj)
    {
        addUpdateRemoveJobs.Add(() => grid.handleRemove(obj));
    }

    public void enqueueUpdateVisibility(IntVector3 position)
    {
        updateVisibilitySolidCoversJobs.Add(() => grid.handleUpdateVisibility(position));
    }

    public void enqueueUpdateSolidCovers(IntVector3 position)
    {
        updateVisibilitySolidCoversJobs.Add(() => grid.handleUpdateSolidCoverHeight(position));
    }

    public bool hasAddUpdateRemoveJobs()
    {
        return addUpdateRemoveJobs.Count > 0;
    }

    public bool isRunningAddUpdateRemoveJobs()
    {
        return addUpdateRemoveTask != null && !addUpdateRemoveTask.IsCompleted;
    }

    public void startAddUpdateRemoveJobs()
    {
        List<Action> jobs = addUpdateRemoveJobs;
        addUpdateRemoveJobs = new List<Action>();
        addUpdateRemoveTask = Task.Run(() =>
        {
            foreach (Action job in jobs)
            {
                run(job);
            }
        });
    }

    public bool hasUpdateVisibilitySolidCoversJobs()
    {
        return updateVisibilitySolidCoversJobs.Count > 0;
    }

    public bool isRunningUpdateVisibilitySolidCoversJobs()
    {
        return updateVisibilitySolidCoversTask != null && !updateVisibilitySolidCoversTask.IsCompleted;
    }

    public void startUpdateVisibilitySolidCoversJobs()
    {
        List<Action> jobs = updateVisibilitySolidCoversJobs;
        updateVisibilitySolidCoversJobs = new List<Action>();
        updateVisibilitySolidCoversTask = Task.Run(() => Parallel.ForEach(jobs, run));
    }

    /// <summary>
    /// Drops the queued cell updates, e.g. after a multiplayer resynchronization.
    /// </summary>
    public void skipUpdateVisibilitySolidCoversJobs()
    {
        updateVisibilitySolidCoversJobs.Clear();
    }

    private static void run(Action job)
    {
        try
        {
            job();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
