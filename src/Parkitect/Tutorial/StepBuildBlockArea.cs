/*
 * Tutorial step that requires every tile in one or more rectangles to hold a block of type T.
 * While the step is active, building is limited to those rectangles. Areas are added by chaining
 * addArea before the step starts; onStart and onFinish add and remove one build limit per stored
 * area.
 */
using System.Collections.Generic;

namespace Parkitect.Tutorial;

public class StepBuildBlockArea<T> : TutorialStep where T : Block
{
	private struct BlockArea
	{
		public int fromX;

		public int toX;

		public int fromZ;

		public int toZ;

		public float y;
	}

	/// <summary>
	/// Each entry is an inclusive tile rectangle plus the height at which its blocks are looked up.
	/// </summary>
	private List<BlockArea> areas = new List<BlockArea>();

	public override void onStart()
	{
		base.onStart();
		foreach (BlockArea area in areas)
		{
			GameController.Instance.park.addLimitedBuildArea(area.fromX, area.fromZ, area.toX, area.toZ);
		}
	}

	public override void onFinish()
	{
		base.onFinish();
		foreach (BlockArea area in areas)
		{
			GameController.Instance.park.removeLimitedBuildArea(area.fromX, area.fromZ, area.toX, area.toZ);
		}
	}

	public override bool isFinished()
	{
		foreach (BlockArea area in areas)
		{
			// Both bounds are inclusive. An area from (1,1) to (2,3) checks 2 × 3 = 6 tiles, and
			// the first tile without T ends the check with false.
			for (int i = area.fromX; i <= area.toX; i++)
			{
				for (int j = area.fromZ; j <= area.toZ; j++)
				{
					if (!(GameController.Instance.park.blockData.getBlock(i, area.y, j) is T))
					{
						return false;
					}
				}
			}
		}
		// With no areas added, the result depends only on the base conditions.
		return base.isFinished();
	}

	public StepBuildBlockArea<T> addArea(int fromX, int fromZ, int toX, int toZ, float y)
	{
		// minMax is applied to each pair before storing because the inclusive loops in isFinished
		// test nothing when a from value exceeds its to value.
		MathUtility.minMax(ref fromX, ref toX);
		MathUtility.minMax(ref fromZ, ref toZ);
		BlockArea item = new BlockArea
		{
			fromX = fromX,
			fromZ = fromZ,
			toX = toX,
			toZ = toZ,
			y = y
		};
		areas.Add(item);
		// Returning this lets several areas be chained onto one construction expression.
		return this;
	}
}
