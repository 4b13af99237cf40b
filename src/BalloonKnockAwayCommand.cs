using UnityEngine;

/// <summary>
/// Knocks a balloon out of its holder's hand, for every player.
/// </summary>
public class BalloonKnockAwayCommand : OrderedCommand
{
    [SerializeField] private uint balloonID;

    public BalloonKnockAwayCommand()
    {
    }

    public BalloonKnockAwayCommand(Balloon balloon)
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

        balloon.knockAway();
    }
}
