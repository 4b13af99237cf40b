/*
 * Tutorial precondition that limits building to a rectangle of the park on setup, and removes that
 * same rectangle on remove.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionLimitBuildArea : TutorialPrecondition
	{
		private int fromX, fromZ;
		private int toX, toZ;

		/// <summary>
		/// Single-cell form: (3, 7) becomes the area from (3, 7) to (3, 7).
		/// </summary>
		public PreconditionLimitBuildArea(int x, int z) : this(x, z, x, z)
		{
		}
		
		public PreconditionLimitBuildArea(int fromX, int fromZ, int toX, int toZ)
		{
			this.fromX = fromX;
			this.fromZ = fromZ;
			this.toX = toX;
			this.toZ = toZ;
		}
		
		public void setup()
		{
			GameController.Instance.park.addLimitedBuildArea(fromX, fromZ, toX, toZ);
		}

		public void remove()
		{
			GameController.Instance.park.removeLimitedBuildArea(fromX, fromZ, toX, toZ);
		}
	}
}
