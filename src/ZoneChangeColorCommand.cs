/*
 * Sets the colour of the zone at a stored index in the park's zone list. An index outside the list
 * is skipped with a warning. The command triggers on send, and it uses the zone index as its
 * context ID.
 */
using UnityEngine;

public class ZoneChangeColorCommand : OrderedBufferedCommand
{
	[SerializeField]
	private int zoneIndex;

	[SerializeField]
	private Color color;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override uint getContextId()
	{
		// The context is the zone index cast to uint, e.g. zone 3 gives context 3.
		return (uint)this.zoneIndex;
	}

	public ZoneChangeColorCommand()
	{
	}

	public ZoneChangeColorCommand(int zoneIndex, Color color)
	{
		this.zoneIndex = zoneIndex;
		this.color = color;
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
			Debug.LogWarning("Skipping change color zone index " + this.zoneIndex + " as zone at index could not be found");
			return;
		}
		zone.Color = this.color;
	}
}
