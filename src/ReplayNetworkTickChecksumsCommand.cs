/*
 * Carries a set of tick checksums as an online-only command. run does nothing, and the checksums
 * are exposed through a property with a private setter.
 */
using UnityEngine;

[System.Serializable]
internal class ReplayNetworkTickChecksumsCommand : ConnectionCommand
{
	[SerializeField]
	public Checksums checksums { get; private set; }

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public ReplayNetworkTickChecksumsCommand()
	{
	}

	public ReplayNetworkTickChecksumsCommand(Checksums checksums)
	{
		this.checksums = checksums;
	}

	public override void run()
	{
	}
}
