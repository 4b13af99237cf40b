using UnityEngine;


/// <summary>
/// Changes a layered text's font index, with the object looked up by object ID; if it is missing,
/// the command is dropped with a warning. triggerOnSend returns true.
/// </summary>
public class LayeredTextSetFontCommand : OrderedCommand
{
    [SerializeField]
    private uint objectID;

    [SerializeField]
    private int fontIndex;

    public override bool triggerOnSend()
    {
        return true;
    }

    public LayeredTextSetFontCommand()
    {
    }

    public LayeredTextSetFontCommand(LayeredText layeredText, int fontIndex)
    {
        this.objectID = layeredText.objectID;
        this.fontIndex = fontIndex;
    }

    public override void run()
    {
        LayeredText layeredText = GameController.Instance.getSerializedObject<LayeredText>(this.objectID);
        if (layeredText == null)
        {
            Debug.LogWarning("Dropped command. Could not find object by id: " + this.objectID);
            return;
        }

        // The index is assigned without a range check.
        layeredText.fontIndex = this.fontIndex;
    }
}
