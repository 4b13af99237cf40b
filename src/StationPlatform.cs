/*
 * A station tile of a tracked ride that links clicks, selection and station lookup to its Station
 * track segment. It registers in the park's visibility grid as a solid opaque block when it is
 * neither a preview nor unserializable, and leaves the grid on kill under the same conditions.
 * When decorators are spawned it rebuilds handrails on the left and right sides wherever there is
 * no connected neighbouring block, then reapplies the segment's custom colors and refreshes mouse
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationPlatform : AttractionPlatform, IVisibilityGridEntry
{
	public bool allowInlineEntranceExitPlacement;

	protected List<GameObject> handrails = new List<GameObject>();

	public Station trackSegment { get; set; }

	public VisibilityGridEntryData visibilityGridData { get; set; }

	public override void Initialize()
	{
		base.Initialize();
		if (!isPreview && canBeSerialized())
		{
			gameController.park.visibilityGrid.add(this);
		}
	}

	protected override void onKill()
	{
		base.onKill();
		// hasBeenInitialized keeps a tile that was never added to the grid from being removed from
		// it.
		if (!isPreview && hasBeenInitialized && canBeSerialized())
		{
			gameController.park.visibilityGrid.remove(this);
		}
	}

	public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
	{
		if (trackSegment == null)
		{
			return null;
		}
		return trackSegment.getRootObject(selectionType);
	}

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		spawnHandrails();
	}

	private void spawnHandrails()
	{
		// Destroys earlier handrails first, so respawning decorators does not pile them up.
		foreach (GameObject handrail in handrails)
		{
			DestroyPart(handrail);
		}
		handrails.Clear();
		spawnHandrail(base.transform.right);
		spawnHandrail(-base.transform.right);
		// Colors are reapplied after spawning, so new handrails take the segment's colors.
		CustomColors component = trackSegment.GetComponent<CustomColors>();
		if (component != null)
		{
			component.apply();
		}
		MouseCollisions.Instance.addColliders(this);
	}

	private void spawnHandrail(Vector3 direction)
	{
		if (!(trackSegment.track.TrackedRide.meshGenerator.stationHandRailGO == null))
		{
			Block block = blockData.getBlock(base.transform.position + direction);
			// A handrail goes only on a side that is empty or holds a block this platform is not
			// connected to.
			if (block == null || !isConnectedTo(block))
			{
				GameObject item = Object.Instantiate(trackSegment.track.TrackedRide.meshGenerator.stationHandRailGO);
				item.transform.parent = base.transform;
				// Placed at the mesh generator's offset from the centre, raised to the platform's
				// top surface, facing inward.
				item.transform.position = centerPosition + direction * trackSegment.track.TrackedRide.meshGenerator.stationHandrailOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
				item.transform.forward = -direction;
				handrails.Add(item);
				MouseCollisions.Instance.addColliders(this);
			}
		}
	}

	public override StationController getStationController()
	{
		return trackSegment.stationController;
	}

	public override void onContextClick(bool isInBuildingTool)
	{
		trackSegment.onContextClick(isInBuildingTool);
	}

	public VoxelizeInstruction getVoxelizeInstruction()
	{
		return new VoxelizeInstruction
		{
			flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
			localToWorldMatrix = logicTransform.localToWorldMatrix,
			precalculated = new VisibilityGridCell[4]
			{
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.25f, -0.25f, 0.25f)),
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.25f, -0.25f, 0.75f)),
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.75f, -0.25f, 0.25f)),
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.75f, -0.25f, 0.75f))
			}
		};
	}

	public VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(0f, "entranceExit", 1f);
	}

	public uint getVisibilityGridOctreeID()
	{
		return objectID;
	}

	public BuildableObject getBuildableObject()
	{
		return this;
	}
}
