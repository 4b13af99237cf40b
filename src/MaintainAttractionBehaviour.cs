/*
 * Sends a mechanic through an attraction exit gate to the exit's repair box, runs the maintenance
 * there, then walks back out and closes the gate. Initialize fills the data context with the
 * values the tree's actions read by key. It also keeps the repair box, which the mechanic's open
 * and close animation events then drive. Those handlers are detached when the behaviour changes
 * away.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class MaintainAttractionBehaviour : ExecuteJobBehaviour
{
	private AttractionRepairBox attractionRepairBox;

	protected override BehaviourTree.Node setupTree()
	{
		// The mechanic walks to the repair spot and is then teleported onto it, so its final
		// placement matches the box's repair transform.
		return new BehaviourTree.Sequence(new BehaviourTree.Node[9]
		{
			new FindBlockPathAction("exitPosition", "path", true),
			new FollowBlockPathAction("path"),
			new OpenAttractionGateAction("exit"),
			new WalkToPositionAction("repairPosition", 0.025f, false),
			new TeleportToPositionAction("repairPosition", true),
			new RotateToQuaternionAction("repairRotation"),
			new MaintainAttractionAction("attraction"),
			new WalkToPositionAction("exitOutsidePosition", 0.025f, false),
			new CloseAttractionGateAction("exit")
		});
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		// Skipped on a multiplayer load, where the data context is not rebuilt and
		// attractionRepairBox stays unset.
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			Exit attractionExitForRepair = ((MaintainAttractionJob)job).getAttractionExitForRepair();
			attractionRepairBox = attractionExitForRepair.attractionRepairBox;
			dataContext.set("exit", attractionExitForRepair);
			dataContext.set("exitPosition", attractionExitForRepair.centerPosition);
			// This point lies 0.55 units past the exit center along its path direction: a center
			// of (4,0,2) with direction (0,0,1) gives (4,0,2.55).
			dataContext.set("exitOutsidePosition", attractionExitForRepair.centerPosition + attractionExitForRepair.getPathDirection() * 0.55f);
			dataContext.set("repairPosition", attractionRepairBox.repairPosition.transform.position);
			dataContext.set("repairRotation", attractionRepairBox.repairPosition.transform.rotation);
			dataContext.set("attraction", ((MaintainAttractionJob)job).attraction);
		}
		(person as Mechanic).OnAttractionRepairBoxOpenAnimationEvent += OnAttractionRepairBoxOpen;
		(person as Mechanic).OnAttractionRepairBoxCloseAnimationEvent += OnAttractionRepairBoxClose;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		(person as Mechanic).OnAttractionRepairBoxOpenAnimationEvent -= OnAttractionRepairBoxOpen;
		(person as Mechanic).OnAttractionRepairBoxCloseAnimationEvent -= OnAttractionRepairBoxClose;
	}

	private void OnAttractionRepairBoxOpen()
	{
		// Does nothing when no box was stored, as after a multiplayer load.
		attractionRepairBox?.open();
	}

	private void OnAttractionRepairBoxClose()
	{
		attractionRepairBox?.close();
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[1]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToAttraction)
		};
		return status;
	}

	private void panToAttraction()
	{
		// Re-reads the exit from the job on every press.
		Vector3 centerPosition = ((MaintainAttractionJob)job).getAttractionExitForRepair().centerPosition;
		gameController.cameraController.panTo(centerPosition, false);
	}

	public override bool canUseBakedAnimations()
	{
		return false;
	}

	public override string getDescription()
	{
		return I18N.GetString("Maintaining {0}", ((MaintainAttractionJob)job).attraction.getCustomizedColorizedName());
	}
}
