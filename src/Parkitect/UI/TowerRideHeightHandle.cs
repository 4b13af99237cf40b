/*
 * Connects a tower ride to the generic height handle: position, current height, limits and step
 * size all come from the ride. setTowerRide must come first, since every override dereferences
 * towerRide.
 */
using UnityEngine;

namespace Parkitect.UI    {

/// <summary>
/// Allows adjusting the height of tower rides
/// </summary>
public class TowerRideHeightHandle : AbstractHeightHandle
{
	private TowerRide towerRide;

	public void setTowerRide(TowerRide towerRide)
	{
		this.towerRide = towerRide;
		updatePosition();
	}

	protected override Vector3 getBasePosition()
	{
		return towerRide.transform.position;
	}

	protected override float getStepSize()
	{
		return towerRide.getHeightStepSize();
	}

	protected override float getHeight()
	{
		return towerRide.getVisualHeight();
	}

	protected override float getMinHeight()
	{
		return towerRide.getMinHeight();
	}

	protected override float getMaxHeight()
	{
		return towerRide.getMaxHeight();
	}

	protected override void setHeight(float height)
	{
		// A height blocked by lack of space only shows an error, and nothing changes.
		if ((!towerRide.canChangeTowerHeightTo(height)))
		{
			ErrorMessageController.showErrorMessage(I18N.GetString("There's not enough space for raising this tower any higher."));
			return;
		}
		
		// Applied through the command controller instead of setting the height directly.
		CommandController.Instance.addCommand<AttractionChangeTowerRideHeightCommand>(new AttractionChangeTowerRideHeightCommand(towerRide, height));
	}
}

}
