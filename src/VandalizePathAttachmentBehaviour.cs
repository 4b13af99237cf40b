/*
 * Lets an unhappy or vandal guest walk to a path attachment and smash it. onReachNewBlock rolls a
 * chance from happiness, grumpiness and time since the last security patrol, and switches in only
 * when the path offers something to vandalize. tick walks to the chosen attachment, starts the
 * smash animation and enters SMASHING. Halfway through the animation, the event looks for a nearby
 * idle security employee, queues the smash and clears the target. The next tick then picks another
 * attachment or returns to roaming. Animator work is queued through ExecuteOnMainThread.
 */
using UnityEngine;
using UnityEngine.Events;

public class VandalizePathAttachmentBehaviour : PersonBehaviour, OnReachNewBlockListener {
	private enum State {
		WALK_TO_OBJECT, SMASHING
	}
	
	/// <summary>
	/// State, target and countdown are kept only in multiplayer data; onChangeToThisBehaviour
	/// resets state and countdown otherwise.
	/// </summary>
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private State state;
	
	[SerializedReference, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private PathAttachment nextAttachmentToVandalize;
	
	/// <summary>
	/// Set when security is nearby at the moment of smashing; tick does nothing else while it runs.
	/// </summary>
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float waitCountdown = 0;
	
	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
		if(!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
			state = State.WALK_TO_OBJECT;
			waitCountdown = 0;
		}
	}
	
	public override void tick(float deltaTime) {
		base.tick(deltaTime);

		// The countdown is checked before the animation wait, so it pauses everything.
		if (waitCountdown > 0) {
			waitCountdown -= deltaTime;
			return;
		}
		
		if (isWaitingForAnimation()) {
			return;
		}
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Guest.animationParamIsActingInnocent, false);

		// if unhappy -> start vandalizing path objects
		if (person.Happiness < 0.16f || person.isVandal) {
			if (!nextAttachmentToVandalize.exists())
				if (person.currentBlock is Path) {
					Path path = person.currentBlock as Path;
					nextAttachmentToVandalize = path.getAttachmentToVandalize();
				}
		}

		if (nextAttachmentToVandalize.exists()) {
			// walk to path attachment object
			if (state == State.WALK_TO_OBJECT) {
				if (!person.walkedToOnCurrentBlock(nextAttachmentToVandalize.logicTransform.position, 0.3f))
					return;
				
				ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Guest.animationSmash);
				person.velocity = Vector3.zero;
				person.setAnimationSpeedFromWalkingSpeed(0);

				// Smash event fires at half the animation; SMASHING keeps later ticks from walking
				// or replaying until the event resets the state.
				waitForAnimation(Guest.animationSmash, 1);
				setAnimationEvent(Guest.animationEventSmashOnSmashEvent, 0.5f);
				state = State.SMASHING;
			}
		} else {
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
	}

	protected override void onAnimationEvent(int animationEventHash) {
		base.onAnimationEvent(animationEventHash);
		
		if (animationEventHash == Guest.animationEventSmashOnSmashEvent) {
			if (!nextAttachmentToVandalize.exists()) {
				state = State.WALK_TO_OBJECT; // we assume there are more attachments on the current block
				return;
			}
			
			Security security = null;
			// Takes the first Security employee who is not busy, can reach the guest and is under
			// 12 units away; the guest then freezes for a random 8 to 15.
			foreach(Employee employee in GameController.Instance.park.getEmployees()) {
				if(!(employee is Security)) continue;
				if (employee.isBusy()) continue;
				
				if(ConnectivityMapper.Instance.canReachEmployees(employee.currentPosition, person.currentPosition)) 
					if(Vector3.Distance(employee.currentPosition, person.currentPosition) < 12) {
						waitCountdown = RandomGenerator.Instance().Range(8f, 15f);
						security = (Security) employee;
						break;
					}
			}
			
			// security stays null when nobody qualified.
			ExecuteOnMainThread.add<ActionSmashPathAttachment>().set(person, nextAttachmentToVandalize, security);

			state = State.WALK_TO_OBJECT;
			// Cleared so the next tick searches the current path again.
			nextAttachmentToVandalize = null;
		}
	}
	
	public override void onChangeAwayFromThisBehaviour() {
		base.onChangeAwayFromThisBehaviour();
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Guest.animationParamIsActingInnocent, false);
		nextAttachmentToVandalize = null;
	}

	public void onReachNewBlock(Person person) {
		// The cast assumes the person is a Guest.
		if ((person as Guest).isBanned) // never ever! kids already arent allowed in the first place
			return;
		
		// && binds tighter, so this reads (grumpy and unhappy) or vandal.
		if (person.Grumpiness > 0.66f && person.Happiness < 0.16f || person.isVandal) {
			if (person.currentBlock is Path && person.currentBlock.belongsToPark()) {
				// higher change to vandalize if very unhappy
				float smashChance = 1;
				if (!person.isVandal) {
					// Happiness 0.08 and grumpiness 0.8 give (1 − 0.5) × Lerp(0, 0.25, 0.8) = 0.5
					// × 0.2 = 0.1.
					smashChance = 1 - person.Happiness / 0.16f;
					
					// probability of smash is calculated based o relative happiness
					smashChance *= Mathf.Lerp(0, 0.25f, person.Grumpiness);
				} else {
					smashChance = 0.75f;
				}
				
				// probability of smash is calculated based on time since last patrol
				float lastPatrolled = gameController.park.securityPatrolTimes.getLastPatrolTime(person.interpolatedPosition);
				// Lerp clamps: a patrol just now scales by 0.05, 165 or more ago by 1; 82.5 ago
				// gives 0.525, so the example above becomes about 0.0525.
				smashChance *= Mathf.Lerp(0.05f, 1, (ParkInfo.ParkTime-lastPatrolled)/165f);
				
				if (RandomGenerator.Instance().value > smashChance)
					return;

				// Even after a winning roll, no switch happens without an attachment to smash.
				if (!((Path)person.currentBlock).getAttachmentToVandalize().exists())
					return;
				
				person.instantlyChangeBehaviour<VandalizePathAttachmentBehaviour>();
			}
		}
	}

	public override bool canUseBakedAnimations() {
		return false;
	}

	public override int getTickInterval() {
		return 25;
	}

	public override string getDescription() {
		return I18N.GetString("Vandalizing");
	}
}
