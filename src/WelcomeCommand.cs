/*
 * Passes its playerID byte to the multiplayer controller's onWelcome, only on instances where
 * isOwnCommand is not set.
 */
using System;

[Serializable]
class WelcomeCommand : ConnectionCommand {
    public byte playerID;

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public WelcomeCommand() {
    }

    public WelcomeCommand(byte playerID) {
        this.playerID = playerID;
    }

    public override void run() {
        if (!isOwnCommand) {
            CommandController.Instance.multiplayerController.onWelcome(playerID);
        }
    }
}
