/*
 * Sends the same disconnect request as DisconnectPlayerCommand, with the same onDisconnectPlayer
 * call, but it derives from OrderedCommand instead of ConnectionCommand and does not override
 * triggerOnSend.
 */
using System;
using UnityEngine;

[Serializable]
internal class DisconnectPlayerRunningGameCommand : OrderedCommand {
    public byte playerID;

    #region ORDERED_COMMAND

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    #endregion

    public DisconnectPlayerRunningGameCommand() {
    }

    public DisconnectPlayerRunningGameCommand(byte playerID) {
        this.playerID = playerID;
    }

    public override void run() {
        CommandController.Instance.multiplayerController.onDisconnectPlayer(sender, playerID);
    }
}
