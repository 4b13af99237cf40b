/*
 * Makes a mechanic repair the vandalized attachments on the path it stands on, one at a time, and
 * return to roaming when none is left. tick walks to the chosen attachment, starts the repair
 * animation with a fix event set at 0.5, and waits in REPAIRING. onAnimationEvent performs the
 * repair and clears the target, so a later tick picks another. calculateInterest and
 * onReachNewBlock let roaming steer mechanics onto such paths and switch into this behaviour.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class RepairVandalizedPathAttachmentBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
	private enum State
	{
		NONE,
		REPAIRING
	}

	[SerializedReference]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private PathAttachment nextAttachmentToFix;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private State state;

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (state == State.REPAIRING)
		{
			if (isWaitingForAnimation())
			{
				return;
			}
			state = State.NONE;
		}
		// Picks a new target only when the previous one was repaired, cleared or destroyed, and
		// only while standing on a Path block.
		if (!SerializedMonoBehaviour.exists(nextAttachmentToFix) && person.currentBlock is Path)
		{
			Path current = (Path)person.currentBlock;
			nextAttachmentToFix = current.getVandalizedAttachment();
		}
		if (SerializedMonoBehaviour.exists(nextAttachmentToFix))
		{
			// Returns each tick until the mechanic is within 0.3 units of the attachment on the
			// current block.
			if (!person.walkedToOnCurrentBlock(nextAttachmentToFix.logicTransform.position, 0.3f))
			{
				return;
			}
			person.setAnimationSpeedFromWalkingSpeed(0f);
			ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Mechanic.animationRepairingPathAttachment);
			waitForAnimation(Mechanic.animationRepairingPathAttachment, 1f);
			setAnimationEvent(Mechanic.animationRepairingPathAttachmentOnFixEvent, 0.5f);
			state = State.REPAIRING;
		}
		else
		{
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
	}

	protected override void onAnimationEvent(int animationEventHash)
	{
		base.onAnimationEvent(animationEventHash);
		if (animationEventHash == Mechanic.animationRepairingPathAttachmentOnFixEvent && SerializedMonoBehaviour.exists(nextAttachmentToFix))
		{
			ExecuteOnMainThread.add<ActionRepairPathAttachment>().set(nextAttachmentToFix);
			Mechanic mechanic = person as Mechanic;
			if (SerializedMonoBehaviour.exists(mechanic))
			{
				mechanic.raisePathAttachmentsRepaired();
			}
			// Clearing the target makes the first tick after the animation look for another
			// vandalized attachment on the same path.
			nextAttachmentToFix = null;
		}
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			state = State.NONE;
		}
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		nextAttachmentToFix = null;
	}

	public float calculateInterest(Block block, Person person)
	{
		// Scores 1 only for a Path with an existing vandalized attachment and a mechanic with
		// taskRepairVandalism set; everything else scores 0.
		if (!(block is Path) || !(person as Mechanic).taskRepairVandalism)
		{
			return 0f;
		}
		if (SerializedMonoBehaviour.exists(((Path)block).getVandalizedAttachment()))
		{
			return 1f;
		}
		return 0f;
	}

	public bool enforceTriggerOnReachNewBlock(Person person)
	{
		return false;
	}

	public void onReachNewBlock(Person person)
	{
		if (person.currentBlock is Path && (person as Mechanic).taskRepairVandalism && SerializedMonoBehaviour.exists(((Path)person.currentBlock).getVandalizedAttachment()))
		{
			person.instantlyChangeBehaviour<RepairVandalizedPathAttachmentBehaviour>();
		}
	}

	public override string getDescription()
	{
		return I18N.GetString("Repairing");
	}
}
