/// <summary>
/// Adapts an IMod to AbstractMod by forwarding name, description, identifier, enable, disable and
/// settings to it, and reports a fixed version number "1.0".
/// </summary>
public sealed class LegacyCodeMod : AbstractMod
{
	private IMod mod;

	public LegacyCodeMod(IMod mod)
	{
		this.mod = mod;
	}

	public override string getName()
	{
		return mod.Name;
	}

	public override string getDescription()
	{
		return mod.Description;
	}

	public override string getVersionNumber()
	{
		return "1.0";
	}

	public override string getIdentifier()
	{
		return mod.Identifier;
	}

	public override void onEnabled()
	{
		mod.onEnabled();
	}

	public override void onDisabled()
	{
		mod.onDisabled();
	}

	internal override IModSettings getModSettings()
	{
		return mod as IModSettings;
	}
}
