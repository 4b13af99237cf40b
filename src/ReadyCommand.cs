/*
 * Reports the sender as ready through onPlayerReady, only on instances where isOwnCommand is not
 * set.
 */
using System;
[Serializable]
class ReadyCommand : ConnectionCommand {

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public ReadyCommand() {
    }

    public override void run() {
        if (!isOwnCommand) {
            CommandController.Instance.multiplayerController.onPlayerReady(sender);
        }
    }
}
