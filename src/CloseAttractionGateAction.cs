/*
 * A behaviour-tree step that queues the closing of an attraction's gate on the main thread. It
 * succeeds even when the entrance or exit is missing.
 */
using static SerializedMonoBehaviour;

public class CloseAttractionGateAction : BehaviourTree.Node
{
    private string inEntranceExit;

    public CloseAttractionGateAction(string inEntranceExit)
    {
        this.inEntranceExit = inEntranceExit;
    }

    override protected Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        EntranceExit entranceExit = dataContext.get<EntranceExit>(inEntranceExit);
        if (exists(entranceExit))
        {
            ExecuteOnMainThread.add<ActionCloseAttractionGate>().set(entranceExit.attractionGate);
        }

        return Result.SUCCESS;
    }
}
