/// <summary>
/// Ordered command with no data whose run calls convertToSandbox on the current park.
/// </summary>
public class ScenarioConvertToSandboxCommand : OrderedCommand {
    public ScenarioConvertToSandboxCommand() {}

    public override void run() {
        GameController.Instance.park.convertToSandbox();
    }
}
