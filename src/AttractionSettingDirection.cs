/// <summary>
/// Implements a two-option dropdown for ride direction, with forward at index 0 and backward at
/// index 1. Its constructors let the caller replace the two option texts or the label, and
/// otherwise default to localized strings.
/// </summary>
public class AttractionSettingDirection : AttractionSettingDropdown
{
    public AttractionSettingDirection(int defaultValue, string forwardText, string backwardText) : base(defaultValue, I18N.GetString("Direction"), new []
    {
        forwardText,
        backwardText
    })
    {
    }
    
    public AttractionSettingDirection(string forwardText, string backwardText) : base(0, I18N.GetString("Direction"), new []
    {
        forwardText,
        backwardText
    })
    {
    }

    /// <summary>
    /// Chains to the (int, string) constructor with the Direction label, which then supplies the
    /// localized Forward and Backward options.
    /// </summary>
    public AttractionSettingDirection(int defaultValue = 0) : this(defaultValue, I18N.GetString("Direction"))
    {
    }
    
    public AttractionSettingDirection(int defaultValue, string labelText) : base(defaultValue,labelText,new []
    {
        I18N.GetString("Forward"),
        I18N.GetString("Backward")
    })
    {
    }

    public int getDirection()
    {
        // Maps the option index to a sign: 0 gives 1 and 1 gives -1.
        return 1 - value * 2;
    }
}
