/*
 * Carries a ban request: the ID of a network player plus the network tick count from which that
 * player's ordered commands are to be ignored. On run it logs the request and passes the sender,
 * the player ID and the tick count to the multiplayer controller's onBan.
 */
using System;
using UnityEngine;

[Serializable]
internal class BanCommand : ConnectionCommand {
    #region SERIALIZED
    [SerializeField]
    private int networkPlayerID;
    [SerializeField]
    private int ignoreOrderedCommandsNetworkTickCount;
    #endregion
    
    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public BanCommand() {
    }

    /// <summary>
    /// Only the player's numeric ID is stored, so the serialized command keeps no reference to the
    /// player object itself.
    /// </summary>
    public BanCommand(AbstractNetworkClient.INetworkPlayer networkPlayer, int ignoreOrderedCommandsNetworkTickCount) {
        this.networkPlayerID = networkPlayer.getID();
        this.ignoreOrderedCommandsNetworkTickCount = ignoreOrderedCommandsNetworkTickCount;
    }

    public override void run() {
        Debug.Log("Ban command: " + sender.getID() + ", ban player #" + networkPlayerID + " from network tick #" + ignoreOrderedCommandsNetworkTickCount);
        CommandController.Instance.multiplayerController.onBan(sender, networkPlayerID, ignoreOrderedCommandsNetworkTickCount);
    }
}
