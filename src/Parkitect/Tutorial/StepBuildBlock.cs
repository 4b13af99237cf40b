/*
 * Tutorial step that limits building to the single tile (x, z) and pans the camera there. It
 * finishes once a block of type T occupies that tile at height y. When the step ends, it can lock
 * that block against destruction, and it always lifts the build limit.
 */
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepBuildBlock<T> : TutorialStep where T : Block
{
	private int x;

	private float y;

	private int z;

	private bool indestructible;

	public StepBuildBlock(int x, float y, int z, bool indestructible = false)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.indestructible = indestructible;
	}

	public override void onStart()
	{
		base.onStart();
		GameController.Instance.park.addLimitedBuildArea(x, z, x, z);
		// Adding 0.5 on x and z aims the camera at the tile's center rather than its corner.
		GameController.Instance.cameraController.panTo(new Vector3((float)x + 0.5f, y, (float)z + 0.5f));
	}

	public override void onFinish()
	{
		base.onFinish();
		if (indestructible)
		{
			T block = GameController.Instance.park.blockData.getBlock(x, y, z) as T;
			// Casting to UnityEngine.Object makes this null test use Unity's comparison, which
			// also treats destroyed objects as null.
			if ((UnityEngine.Object)block != null)
			{
				block.setCanBeDestroyedByPlayer(canBeDestructedByPlayer: false);
			}
		}
		GameController.Instance.park.removeLimitedBuildArea(x, z, x, z);
	}

	public override bool isFinished()
	{
		// This is re-evaluated on each call, so removing the block before the step moves on makes
		// it unfinished again.
		return base.isFinished() && GameController.Instance.park.blockData.getBlock(x, y, z) is T;
	}
}
