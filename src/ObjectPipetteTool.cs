/*
 * Maps a clicked attraction platform or entrance/exit to its attraction, and limits picking to
 * available deco, path attachments, shops, utility buildings and flat rides.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ObjectPipetteTool : AbstractPipetteTool
{
	protected override BuildableObject getBuildableObjectBelowMouse()
	{
		var result = base.getBuildableObjectBelowMouse();

		// Parts of an attraction resolve to the attraction itself, so the whole ride is picked.
		if (result is AttractionPlatform platform) return platform.attraction;
		if (result is EntranceExit exit) return exit.attraction;
		return result;
	}

	protected override bool isPickableObject(BuildableObject buildableObject)
	{
		return (buildableObject is Deco ||
		        buildableObject is PathAttachment ||
		        buildableObject is Shop ||
		        buildableObject is UtilityBuilding ||
		        buildableObject is FlatRide)
		       && buildableObject.isAvailable();
	}
}
