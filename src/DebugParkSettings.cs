/*
 * Shows the park's mode flags as toggles that write straight back into the park settings on every
 * GUI pass. It also offers one-off actions: converting a non-sandbox park to sandbox, and enabling
 * every DLC the asset manager lists.
 */
using UnityEngine;

public class DebugParkSettings : DebugWindow
{
    protected override void drawUI()
    {
        GameController.Instance.park.settings.isSandboxMode = GUILayout.Toggle(GameController.Instance.park.settings.isSandboxMode, "Sandbox mode");
        GameController.Instance.park.settings.researchEnabled = GUILayout.Toggle(GameController.Instance.park.settings.researchEnabled, "Research enabled");
        GameController.Instance.park.settings.goalsEnabled = GUILayout.Toggle(GameController.Instance.park.settings.goalsEnabled, "Goals enabled");
        GameController.Instance.park.settings.moneyEnabled = GUILayout.Toggle(GameController.Instance.park.settings.moneyEnabled, "Money enabled");
        GameController.Instance.park.settings.cantChangeParkEntranceFee = GUILayout.Toggle(GameController.Instance.park.settings.cantChangeParkEntranceFee, "Can't change park entrance fee");
        // This toggle writes to the scenario's research settings rather than the park settings.
        GameController.Instance.park.scenario.research.unlockNewContentInNewParks = GUILayout.Toggle(GameController.Instance.park.scenario.research.unlockNewContentInNewParks, "Make everything researchable");

        // Hidden once sandbox mode is on, including when the toggle above turned it on earlier in
        // the same pass.
        if (!GameController.Instance.park.settings.isSandboxMode && GUILayout.Button("Convert to Sandbox"))
        {
            GameController.Instance.park.convertToSandbox();
        }

        if (GUILayout.Button("Add all DLC"))
        {
            // Enables each DLC in the asset manager's available list by its ID.
            foreach (DLC dlc in ScriptableSingleton<AssetManager>.Instance.availableDLCs)
            {
                GameController.Instance.park.settings.addEnabledDLC(dlc.dlcID);
            }
        }

    }

    public override string getName()
    {
        return "Park Settings";
    }
}
