/// <summary>
/// Pairs a key mapping with a callback that HotkeyManager runs when that mapping's key goes down.
/// </summary>
public class Hotkey
{
	public delegate void OnKeyDownHandler();
	
	public OnKeyDownHandler onKeyDown;

    public KeyMapping keyMapping { get; private set; }
    
    public Hotkey(KeyMapping keyMapping)
    {
        this.keyMapping = keyMapping;
    }
    
}
