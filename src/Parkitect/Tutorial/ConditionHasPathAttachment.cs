/*
 * Tutorial condition that is met once the path at a fixed block position has an attachment of type
 * T.
 */
namespace Parkitect.Tutorial
{
	public class ConditionHasPathAttachment<T> : TutorialCondition where T : PathAttachment
	{
		int x;
		float y;
		int z;
		
		public ConditionHasPathAttachment(int x, float y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public bool isFinished()
		{
			Block block = GameController.Instance.park.blockData.getBlock(x, y, z);
			Path path = block as Path;
			
			// A missing block or a non-path block also counts as finished.
			if (path == null)
			{
				return true;
			}
			
			foreach (PathAttachment attachment in path.getPathAttachments())
			{
				if (attachment is T)
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
