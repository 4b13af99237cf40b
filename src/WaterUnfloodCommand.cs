/*
 * Removes water at a stored position by handing it to WaterFlooding.unflood when run.
 */
using UnityEngine;

public class WaterUnfloodCommand : AbstractBaseBuildCommand
{
	[SerializeField]
	private Vector3 position;

	public WaterUnfloodCommand()
	{
	}

	public WaterUnfloodCommand(Vector3 position)
	{
		this.position = position;
	}

	public override void run()
	{
		WaterFlooding.unflood(this.position);
	}
}
