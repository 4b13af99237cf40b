/*
 * Calls the multiplayer controller's onStart on every instance that runs it, with no isOwnCommand
 * check.
 */
using System;
[Serializable]
class StartCommand : ImmediateCommand {
    public StartCommand() {
    }

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public override void run() {
        CommandController.Instance.multiplayerController.onStart();
    }
}
