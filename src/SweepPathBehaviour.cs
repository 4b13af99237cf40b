/*
 * Makes a janitor sweep each piece of trash on its current path, then return to roaming once the
 * path has nothing left. tick runs a state machine: NONE reserves the next trash, WALK_TO_TRASH
 * walks to it, IS_SWEEPING counts down the sweep time, and WAIT_FOR_SWEEP_END lets the sweep
 * animation finish before looping. Leaving undoes the trash reservation and the broom animator
 * flags. The janitor's broom-down animation event adds a wiggle and a sound.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class SweepPathBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
	private enum State
	{
		NONE,
		WALK_TO_TRASH,
		IS_SWEEPING,
		WAIT_FOR_SWEEP_END
	}

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private State currentState;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Quaternion prevRotation;

	[SerializedReference]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Trash trash;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float remainingCleaningTime;

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			currentState = State.NONE;
		}
		((Janitor)person).OnBroomDownAnimationEvent += onBroomDownEvent;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		if (SerializedMonoBehaviour.exists(trash))
		{
			// Releases the reservation set when this trash was chosen.
			trash.reservedForCleaning = false;
			trash = null;
		}
		((Janitor)person).OnBroomDownAnimationEvent -= onBroomDownEvent;
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Janitor.animationParamIsSweepingPath, value: false);
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsCarryingToolInRightHand, value: true);
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		Path path = person.currentBlock as Path;
		if (!SerializedMonoBehaviour.exists(path))
		{
			// Leaving the path, or standing on a non-Path block, ends sweeping.
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
		else if (currentState == State.NONE)
		{
			trash = null;
			if (path.isDirty())
			{
				trash = path.getTrashForCleaning();
			}
			if (!SerializedMonoBehaviour.exists(trash))
			{
				person.instantlyChangeBehaviour<RoamingBehaviour>();
				return;
			}
			// The trash is reserved before walking, and the rotation is saved so it can be
			// restored after sweeping.
			trash.reservedForCleaning = true;
			prevRotation = person.currentRotation;
			currentState = State.WALK_TO_TRASH;
		}
		else if (currentState == State.WALK_TO_TRASH)
		{
			// If the trash was destroyed in the meantime, a new one is picked on the next tick.
			if (!SerializedMonoBehaviour.exists(trash))
			{
				currentState = State.NONE;
			}
			else
			{
				if (!person.walkedToOnCurrentBlock(trash.cachedTransform.position, 0.35f))
				{
					return;
				}
				currentState = State.IS_SWEEPING;
				person.setAnimationSpeedFromWalkingSpeed(0f);
				Vector3 toTrash = trash.cachedTransform.position - person.interpolatedPosition;
				// The vector is flattened so the janitor only turns horizontally: trash at
				// (2,0.1,3) and a person at (1,0,3) give a forward of (1,0,0).
				toTrash.y = 0f;
				person.ownForward = toTrash.normalized;
				if (person is Janitor janitor)
				{
					ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Janitor.animationSweepPath);
					janitor.enableBroom();
					ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsCarryingToolInRightHand, value: false);
					ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Janitor.animationParamIsSweepingPath, value: true);
					// The countdown in IS_SWEEPING runs for 9 times the multiplier, so a
					// multiplier of 0.5 gives 4.5 units of deltaTime.
					remainingCleaningTime = 9f * janitor.getCleaningSpeedMultiplier();
				}
			}
		}
		else if (currentState == State.IS_SWEEPING)
		{
			if (remainingCleaningTime > 0f)
			{
				remainingCleaningTime -= deltaTime;
				return;
			}
			// trash stays set if the path no longer holds it, but the sweep still raises the
			// janitor's footpaths-swept event.
			if (path.removeTrash(trash))
			{
				ExecuteOnMainThread.add<ActionItemAnimatedKill>().set(trash, 0f);
				trash = null;
			}
			Janitor janitor = person as Janitor;
			if (SerializedMonoBehaviour.exists(janitor))
			{
				janitor.raiseFootpathsSwept();
			}
			ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Janitor.animationParamIsSweepingPath, value: false);
			ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsCarryingToolInRightHand, value: true);
			waitForAnimation(Janitor.animationSweepPath, 1f);
			// Turns the janitor back to the rotation saved before it walked to the trash.
			person.currentRotation = prevRotation;
			currentState = State.WAIT_FOR_SWEEP_END;
		}
		else if (currentState == State.WAIT_FOR_SWEEP_END && !isWaitingForAnimation())
		{
			currentState = State.NONE;
		}
	}

	private void onBroomDownEvent()
	{
		// Skipped for invisible persons, so off-screen sweeping makes no sound or wiggle.
		if (!person.isVisible)
		{
			return;
		}
		if (SerializedMonoBehaviour.exists(trash))
		{
			trash.wiggle();
		}
		ScriptableSingleton<SoundAssetManager>.Instance.janitorSweeping.playFlat(person.transform, false);
	}

	public float calculateInterest(Block block, Person person)
	{
		// A janitor with the sweep task off, or too tired to work, scores 0; otherwise only a
		// dirty Path scores 1.
		if (!((Janitor)person).taskSweepPaths || ((Janitor)person).isTooTiredToWork())
		{
			return 0f;
		}
		if (block is Path && ((Path)block).isDirty())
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
		// Unlike calculateInterest, this switch does not check tiredness.
		if (person.currentBlock is Path && ((Janitor)person).taskSweepPaths && ((Path)person.currentBlock).isDirty())
		{
			person.instantlyChangeBehaviour<SweepPathBehaviour>();
		}
	}

	public override bool canUseBakedAnimations()
	{
		return false;
	}

	public override string getDescription()
	{
		return I18N.GetString("Sweeping dirty path");
	}
}
