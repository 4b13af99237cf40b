/*
 * A serializable command holding the prefab reference name, position and forward direction of a
 * boat ride. When executed, it hands that data to a BoatRideBuilderImplementation.
 */
using System;
using UnityEngine;

[Serializable]
public class BoatRideBuildCommand : AbstractBuildCommand<BoatRideBuildCommand.Data>
{
	/// <summary>
	/// Leaves data at its default values.
	/// </summary>
	public BoatRideBuildCommand()
	{
	}

	public BoatRideBuildCommand(string referenceName, Vector3 position, Vector3 forward)
	{
		data = new Data
		{
			referenceName = referenceName,
			position = position,
			forward = forward
		};
	}

	protected override BuilderImplementation<BoatRideBuildCommand.Data> instantiateBuilderImplementation()
	{
		return new BoatRideBuilderImplementation();
	}

	[Serializable]
	[CommandData]
	public struct Data
	{
		public string referenceName;
		public Vector3 position;
		public Vector3 forward;
	}
}
