/*
 * Reports a desync with the given checksums and two separate tick counts, one logic and one
 * network. On run, the sender, the checksums and both tick counts go to the multiplayer
 * controller's onDesync. Unlike the other immediate commands, it also returns true from
 * maySendIfDesynced.
 */
using System;
using UnityEngine;

[Serializable]
internal class DesyncCommand : ImmediateCommand
{
    [SerializeField] 
    private Checksums checksums;

    [SerializeField]
    private int desyncedAtLogicTickCount;

    [SerializeField]
    private int desyncedAtNetworkTickCount;

    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    /// <summary>
    /// Sent right after the sender has marked itself desynced.
    /// </summary>
    public override bool maySendIfDesynced()
    {
        return true;
    }

    public DesyncCommand()
    {
    }

    /// <summary>
    /// The logic tick count and the network tick count are kept as separate values and reach
    /// onDesync in this order: logic first, then network.
    /// </summary>
    public DesyncCommand(Checksums checksums, int desyncedAtLogicTickCount, int desyncedAtNetworkTickCount)
    {
        this.checksums = checksums;
        this.desyncedAtLogicTickCount = desyncedAtLogicTickCount;
        this.desyncedAtNetworkTickCount = desyncedAtNetworkTickCount;
    }

    public override void run()
    {
        CommandController.Instance.multiplayerController.onDesync(sender, checksums, desyncedAtLogicTickCount, this.desyncedAtNetworkTickCount);
    }
}
