namespace Parkitect.UI
{
    /// <summary>
    /// Guest-typed person info window; all of its behaviour is inherited.
    /// </summary>
    public class GuestInfoWindow : PersonInfoWindow<Guest>
    {
    }
}
