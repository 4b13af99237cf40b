/*
 * Carries a kick request: the ID of a network player plus the network tick count from which that
 * player's ordered commands are to be ignored. On run it logs the request and passes the sender,
 * the player ID and the tick count to onKick. Its layout matches BanCommand.
 */
using System;
using UnityEngine;

[Serializable]
internal class KickCommand : ConnectionCommand {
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

    public KickCommand() {
    }

    /// <summary>
    /// Stores only the player's numeric ID taken from getID, so the serialized command keeps no
    /// player reference.
    /// </summary>
    public KickCommand(AbstractNetworkClient.INetworkPlayer networkPlayer, int ignoreOrderedCommandsNetworkTickCount) {
        this.networkPlayerID = networkPlayer.getID();
        this.ignoreOrderedCommandsNetworkTickCount = ignoreOrderedCommandsNetworkTickCount;
    }

    public override void run() {
        Debug.Log("Kick command: " + sender.getID() + ", kick player #" + this.networkPlayerID + " from network tick #" + this.ignoreOrderedCommandsNetworkTickCount);
        CommandController.Instance.multiplayerController.onKick(sender, this.networkPlayerID, this.ignoreOrderedCommandsNetworkTickCount);
    }
}
