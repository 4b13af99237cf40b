/*
 * Carries a session ID and, optionally, a Checksums value. On run it forwards both to
 * onHostDesyncAcknowledged without any isOwnCommand check and without passing the sender.
 */
using System;
using UnityEngine;

[Serializable]
internal class DesyncAckCommand : ImmediateCommand
{
    [SerializeField]
    private string sessionID;

    [SerializeField]
    private Checksums checksums;

    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    public DesyncAckCommand()
    {
    }

    /// <summary>
    /// Leaves checksums at its default value, and run passes that value along unchanged.
    /// </summary>
    public DesyncAckCommand(string sessionID)
    {
        this.sessionID = sessionID;
    }

    public DesyncAckCommand(string sessionID, Checksums checksums)
    {
        this.sessionID = sessionID;
        this.checksums = checksums;
    }

    public override void run()
    {
        CommandController.Instance.multiplayerController.onHostDesyncAcknowledged(this.sessionID, this.checksums);
    }
}
