/*
 * Stacks the debug readouts of the game controller, runtime batcher, pathfinding scheduler, park,
 * scenario goals, weather controller and person LOD manager in one window, in that order, with
 * 20-pixel gaps between them.
 */
using UnityEngine;

public class DebugInformation : DebugWindow
{
    protected override void drawUI()
    {
        GameController.Instance.drawDebugUI();
        GUILayout.Space(20f);

        RuntimeBatcher.Instance.drawDebugUI();
        GUILayout.Space(20f);

        gameController.park.pathfindingScheduler.drawDebugUI();
        GUILayout.Space(20f);

        GameController.Instance.park.drawDebugUI();
        GUILayout.Space(20f);

        GameController.Instance.park.scenario.goals.drawDebugUI();
        GUILayout.Space(20f);

        GameController.Instance.park.weatherController.drawDebugUI();
        GUILayout.Space(20f);

        GameController.Instance.park.personLODManager.drawDebugUI();
    }

    public override string getName()
    {
        return "Debug Information";
    }

}
