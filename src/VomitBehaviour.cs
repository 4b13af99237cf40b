/*
 * Makes a nauseous guest vomit, either into an empty trash bin on the current path or on the spot
 * if the bin is gone. onReachNewBlock picks the bin and switches in. tick walks to the bin and
 * calls playVomit once. playVomit starts one of two animations, each with an event at its
 * midpoint. That event queues ActionVomit with the bin. When the animation ends, the guest's mouth
 * is unlocked and the guest roams.
 */
using UnityEngine;
using UnityEngine.Events;

public class VomitBehaviour : PersonBehaviour, OnReachNewBlockListener {
	[SerializedReference, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private TrashBin trashBin;
	
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool puked;
	
	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
		base.Initialize(isDeserialized, serializationContext);
		if(!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
			puked = false;
		}
	}

	private void playVomit() {
		puked = true;
		person.velocity = Vector3.zero;
		person.setAnimationSpeedFromWalkingSpeed(0);

		// The violent variant plays only when Range returns 0; both variants set the same 0.5
		// event point.
		if (RandomGenerator.Instance().Range(0, 15) == 0) {
			// violent version
			ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Guest.animationVomitViolent);
				
			// play sound
			if (person.isVisible) {
				ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(person.voiceContainer.barfLong, person.ownTransform, false);
			}
				
			// The violent variant registers a different event hash, which onAnimationEvent also
			// handles to queue the ActionVomit.
			person.think(new Thought(I18N.GetString("Bleuuuurghhhh..."), Thought.Emotion.SICK, null));

			waitForAnimation(Guest.animationVomitViolent, 1);
			setAnimationEvent(Guest.animationEventVomitViolentOnVomit, 0.5f);

		} else {
			// standard version
			ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Guest.animationVomit);
			
			// play sound
			if (person.isVisible) {
				ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(person.voiceContainer.barf, person.ownTransform, false);
			}
			
			waitForAnimation(Guest.animationVomit, 1);
			setAnimationEvent(Guest.animationEventVomitOnVomit, 0.5f);
		}

		// do gear down nausea
		ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamNausea, 0);
	}

	public override void tick(float deltaTime) {
		base.tick(deltaTime);

		if (!puked) {
			// A bin that disappears on the way leads to vomiting where the guest stands.
			if (!trashBin.exists()) {
				playVomit();
			} else {
				if (!person.walkedToOnCurrentBlock(trashBin.logicTransform.position, 0.4f)) {
					return;
				}
				
				playVomit();
			}
		}
		
		if (isWaitingForAnimation())
			return;
		
		// Also unlocked in onChangeAwayFromThisBehaviour, so it happens however the behaviour
		// ends.
		person.unlockMouth();
		person.changeToRoamingBehaviour();
	}

	protected override void onAnimationEvent(int animationEventHash) {
		base.onAnimationEvent(animationEventHash);
		
		if (animationEventHash == Guest.animationEventVomitOnVomit || animationEventHash == Guest.animationEventVomitViolentOnVomit) {
			// The queued action is skipped when the guest is on no existing block.
			if(!person.currentBlock.exists())
				return;
			// trashBin can be null here when it vanished before playVomit.
			ExecuteOnMainThread.add<ActionVomit>().set(person, trashBin);
		}
	}

	public override bool canPoseArms() {
		return false;
	}

	public override void onChangeAwayFromThisBehaviour() {
		base.onChangeAwayFromThisBehaviour();
		person.unlockMouth();
		trashBin = null;
	}

	public void onReachNewBlock(Person person) {
		// Needs nausea above 0.66, a 75% roll and a guest inside the park; the cast assumes a
		// Guest.
		if (person.Nausea > 0.66f && RandomGenerator.Instance().value < 0.75f && (person as Guest).visitingState == Guest.VisitingState.IN_PARK) {
			Path currentPath = person.currentBlock as Path;
			if (!currentPath.exists())
				return;

			// Stored in the field that tick later walks to; without an empty bin, this block
			// triggers no vomiting.
			trashBin = currentPath.getEmptyTrashBin();
			if (!trashBin.exists())
				return;

			person.instantlyChangeBehaviour<VomitBehaviour>();
		}
	}

	public override bool canUseBakedAnimations() {
		return false;
	}

	public override string getDescription() {
		return I18N.GetString("Puking");
	}
}
