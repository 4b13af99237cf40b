using UnityEngine;

/// <summary>
/// The master player's change of how many logic ticks make one network tick; longer network ticks
/// while nobody acts save traffic.
/// </summary>
public class ChangeNetworkTickLengthCommand : OrderedCommand
{
    [SerializeField] private int tickLength;

    public override bool isOnlineOnlyCommand()
    {
        return true;
    }

    /// <summary>
    /// The tick length change must not itself count as the player activity that resets it.
    /// </summary>
    public override bool isAdaptiveTickLengthRelevant()
    {
        return false;
    }

    public ChangeNetworkTickLengthCommand()
    {
    }

    public ChangeNetworkTickLengthCommand(int tickLength)
    {
        this.tickLength = tickLength;
    }

    public override void run()
    {
        CommandController.Instance.multiplayerController.onChangeAdaptiveTickLength(sender, tickLength);
    }
}
