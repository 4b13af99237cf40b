/*
 * Removes a buildable object by ID as an ordered command, with only the ID serialized. In
 * multiplayer mode the constructor already tints the object and everything belonging to it with
 * the deleted-object material before the command runs. run does nothing if the ID no longer
 * resolves or the player may not destroy the object.
 */
using UnityEngine;

[System.Serializable]
public class DestructCommand : OrderedCommand
{
	[SerializeField]
	private uint objectID;

	public DestructCommand()
	{
	}

	public DestructCommand(BuildableObject buildableObject)
	{
		objectID = buildableObject.objectID;
		if (CommandController.Instance.isInMultiplayerMode())
		{
			System.Collections.Generic.List<SerializedMonoBehaviour> objectsBelongingToThis = new System.Collections.Generic.List<SerializedMonoBehaviour>();
			buildableObject.retrieveObjectsBelongingToThis(objectsBelongingToThis);
			foreach (SerializedMonoBehaviour item in objectsBelongingToThis)
			{
				Utility.attachMaterialManagerByObjectForSelection(item, "DeletedObject", ScriptableSingleton<AssetManager>.Instance.deletedObjectMaterial, true);
			}
		}
	}

	public override void run()
	{
		BuildableObject serializedObject = GameController.Instance.getSerializedObject<BuildableObject>(objectID);
		if (serializedObject != null && serializedObject.canBeDestroyedByPlayer())
		{
			serializedObject.destruct();
		}
	}

	public override string ToString()
	{
		return base.ToString() + "#" + objectID;
	}
}
