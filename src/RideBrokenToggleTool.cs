/*
 * Debug pipette tool that picks only attractions and flips their breakdown state: a broken ride is
 * repaired, a working one gets a random breakdown.
 */
using UnityEngine;

public class RideBrokenToggleTool : ObjectPipetteTool
{
	public override void onMouseToolEnable()
	{
		base.onMouseToolEnable();
		OnObjectSelected += onObjectSelected;
	}

	protected override bool isPickableObject(BuildableObject buildableObject)
	{
		return buildableObject is Attraction;
	}

	private void onObjectSelected(BuildableObject buildableObject)
	{
		// The cast holds because isPickableObject lets only Attraction through.
		Attraction attraction = (Attraction)buildableObject;
		if (attraction.isBroken())
		{
			attraction.debugRepair();
		}
		else
		{
			attraction.debugTriggerRandomBreakdown();
		}
	}
}
