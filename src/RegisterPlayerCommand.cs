/*
 * Carries a player's runtime platform, name, identifier hash and byte ID, and passes them with the
 * sender to the multiplayer controller's onRegisterPlayer.
 */
using System;
using UnityEngine;

[Serializable]
class RegisterPlayerCommand : ConnectionCommand {
    public RuntimePlatform runtimePlatform;
    public string playerName;
    public string playerIdentifierHash;
    public byte playerID;


    public override bool triggerOnSend() {
        return true;
    }

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public RegisterPlayerCommand() : base() {

    }
    public RegisterPlayerCommand(RuntimePlatform runtimePlatform, string playerName, string playerIdentifierHash, byte playerID) {
        this.runtimePlatform = runtimePlatform;
        this.playerName = playerName;
        this.playerIdentifierHash = playerIdentifierHash;
        this.playerID = playerID;
    }


    public override void run() {

        // Outside replay mode only commands from other instances register the player; in replay
        // mode the instance's own commands register too.
        if (!isOwnCommand || CommandController.Instance.multiplayerController.isReplayMode) {
            CommandController.Instance.multiplayerController.onRegisterPlayer(runtimePlatform, sender, playerID, playerName, playerIdentifierHash);
        }
    }
}
