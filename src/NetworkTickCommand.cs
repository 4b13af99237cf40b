/*
 * Carries a logic tick number together with the combined checksum taken from a Checksums value,
 * and prints both in ToString. It may be sent before the game has started and joined. It reports
 * itself as online-only and as not relevant to adaptive tick length.
 */
using System;

[Serializable]
class NetworkTickCommand : OrderedCommand {
    public int combinedChecksum;
    public int logicTickCount;

    public NetworkTickCommand() {
    }

    /// <summary>
    /// Only the combined int is kept, so the Checksums object itself is not held by the command.
    /// </summary>
    public NetworkTickCommand(int logicTickCount, Checksums checksum) {
        combinedChecksum = checksum.getCombinedChecksum();
        this.logicTickCount = logicTickCount;
    }

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public override bool canSendBeforeStartedAndJoined() {
        return true;
    }

    public override bool isAdaptiveTickLengthRelevant() {
        return false;
    }

    public override void run() {
        
    }

    public override string ToString() {
        return base.ToString() + " logic tick#" + logicTickCount + "=" + combinedChecksum;
    }
}
