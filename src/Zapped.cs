
/// <summary>
/// Runs the inherited Burned start, then makes the person think a translated "Ouch!".
/// </summary>
public class Zapped : Burned
{
	public override void eventFixedStart()
	{
		base.eventFixedStart();
		person.think(new Thought(I18N.GetString("Ouch!")));
	}
}
