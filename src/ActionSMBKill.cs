/// <summary>
/// Queued action that calls Kill on the stored SerializedMonoBehaviour when present, then clears
/// it.
/// </summary>
public class ActionSMBKill : IQueuedAction
{
	public SerializedMonoBehaviour smb;

	public void trigger()
	{
		if (smb != null)
		{
			smb.Kill();
		}
		smb = null;
	}

	public void set(SerializedMonoBehaviour smb)
	{
		this.smb = smb;
	}
}
