using UnityEngine;

/// <summary>
/// Sets the custom colors of a placed object. Buffered per object, so dragging in the color picker
/// sends one command; it also runs at once for the sender.
/// </summary>
public class CustomColorsSetCommand : OrderedBufferedCommand
{
    [SerializeField] private uint objectID;
    [SerializeField] private Color[] colors;

    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        return objectID;
    }

    public CustomColorsSetCommand()
    {
    }

    public CustomColorsSetCommand(SerializedMonoBehaviour serializedObject, Color[] colors)
    {
        objectID = serializedObject.objectID;
        this.colors = colors;
    }

    public override void run()
    {
        var serializedObject = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(objectID);
        CustomColors customColors = serializedObject != null ? serializedObject.GetComponent<CustomColors>() : null;
        if (customColors == null)
        {
            return;
        }

        customColors.setColors(colors);
    }
}
