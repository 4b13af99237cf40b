/// <summary>
/// Marks items that a person carries in a hand while walking, like food, trash bags and crates.
/// </summary>
public interface CarriedItem
{
}
