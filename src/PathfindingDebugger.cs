/*
 * Debug panel for testing the pathfinder between two blocks the user picks. A left click sets the
 * start, a right click sets the end, and once both are set a new Pathfinding search runs with a
 * test agent. With instant result on, the search finishes inside Update and its wall time is
 * shown; otherwise it runs in a coroutine through runDebug. Either way the finished path is copied
 * into the path list, the search is disposed, and the path is drawn every frame as yellow debug
 * lines. While the panel is enabled it holds a game input lock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathFindingDebugger : DebugWindow
{
    private bool drawSearchedNodes = true;
    private bool useTransportRides = true;
    private bool instantResult = true;

    private bool drawCosts = false;

    /// <summary>
    /// Agent that may use every attraction at unit cost; only its employee flag is set from the
    /// panel.
    /// </summary>
    private TestPathfindingAgent agent = new TestPathfindingAgent();



    /// <summary>
    /// Result buffer that is reused between searches: retrievePath fills it and Update draws it.
    /// </summary>
    public List<Pathfinding.PathNode> path = new List<Pathfinding.PathNode>();

    /// <summary>
    /// Vector3.zero means not picked yet, so a block exactly at the origin can never serve as start
    /// or end.
    /// </summary>
    private Vector3 start;
    private Vector3 end;

    /// <summary>
    /// Seconds the last search took inside Update; for a stepped search this covers only the time
    /// up to the coroutine's first yield.
    /// </summary>
    private float requiredTime;

    private bool stepThrough;

    /// <summary>
    /// The search in progress, or null once its path has been fetched and it has been disposed.
    /// </summary>
    private Pathfinding pathfinding;

    public List<Pathfinding.PathNode> openNodes;
    public List<Pathfinding.PathNode> closedNodes;

    private Coroutine runningSearch;

    void OnEnable()
    {
        // Each enable pushes one lock and each disable pops one, so pushes and pops stay paired.
        GameController.Instance.pushGameInputLock();
    }
    void OnDisable()
    {
        GameController.Instance.popGameInputLock();
    }

    protected override void drawUI()
    {
        GUILayout.Label("LM - Start");
        GUILayout.Label("RM - End");
        instantResult = GUILayout.Toggle(instantResult, "Instant result");
        drawCosts = GUILayout.Toggle(drawCosts, "Draw costs");
        drawSearchedNodes = GUILayout.Toggle(drawSearchedNodes, "Draw searched nodes");
        useTransportRides = GUILayout.Toggle(useTransportRides, "Use transport rides");
        agent.employee = GUILayout.Toggle(agent.employee,"Employee");

        if (instantResult)
        {
            GUILayout.Space(20);
            GUILayout.Label("Required time: " + (requiredTime*1000) + "ms");
        }
    }

    private void Update()
    {
        if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !UIUtility.isMouseOverUIElement())
        {
            Utility.ObjectBelowMouseInfo obj = Utility.getObjectBelowMouse();
            // A hit on anything other than a Block is replaced by the block stored at the hit
            // position, if there is one.
            if (obj.hitSomething && !(obj.hitObject is Block))
            {
                obj.hitObject = GameController.Instance.park.blockData.getBlock(obj.hitPosition);
                obj.hitSomething = obj.hitObject != null;
            }


            if (obj.hitSomething && obj.hitObject is Block)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    start = obj.hitPosition;
                }
                else
                {
                    end = obj.hitPosition;
                }

                if (start != Vector3.zero && end != Vector3.zero)
                {
                    // A click during a stepped search stops its coroutine and disposes the old
                    // search before a new one starts.
                    if (runningSearch != null)
                    {
                        StopCoroutine(runningSearch);
                        runningSearch = null;
                        if (pathfinding != null)
                        {
                            pathfinding.dispose();
                            pathfinding = null;
                        }
                    }

                    float requiredTimeStart = Time.realtimeSinceStartup;

                    pathfinding = new Pathfinding(start, end, agent);
                    pathfinding.pathFindingDebugger = this;
                    pathfinding.canUseTransportRides = useTransportRides;
                    if (instantResult)
                    {
                        pathfinding.run();
                    }
                    else
                    {
                        runningSearch = StartCoroutine(runSteppedSearch(pathfinding));
                    }

                    requiredTime = Time.realtimeSinceStartup - requiredTimeStart;
                }
            }
        }

        // An instant search is fetched and disposed in the frame it was created; a stepped search
        // does this itself once it ends.
        if (pathfinding != null && runningSearch == null)
        {
            pathfinding.retrievePath(path);
            pathfinding.dispose();
            pathfinding = null;
        }

        if (path.Count > 0)
        {
            // Tile coordinates are moved to the cell centre and raised by 0.1 so the line sits
            // above the ground; the first segment has zero length.
            Vector3 lastPos = new Vector3(path[0].tile.x + 0.5f, path[0].tile.y + 0.1f, path[0].tile.z + 0.5f);
            foreach (Pathfinding.PathNode node in path)
            {
                Vector3 pos = new Vector3(node.tile.x + 0.5f, node.tile.y + 0.1f, node.tile.z + 0.5f);
                Debug.DrawLine(lastPos, pos, Color.yellow);
                lastPos = pos;
            }
        }
    }

    public override string getName()
    {
        return "Pathfinding Debugger";
    }

    private IEnumerator runSteppedSearch(Pathfinding search)
    {
        yield return search.runDebug(stepThrough);
        // Setting the field to null after disposing keeps Update from fetching and disposing the
        // same search a second time.
        search.retrievePath(path);
        search.dispose();
        pathfinding = null;
    }
}

/// <summary>
/// Pathfinding agent for the debugger: it allows every attraction, adds no extra cost between
/// blocks, and reports itself as an employee only when the panel's toggle says so.
/// </summary>
class TestPathfindingAgent : IPathfindingAgent
{
    public bool employee = false;

    public bool canUseForPathfinding(Attraction attraction)
    {
        return true;
    }

    public float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
    {
        return 1;
    }

    public bool isEmployee()
    {
        return employee;
    }
}
