/// <summary>
/// Holds a serialized per-resource percentage that defaults to 1; setPercentage stores any value
/// and then raises OnPercentageChanged.
/// </summary>
public class ResourceSettings : SerializedRawObject
{
    public Resource resource;

    public delegate void OnPercentageChangedHandler();

    public event OnPercentageChangedHandler OnPercentageChanged;

    [Serialized] public float percentage { get; private set; } = 1;

    public void setPercentage(float percentage)
    {
        this.percentage = percentage;
        OnPercentageChanged?.Invoke();
    }
}
