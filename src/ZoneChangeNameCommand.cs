/*
 * Renames the zone at a stored index in the park's zone list. An index outside the list is skipped
 * with a warning that names the intended new name. The command triggers on send, and it uses the
 * zone index as its context ID.
 */
using UnityEngine;

public class ZoneChangeNameCommand : OrderedBufferedCommand
{
	[SerializeField]
	private int zoneIndex;

	[SerializeField]
	private string name;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override uint getContextId()
	{
		// The context is the zone index cast to uint, so commands for the same zone share a
		// context.
		return (uint)this.zoneIndex;
	}

	public ZoneChangeNameCommand()
	{
	}

	public ZoneChangeNameCommand(int zoneIndex, string name)
	{
		this.zoneIndex = zoneIndex;
		this.name = name;
	}

	public override void run()
	{
		Zone zone = null;
		if (this.zoneIndex >= 0 && GameController.Instance.park.getZones().Count > this.zoneIndex)
		{
			zone = GameController.Instance.park.getZones()[this.zoneIndex];
		}
		if (zone == null)
		{
			Debug.LogWarning(string.Concat(new object[]
			{
				"Skipping renaming zone index ",
				this.zoneIndex,
				" to '",
				this.name,
				"' as zone at index could not be found"
			}));
			return;
		}
		zone.Name = this.name;
	}
}
