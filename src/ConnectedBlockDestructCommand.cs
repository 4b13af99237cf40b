using UnityEngine;

/// <summary>
/// Removes one connected block (a path or track piece) picked in the connected block builder. The
/// builder marks the block for destruction at once; if it can't be removed when the command runs,
/// the mark is taken off again.
/// </summary>
[System.Serializable]
public class ConnectedBlockDestructCommand : OrderedCommand
{
	[SerializeField]
	private uint objectID;

	public ConnectedBlockDestructCommand()
	{
	}

	public ConnectedBlockDestructCommand(uint objectID)
	{
		this.objectID = objectID;
	}

	public override void run()
	{
		ConnectedBlock block = GameController.Instance.getSerializedObject<ConnectedBlock>(objectID);
		if (block == null)
		{
			return;
		}
		if (!block.canBeDestroyedByPlayer() || !block.destruct())
		{
			block.markedForDestruction = false;
		}
	}

	public override string ToString()
	{
		return base.ToString() + "#" + objectID;
	}
}
