/*
 * Greets peers with a hash string of the player's identifier. Copies not flagged isOwnCommand pass
 * the hash and the sender to onNewPlayerSaysHello, and the own copy does nothing.
 */
using System;
using UnityEngine;

[Serializable]
internal class HelloCommand : ConnectionCommand {
    public string playerIdentifierHash;

    #region IMMEDIATE_COMMAND
    public override bool isOnlineOnlyCommand() {
        return true;
    }
    #endregion

    public HelloCommand() {
    }

    public HelloCommand(string playerIdentifierHash) {
        this.playerIdentifierHash = playerIdentifierHash;
    }

    public override void run() {
        if (!this.isOwnCommand) {
            CommandController.Instance.multiplayerController.onNewPlayerSaysHello(this.playerIdentifierHash, this.sender);
        }
    }
}
