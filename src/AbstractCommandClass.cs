using System;
using UnityEngine;

/// <summary>
/// A player action that CommandController runs at once offline and sends to the other players
/// online. Subclasses keep their data in [SerializeField] fields, which both command serializers
/// write; the state below is set on each machine and never sent.
/// </summary>
[Serializable]
public abstract class AbstractCommand
{
    public delegate void OnBeforeCommandRunHandler(AbstractCommand command);

    /// <summary>
    /// Raised just before run, for example so a replay can wait for a network tick to run.
    /// </summary>
    public event OnBeforeCommandRunHandler onBeforeCommandRun;

    public delegate void OnAfterCommandRunHandler(AbstractCommand command);

    /// <summary>
    /// Raised just after run, for example so an editor learns that its command has been carried
    /// out.
    /// </summary>
    public event OnAfterCommandRunHandler onAfterCommandRun;

    /// <summary>
    /// The player the command came from; offline, the local player.
    /// </summary>
    public AbstractNetworkClient.INetworkPlayer sender { get; set; }

    /// <summary>
    /// Whether this machine issued the command.
    /// </summary>
    public bool isOwnCommand { get; set; }

    /// <summary>
    /// True when run in the synchronized order of commands (and always offline), false when run
    /// at once on sending or receiving.
    /// </summary>
    public bool isCalledFromSync { get; set; }

    /// <summary>
    /// The run in the synchronized order, the one every machine makes; an ordered command that
    /// also runs on sending keeps its full effects (sounds, fades, adding things) for this run.
    /// </summary>
    protected bool isHighDetailCall
    {
        get { return isCalledFromSync; }
    }

    /// <summary>
    /// Set on commands that a replay issues again for the player being replayed.
    /// </summary>
    public bool isReplayCommand { get; set; }

    public abstract void run();

    /// <summary>
    /// Commands meant only for other players (cursors, chat...) are dropped offline.
    /// </summary>
    public virtual bool isOnlineOnlyCommand()
    {
        return false;
    }

    /// <summary>
    /// Whether the sender runs the command at once when sending it.
    /// </summary>
    public virtual bool triggerOnSend()
    {
        return false;
    }

    public virtual bool maySendIfDesynced()
    {
        return false;
    }

    public virtual void onBeforeSend()
    {
    }

    public virtual void onAfterSend()
    {
    }

    public virtual void onBeforeRun()
    {
        onBeforeCommandRun?.Invoke(this);
    }

    public virtual void onAfterRun()
    {
        onAfterCommandRun?.Invoke(this);
    }

}
