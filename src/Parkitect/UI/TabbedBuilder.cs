/*
 * A Builder that turns off canEscapeOut and attaches a TabbedBuilderHelper during Awake.
 */
namespace Parkitect.UI
{
	public abstract class TabbedBuilder : Builder
	{
		protected override void Awake()
		{
			base.Awake();
			this.canEscapeOut = false;
			base.gameObject.AddComponent<TabbedBuilderHelper>();
		}
	}
}
