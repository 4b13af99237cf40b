/*
 * Holds one path request and its result as it moves from Active to WaitingForCompletion to
 * Completed. setData fills in the request and clears the caller's result list. The scheduler's
 * worker thread calls start and then progress until the search ends. The main thread then calls
 * setCompleted, which copies the route into that list and returns the search's pooled data. These
 * states let the scheduler tell queued, finished and handed-over jobs apart.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

public class PathfindingSchedulerJob : SerializedRawObject
{
    enum State
    {
        Active,
        WaitingForCompletion,
        Completed,
    }


    /// <summary>
    /// The network tick recorded by setData in multiplayer; the scheduler defers the job until the
    /// tick has moved past it.
    /// </summary>
    [Serialized]
    public int networkTickCount { get; private set; }

    [Serialized]
    private Vector3 from;
    [Serialized]
    private Vector3 to;
    [SerializedReference]
    private Person person;
    [Serialized]
    private List<TileVector3> path;
    [Serialized]
    private State state;

    
    private Pathfinding pathfinding;
    
    public PathfindingSchedulerJob() { }

    /// <summary>
    /// The result list is kept by reference and cleared here, so the caller sees it empty until
    /// setCompleted fills it.
    /// </summary>
    public void setData(Vector3 from, Vector3 to, Person person, List<TileVector3> resultPath)
    {
        this.from = from;
        this.to = to;
        this.person = person;
        this.path = resultPath;
        
        this.path.Clear();
        this.state = State.Active;
        
        if (CommandController.Instance.isInMultiplayerMode())
        {
            this.networkTickCount = CommandController.Instance.multiplayerController.networkTickCount;
        }
    }
    
    public void start()
    {
        // Builds a new search on each call, so calling start again restarts the job's search.
        this.pathfinding = new Pathfinding(this.from, this.to, this.person);
    }

    /// <summary>
    /// Checks if the underlying pathfinding method completed, then marks the job as complete.
    /// </summary>
    /// <returns>true if the internal A*-implementation completed</returns>
    public bool progress()
    {
        // Each call runs a single search step, so the worker calls it in a loop.
        if (pathfinding.isFinished() == false)
        {
            return false;
        }

        this.state = State.WaitingForCompletion;
        return true;
    }
    

    public List<TileVector3> getPath()
    {
        return this.path;
    }
    
    /// <summary>
    /// Completes the job, can only be called from the main thread.
    /// </summary>
    public void setCompleted()
    {
        // Runs on the main thread from the scheduler's wait. The route is written target first
        // into the result list, or left empty when no route exists, and the search data then goes
        // back to the pool.
        this.state = State.Completed;
            
        if (this.path == null)
            this.path = new List<TileVector3>();

        this.pathfinding.retrievePath(this.path);
        this.pathfinding.dispose();
    }

    public bool isWaitingForCompletion()
    {
        return this.state == State.WaitingForCompletion;
    }

    public bool isCompleted()
    {
        return this.state == State.Completed;
    }

    public bool isActive()
    {
        return this.state == State.Active;
    }

    public override bool canBeReferenced()
    {
        return true;
    }
}
