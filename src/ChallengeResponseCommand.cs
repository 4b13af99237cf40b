/*
 * Carries a byte-array response to a challenge; copies not flagged isOwnCommand hand the sender
 * and the bytes to onChallengeResponse, and the own copy does nothing.
 */
using System;

[Serializable]
internal class ChallengeResponseCommand : ConnectionCommand {
    public byte[] response;

    #region IMMEDIATE_COMMAND

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    #endregion

    public ChallengeResponseCommand() {
    }

    public ChallengeResponseCommand(byte[] response) {
        this.response = response;
    }

    public override void run() {
        if (!this.isOwnCommand) {
            CommandController.Instance.multiplayerController.onChallengeResponse(sender, response);
        }
    }
}
