/// <summary>
/// An item type that adds no members of its own to Item.
/// </summary>
public class ParkTicketVoucher : Item
{
}
