/*
 * Removes a player identifier hash from the park settings' banned list and logs it with the
 * sender's ID. The null-conditional chain skips the removal, without an error, when there is no
 * game controller, park or settings.
 */
using System;
using UnityEngine;

[Serializable]
class UnbanCommand : ConnectionCommand {
    [SerializeField]
    private string playerIdentifierHash;

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public UnbanCommand() {
    }

    public UnbanCommand(string playerIdentifierHash) {
        this.playerIdentifierHash = playerIdentifierHash;
    }

    public override void run() {
        Debug.Log($"Unban command: {sender.getID()}, unban player with hash {playerIdentifierHash}");

        GameController.Instance?.park?.settings?.removeBannedPlayer(playerIdentifierHash);
    }
}
