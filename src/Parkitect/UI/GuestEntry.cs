/*
 * List row for a Guest; all behaviour comes from PersonEntry with Guest as its type.
 */
namespace Parkitect.UI
{
    public class GuestEntry : PersonEntry<Guest>
    {
    }
}
