/*
 * Gives one button that leaves multiplayer if it is active and then loads a fixed savegame. In the
 * scenario editor it loads the scenario file and stays in editor mode; otherwise it loads the
 * normal save in normal mode.
 */
using UnityEngine;

public class LoadMenu : DebugWindow
{
    protected override void drawUI()
    {
        if (GUILayout.Button("Load!"))
        {

            GameController.GameMode mode = gameController.isInScenarioEditor ? GameController.GameMode.SCENARIO_EDITOR : GameController.GameMode.NORMAL;
            if (CommandController.Instance.isInMultiplayerMode())
            {
                CommandController.Instance.stopMultiplayer();
            }

            Loader.Instance.loadSavegame(gameController.isInScenarioEditor ? "savegame.scenario" : "savegame.txt", mode, null, false, false);
        }
    }

    public override string getName()
    {
        return "Load";
    }
}
