/// <summary>
/// Stores its effect entry; initialize adds nothing to the base setup.
/// </summary>
public class EffectBoxEffectEditorPanel : AbstractEditorPanel
{
	private EffectEntry effectEntry;

	public void setEffectEntry(EffectEntry effectEntry)
	{
		this.effectEntry = effectEntry;
	}

	public override void initialize()
	{
		base.initialize();
	}
}
