using UnityEngine;

/// <summary>
/// Opens or closes every attraction in the park. Attractions that cannot open stay as they are.
/// </summary>
public class AttractionOpenCloseAllCommand : OrderedCommand
{
    [SerializeField] private bool opened;

    public AttractionOpenCloseAllCommand()
    {
    }

    public AttractionOpenCloseAllCommand(bool opened)
    {
        this.opened = opened;
    }

    public override void run()
    {
        foreach (var attraction in GameController.Instance.park.getAttractions())
        {
            string reason;
            if (!opened)
            {
                attraction.setState(Attraction.State.CLOSED);
            }
            else if (attraction.canOpen(out reason))
            {
                attraction.setState(Attraction.State.OPENED);
            }
        }
    }
}
