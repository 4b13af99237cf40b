/// <summary>
/// Lets an object hold a custom name beside its own name, with a change event.
/// </summary>
public interface ICustomizableName
{
	event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;
	void setCustomizedName(string attractionName);
	string getCustomizedName();
	string getName();
}
