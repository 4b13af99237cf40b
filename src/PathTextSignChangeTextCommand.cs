/*
 * Replaces a path text sign's text. The command holds the sign's object ID, which is also its
 * context ID, plus the new text. run looks the sign up and sets the text, or logs a warning and
 * drops the command when no sign has that ID.
 */
using UnityEngine;

public class PathTextSignChangeTextCommand : OrderedBufferedCommand
{
	[SerializeField]
	private uint pathTextSignID;

	[SerializeField]
	private string text;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override uint getContextId()
	{
		return pathTextSignID;
	}

	public PathTextSignChangeTextCommand()
	{
	}

	public PathTextSignChangeTextCommand(PathTextSign pathTextSign, string text)
	{
		pathTextSignID = pathTextSign.objectID;
		this.text = text;
	}

	public override void run()
	{
		PathTextSign serializedObject = GameController.Instance.getSerializedObject<PathTextSign>(pathTextSignID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Dropped change path text sign text command. Could not find path text sign by id: " + pathTextSignID);
		}
		else
		{
			serializedObject.setText(text);
		}
	}
}
