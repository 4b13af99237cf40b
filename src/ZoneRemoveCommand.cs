/*
 * Removes the zone at a stored index in the park's zone list by calling the zone's own remove. An
 * index outside the list is skipped with a warning.
 */
using UnityEngine;

public class ZoneRemoveCommand : OrderedCommand
{
	[SerializeField]
	private int zoneIndex;

	public ZoneRemoveCommand()
	{
	}

	public ZoneRemoveCommand(int zoneIndex)
	{
		this.zoneIndex = zoneIndex;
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
			Debug.LogWarning("Skipping removing zone index " + this.zoneIndex + " as zone at index could not be found");
			return;
		}
		zone.remove();
	}
}
