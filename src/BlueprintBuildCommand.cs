/*
 * Serializable command carrying raw blueprint bytes, a target position, a facing and load options.
 * Its builder implementation is a new BlueprintBuilderImplementation, which rebuilds the objects
 * from those bytes, so the command needs no file path.
 */
using UnityEngine;

[System.Serializable]
public class BlueprintBuildCommand : AbstractBuildCommand<BlueprintBuildCommand.Data>
{
	[System.Serializable]
	[CommandData]
	public struct Data
	{
		public byte[] blueprintData;

		public Vector3 position;

		public Vector3 forward;

		public LoadOptions LoadOptions;
	}

	public BlueprintBuildCommand()
	{
	}

	public BlueprintBuildCommand(byte[] blueprintData, Vector3 position, Vector3 forward, LoadOptions loadOptions)
	{
		data = new Data
		{
			blueprintData = blueprintData,
			position = position,
			forward = forward,
			LoadOptions = loadOptions
		};
	}

	protected override BuilderImplementation<Data> instantiateBuilderImplementation()
	{
		return new BlueprintBuilderImplementation();
	}
}
