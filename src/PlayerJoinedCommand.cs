/*
 * Announces that the player with the given byte ID has joined. run calls onPlayerWillFullyJoin and
 * then onPlayerFullyJoined with that ID. No isOwnCommand check is made, so the sending instance
 * runs both calls as well.
 */
using System;
using UnityEngine;

[Serializable]
class PlayerJoinedCommand : ConnectionCommand {
    [SerializeField]
    private byte joinedPlayerID;

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public PlayerJoinedCommand() {
    }

    public PlayerJoinedCommand(byte joinedPlayerID) {
        this.joinedPlayerID = joinedPlayerID;
    }

    public override void run() {
        CommandController.Instance.multiplayerController.onPlayerWillFullyJoin(joinedPlayerID);
        CommandController.Instance.multiplayerController.onPlayerFullyJoined(joinedPlayerID);
    }
}
