using UnityEngine;

/// <summary>
/// Opens, tests or closes an attraction. A ride that cannot open (missing entrance or exit...)
/// stays as it is, and the player who asked is shown why.
/// </summary>
public class AttractionChangeStateCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private Attraction.State state;

    public AttractionChangeStateCommand()
    {
    }

    public AttractionChangeStateCommand(Attraction attraction, Attraction.State state)
    {
        attractionID = attraction.objectID;
        this.state = state;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        string errorMessage;
        if (state != Attraction.State.CLOSED && !attraction.canOpen(out errorMessage))
        {
            if (isOwnCommand)
            {
                ErrorMessageController.showErrorMessage(errorMessage);
                attraction.onOpenByPlayerFailed();
            }
            return;
        }

        attraction.setState(state);
    }
}
