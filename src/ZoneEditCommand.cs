/*
 * Adds or removes a zone over the inclusive rectangle of land patches from (fromX, fromZ) to (toX,
 * toZ); patches the terrain lookup returns null for are skipped. When placing where the index
 * matches no zone, a new zone is made with a random saturated colour and the first free numbered
 * name. That zone is added to the park after its patches are marked. Removing where no zone
 * matches clears every zone from each patch in the range.
 */
using System.Linq;
using UnityEngine;

public class ZoneEditCommand : OrderedCommand
{
	[SerializeField]
	private bool placeZone;

	[SerializeField]
	private int fromX;

	[SerializeField]
	private int toX;

	[SerializeField]
	private int fromZ;

	[SerializeField]
	private int toZ;

	[SerializeField]
	private int editingZoneIndex;

	public ZoneEditCommand()
	{
	}

	public ZoneEditCommand(bool placeZone, int fromX, int toX, int fromZ, int toZ, int editingZoneIndex)
	{
		this.placeZone = placeZone;
		this.fromX = fromX;
		this.toX = toX;
		this.fromZ = fromZ;
		this.toZ = toZ;
		this.editingZoneIndex = editingZoneIndex;
	}

	public override void run()
	{
		bool isNewZone = false;
		Zone zone = null;
		if (this.editingZoneIndex >= 0 && GameController.Instance.park.getZones().Count > this.editingZoneIndex)
		{
			zone = GameController.Instance.park.getZones()[this.editingZoneIndex];
		}
		if (zone == null && this.placeZone)
		{
			zone = new Zone();
			zone.Color = Utility.RandomSaturatedColor(RandomGenerator.Instance());
			int i = 1;
			// Counts up from 1 until the formatted name matches no existing zone; with #1 and #2
			// taken, it settles on 3.
			do
			{
				zone.Name = I18N.GetString("Zone #{0}", new object[]
				{
					i++
				});
			}
			while (GameController.Instance.park.getZones().Any((Zone z) => z.Name == zone.Name));
			isNewZone = true;
		}
		// Both bounds are inclusive: fromX=toX=5 still covers one column.
		for (int j = this.fromX; j <= this.toX; j++)
		{
			for (int k = this.fromZ; k <= this.toZ; k++)
			{
				LandPatch terrain = GameController.Instance.park.getTerrain(j, k);
				if (terrain != null)
				{
					if (this.placeZone)
					{
						terrain.addZone(zone);
					}
					else if (zone != null)
					{
						terrain.removeZone(zone);
					}
					else
					{
						terrain.removeZones();
					}
				}
			}
		}
		// A new zone joins the park after its patches are set. Edits to existing zones, and
		// removals, only raise the zones-changed notification.
		if (isNewZone)
		{
			GameController.Instance.park.addZone(zone);
			return;
		}
		GameController.Instance.park.triggerOnZonesChanged();
	}
}
