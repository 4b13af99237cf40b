using UnityEngine;

/// <summary>
/// Replaces a layered text's text, with the object looked up by object ID. As a buffered command,
/// its context ID is that object ID, so text edits for one object share an ID.
/// </summary>
public class LayeredTextSetTextCommand : OrderedBufferedCommand
{
    [SerializeField]
    private uint objectID;

    [SerializeField]
    private string text;

    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        return this.objectID;
    }

    public LayeredTextSetTextCommand()
    {
    }

    public LayeredTextSetTextCommand(LayeredText layeredText, string text)
    {
        this.objectID = layeredText.objectID;
        this.text = text;
    }

    public override void run()
    {
        LayeredText layeredText = GameController.Instance.getSerializedObject<LayeredText>(this.objectID);
        if (layeredText == null)
        {
            Debug.LogWarning("Dropped command. Could not find object by id: " + this.objectID);
            return;
        }

        // The text is assigned as received, and a null value is not checked for.
        layeredText.text = this.text;
    }
}
