/*
 * A BuilderBase with the same Awake setup as TabbedBuilder that also removes itself from the game
 * controller's mouse tools whenever it is disabled.
 */
namespace Parkitect.UI
{
	public abstract class TabbedBuilderBase : BuilderBase
	{
		protected override void Awake()
		{
			base.Awake();
			this.canEscapeOut = false;
			base.gameObject.AddComponent<TabbedBuilderHelper>();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			this.gameController.removeMouseTool(this);
		}
	}
}
