/*
 * Serializable build command holding a block's prefab reference name, target position and facing;
 * its builder implementation is a new BlockBuilderImplementation, which creates and places the
 * block from this data.
 */
using UnityEngine;

[System.Serializable]
public class BlockBuildCommand : AbstractBuildCommand<BlockBuildCommand.Data>
{
	[System.Serializable]
	[CommandData]
	public struct Data
	{
		public string referenceName;

		public Vector3 position;

		public Vector3 forward;
	}

	public BlockBuildCommand()
	{
	}

	public BlockBuildCommand(string referenceName, Vector3 position, Vector3 forward)
	{
		data = new Data
		{
			referenceName = referenceName,
			position = position,
			forward = forward
		};
	}

	protected override BuilderImplementation<Data> instantiateBuilderImplementation()
	{
		return new BlockBuilderImplementation();
	}
}
