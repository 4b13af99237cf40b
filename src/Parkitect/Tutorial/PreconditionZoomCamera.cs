/*
 * Tutorial precondition that sets the camera zoom to a fixed percentage on setup, passing false
 * where pan and rotate pass true. Remove does nothing.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionZoomCamera : TutorialPrecondition
	{
		private float zoomPercentage;
		
		public PreconditionZoomCamera(float zoomPercentage)
		{
			this.zoomPercentage = zoomPercentage;
		}
		
		public void setup()
		{
			GameController.Instance.cameraController.setZoomPercentage(zoomPercentage, false);
		}

		public void remove()
		{
		}
	}
}
