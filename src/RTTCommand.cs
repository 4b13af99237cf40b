/*
 * Reports a round-trip time, together with the sender, to the multiplayer controller's onRTT.
 * There is no isOwnCommand check, so every instance that runs the command reports it.
 */
using System;
using UnityEngine;

[Serializable]
class RTTCommand : ImmediateCommand {
    [SerializeField]
    private int rtt;

    public override bool isOnlineOnlyCommand() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public RTTCommand() {
    }

    public RTTCommand(int rtt) {
        this.rtt = rtt;
    }

    public override void run() {
        CommandController.Instance.multiplayerController.onRTT(sender, rtt);
    }
}
