/*
 * Confirms a player's registration with a name, a byte player ID, and the joined and fully-joined
 * flags, which run passes with the sender to onConfirmRegisterPlayer. It returns true from both
 * triggerOnSend and isOnlineOnlyCommand.
 */
using System;

[Serializable]
internal class ConfirmRegisterPlayerCommand : ConnectionCommand {
    public string playerName;
    public byte playerID;
    public bool isJoined;
    public bool isFullyJoined;

    #region IMMEDIATE_COMMAND
    public override bool triggerOnSend() {
        return true;
    }

    public override bool isOnlineOnlyCommand() {
        return true;
    }
    #endregion

    public ConfirmRegisterPlayerCommand() {
    }

    public ConfirmRegisterPlayerCommand(string playerName, byte playerID, bool isJoined, bool isFullyJoined) {
        this.playerName = playerName;
        this.playerID = playerID;
        this.isJoined = isJoined;
        this.isFullyJoined = isFullyJoined;
    }

    public override void run()
    {
        // Copies flagged isOwnCommand are skipped except in replay mode, where every copy, the own
        // one included, reaches onConfirmRegisterPlayer.
        if (!this.isOwnCommand || CommandController.Instance.multiplayerController.isReplayMode)
        {
            CommandController.Instance.multiplayerController.onConfirmRegisterPlayer(sender, this.playerID, this.playerName, this.isJoined, this.isFullyJoined);
        }
    }
}
