/*
 * Sends a mechanic through an attraction exit gate to the exit's repair box, runs the repair
 * there, then walks back out and closes the gate. Initialize fills the data context that the
 * tree's actions read by key. It also keeps the repair box, which the mechanic's grabbed animation
 * event animates. That handler is detached when the behaviour changes away.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class RepairAttractionBehaviour : ExecuteJobBehaviour
{
	private AttractionRepairBox attractionRepairBox;

	protected override BehaviourTree.Node setupTree()
	{
		// The teleport after the walk snaps the mechanic exactly onto the repair transform.
		return new BehaviourTree.Sequence(new BehaviourTree.Node[9]
		{
			new FindBlockPathAction("exitPosition", "path", true),
			new FollowBlockPathAction("path"),
			new OpenAttractionGateAction("exit"),
			new WalkToPositionAction("repairPosition", 0.025f, false),
			new TeleportToPositionAction("repairPosition", true),
			new RotateToQuaternionAction("repairRotation"),
			new RepairAttractionAction("attraction"),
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
			Exit attractionExitForRepair = ((RepairAttractionJob)job).getAttractionExitForRepair();
			attractionRepairBox = attractionExitForRepair.attractionRepairBox;
			dataContext.set("exit", attractionExitForRepair);
			dataContext.set("exitPosition", attractionExitForRepair.centerPosition);
			// This point lies 0.55 units past the exit center along its path direction: a center
			// of (4,0,2) with direction (0,0,1) gives (4,0,2.55).
			dataContext.set("exitOutsidePosition", attractionExitForRepair.centerPosition + attractionExitForRepair.getPathDirection() * 0.55f);
			dataContext.set("repairPosition", attractionRepairBox.repairPosition.transform.position);
			dataContext.set("repairRotation", attractionRepairBox.repairPosition.transform.rotation);
			dataContext.set("attraction", ((RepairAttractionJob)job).attraction);
		}
		(person as Mechanic).OnAttractionRepairBoxGrabbedAnimationEvent += OnAttractionRepairBoxGrabbed;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		(person as Mechanic).OnAttractionRepairBoxGrabbedAnimationEvent -= OnAttractionRepairBoxGrabbed;
	}

	private void OnAttractionRepairBoxGrabbed()
	{
		// Does nothing when no box was stored.
		attractionRepairBox?.animateRepair();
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
		// Falls back to the job's exit box when the field is unset, so the pan button still works
		// after a multiplayer load.
		AttractionRepairBox repairBox = attractionRepairBox != null ? attractionRepairBox : ((RepairAttractionJob)job).getAttractionExitForRepair().attractionRepairBox;
		Vector3 position = repairBox.transform.position;
		gameController.cameraController.panTo(position, false);
	}

	public override bool canUseBakedAnimations()
	{
		return false;
	}

	public override string getDescription()
	{
		return I18N.GetString("Repairing {0}", ((RepairAttractionJob)job).attraction.getCustomizedColorizedName());
	}
}
