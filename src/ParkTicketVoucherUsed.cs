/// <summary>
/// A separate item type; its body is empty and all behaviour comes from Item.
/// </summary>
public class ParkTicketVoucherUsed : Item
{
}
