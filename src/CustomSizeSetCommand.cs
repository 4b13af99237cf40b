using UnityEngine;

/// <summary>
/// Sets the custom size of a placed object. Buffered per object, so dragging the size slider sends
/// one command; it also runs at once for the sender.
/// </summary>
public class CustomSizeSetCommand : OrderedBufferedCommand
{
    [SerializeField] private uint objectID;
    [SerializeField] private float size;

    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        return objectID;
    }

    public CustomSizeSetCommand()
    {
    }

    public CustomSizeSetCommand(SerializedMonoBehaviour serializedObject, float size)
    {
        objectID = serializedObject.objectID;
        this.size = size;
    }

    public override void run()
    {
        var serializedObject = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(objectID);
        CustomSize customSize = serializedObject != null ? serializedObject.GetComponent<CustomSize>() : null;
        if (customSize == null)
        {
            return;
        }

        customSize.setValue(size);
    }
}
