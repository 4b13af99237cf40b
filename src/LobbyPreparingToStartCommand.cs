/*
 * Calls the multiplayer controller's onLobbyPreparingToStart, but only on instances where
 * isOwnCommand is not set.
 */
using System;
[Serializable]
class LobbyPreparingToStartCommand : ImmediateCommand {

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public LobbyPreparingToStartCommand() {
    }

    public override void run() {
        if (!isOwnCommand) {
            CommandController.Instance.multiplayerController.onLobbyPreparingToStart();
        }
    }

}
