/// <summary>
/// Lets a light effect be switched on or off.
/// </summary>
public interface ILightEffect
{
	void setEnabled(bool value);
}
