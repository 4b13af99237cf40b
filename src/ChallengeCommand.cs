/*
 * Wraps a challenge string; copies not flagged isOwnCommand pass the sender and the string to the
 * multiplayer controller's onChallenge, and the sender's own copy does nothing.
 */
using System;

[Serializable]
internal class ChallengeCommand : ConnectionCommand {
    public String challenge;

    #region IMMEDIATE_COMMAND

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    #endregion

    public ChallengeCommand() {
    }

    public ChallengeCommand(string challenge) {
        this.challenge = challenge;
    }

    public override void run() {
        if (!this.isOwnCommand) {
            CommandController.Instance.multiplayerController.onChallenge(sender, this.challenge);
        }
    }
}
