/*
 * Connection command that names a player by byte ID; run passes the sender and that ID to
 * onDisconnectPlayer. It returns true from triggerOnSend and from isOnlineOnlyCommand.
 */
using System;

[Serializable]
internal class DisconnectPlayerCommand : ConnectionCommand {
    public byte playerID;
    #region IMMEDIATE_COMMAND

    public override bool triggerOnSend() {
        return true;
    }

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    #endregion

    public DisconnectPlayerCommand() {
    }

    public DisconnectPlayerCommand(byte playerID) {
        this.playerID = playerID;
    }

    public override void run() {
        CommandController.Instance.multiplayerController.onDisconnectPlayer(sender, playerID);
    }
}
