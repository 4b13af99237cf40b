using UnityEngine;

/// <summary>
/// Pops a balloon that floats free, for every player.
/// </summary>
public class BalloonPopCommand : OrderedCommand
{
    [SerializeField] private uint balloonID;

    public BalloonPopCommand()
    {
    }

    public BalloonPopCommand(Balloon balloon)
    {
        balloonID = balloon.objectID;
    }

    public override void run()
    {
        var balloon = GameController.Instance.getSerializedObject<Balloon>(balloonID);
        if (balloon == null)
        {
            return;
        }

        balloon.pop();
    }
}
