/*
 * Walks a guest to the centre of a toilet block, then drains ToiletUrgency and part of Nausea each
 * tick while soiling the toilet, and sends the guest back to roaming once urgency is used up.
 * onReachNewBlock is the way in: when a person with urgency arrives on a toilet, it checks
 * usability, affordability, price against perceived value and occupancy, in that order. Any failed
 * check turns the guest around and sets a cooldown. If all pass, it buys admission and switches to
 * this behaviour. onChangeToThisBehaviour then rates the toilet once from cleanliness and price.
 * The isUsingToilet flag separates walking in from sitting and sets the tick interval.
 */
using UnityEngine;
using UnityEngine.Events;

public class UseToiletBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
	/// <summary>
	/// Not serialized; Initialize reads it again from the person's current block, and if that block
	/// is not a toilet the guest falls straight back to roaming.
	/// </summary>
	private Toilet toilet;
	
	/// <summary>
	/// Kept only in multiplayer data; every other start resets it, so the guest walks to the centre
	/// again.
	/// </summary>
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool isUsingToilet;
	
	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
		base.Initialize(isDeserialized, serializationContext);
		
		toilet = person.currentBlock as Toilet;
		if (!toilet.exists()) {
			person.instantlyChangeBehaviour<RoamingBehaviour>();
			return;
		}
		
		if(!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
			isUsingToilet = false;
		}
	}

	public override void tick(float deltaTime) {
		base.tick(deltaTime);

		// The toilet can disappear mid-use, so this is checked on every tick, not only at start.
		if (!toilet.exists()) {
			person.instantlyChangeBehaviour<RoamingBehaviour>();
			return;
		}

		if (!isUsingToilet) {
			// Until the centre is reached, each tick just keeps walking and skips the draining
			// below.
			if(!person.walkedToOnCurrentBlock(person.currentBlock.centerPosition))
				return;
			person.velocity = Vector3.zero;
			person.setAnimationSpeedFromWalkingSpeed(0);
			
			isUsingToilet = true;
		}
		
		if (person.ToiletUrgency > 0) {
			float emptyAmount = 0;

			// Urgency drops in proportion to deltaTime; with deltaTime 0.5 it falls by about
			// 0.0128, and emptyAmount is negative, hence Mathf.Abs when soiling.
			float toiletUrgencyWaste = deltaTime * -0.025641026f;
			person.ToiletUrgency += toiletUrgencyWaste;
			emptyAmount += toiletUrgencyWaste;
			
			if (person.Nausea > 0) {
				// Nausea drains at a tenth of the urgency rate, and its decrease is also added to
				// the soiling.
				float nauseaWaste = deltaTime * -0.0025641026f;
				person.Nausea += nauseaWaste;
				emptyAmount += nauseaWaste;
			}
			
			toilet.soil(Mathf.Abs(emptyAmount));
		} else {
			// shitting finished
			EventManager.Instance.RaiseOnToiletUsed(person);

			// Only guests collect dirt; a toilet with dirtiness 0.4 adds 2 to dirtEncountered.
			if (person is Guest)
				(person as Guest).dirtEncountered += 5f * toilet.dirtiness;
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
		if(!toilet.exists())
			return;
		// Rating, thoughts and the experience entry are skipped when restored from multiplayer
		// data, so they come only from a fresh switch.
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
			float valueStatisfaction = person.ratePriceStatisfaction(toilet.getPrice(),
				toilet.calculateRealisticValueFor(person), "Toilet");

			// The cube keeps mild dirt from mattering much: dirtiness 0.5 gives clean 0.875, and
			// clean drops to 0.75 only near dirtiness 0.63.
			float clean = 1 - Mathf.Pow(toilet.dirtiness, 3);
			if (clean <= 0.75) {
				person.think(new Thought(I18N.GetString("{0} is disgusting!", toilet.getCustomizedColorizedName()),
					Thought.Emotion.ANGRY, Thought.Emotion.SICK, toilet));
				// Nausea grows by 5% of itself, so a guest with zero nausea is unaffected.
				person.Nausea += person.Nausea * 0.05f;
			}

			if (valueStatisfaction < 0.10f) {
				person.think(new Thought(I18N.GetString("{0} is ridiculously expensive!", toilet.getCustomizedColorizedName()),
					Thought.Emotion.ANGRY, toilet));
			} else if (valueStatisfaction < 0.25f) {
				person.think(new Thought(I18N.GetString("{0} is a bit overpriced.", toilet.getCustomizedColorizedName()),
					Thought.Emotion.SAD, toilet));
			}

			// get the rating
			float rating = (clean + valueStatisfaction) / 2;

			// Plain average of both scores, e.g. clean 0.875 and satisfaction 0.5 give 0.6875.
			toilet.receiveRating(rating);
			
			person.experienceLog.addExperience(
				new UsedToiletExperience(person.interpolatedPosition, person.currentBlock as Toilet));
		}
	}

	/// <summary>
	/// Scores zero for anything but a usable toilet that the person has no cooldown on; otherwise
	/// the toilet gauges its own interest.
	/// </summary>
	public float calculateInterest(Block block, Person person) {
		Toilet toilet = block as Toilet;
		if (!toilet.exists())
			return 0;
		if (!toilet.canBeUsed())
			return 0;
		if (person.hasCooldownOn(toilet))
			return 0;

		return toilet.gaugeInterest(person);
	}

	public bool enforceTriggerOnReachNewBlock(Person person) {
		return person.ToiletUrgency > 0 && person.currentBlock is Toilet;
	}

	/// <summary>
	/// The first failed check decides the thought and the cooldown: 60 for broken or full, 120 for
	/// unaffordable or overpriced.
	/// </summary>
	public void onReachNewBlock(Person person) {
		if (enforceTriggerOnReachNewBlock(person)) {
			Toilet toilet = person.currentBlock as Toilet;

			// toilet not operational?
			if (!toilet.canBeUsed()) {
				person.instantlyChangeBehaviour<TurnAroundBehaviour>();
				person.setCooldownOn(toilet, 60);
				return;
			}

			// too poor?
			if (!toilet.canSellTo(person)) {
				person.think(new Thought(I18N.GetString("I can't afford to use {0}!", toilet.getCustomizedColorizedName()),
					Thought.Emotion.NEUTRAL, toilet));
				person.instantlyChangeBehaviour<TurnAroundBehaviour>();
				person.setCooldownOn(toilet, 120);
				return;
			}

			// too overpriced?
			if (toilet.getPrice() > toilet.calculatePerceivedValueFor(person)) {
				person.think(new Thought(I18N.GetString("I'm not paying that much for {0}!", toilet.getCustomizedColorizedName()),
					Thought.Emotion.ANGRY, toilet));
				person.instantlyChangeBehaviour<TurnAroundBehaviour>();
				person.setCooldownOn(toilet, 120);
				return;
			}

			// full?
			if (toilet.isFull()) {
				person.think(new Thought(I18N.GetString("{0} is occupied!", toilet.getCustomizedColorizedName()),
					Thought.Emotion.SAD, toilet));
				person.instantlyChangeBehaviour<TurnAroundBehaviour>();
				person.setCooldownOn(toilet, 60);
				return;
			}

			// so let's start shitting
			toilet.buyAdmission(person);
			person.instantlyChangeBehaviour<UseToiletBehaviour>();
		}
	}

	public override bool canBeInterrupted() {
		return true; // we're shitting err sitting on this toilet, yeah naaah
	}

	public override int getTickInterval() {
		// Sitting guests use a fixed interval of 50; walking in uses the base interval.
		return isUsingToilet ? 50 : base.getTickInterval();
	}

	public override string getDescription() {
		return I18N.GetString("Using {0}", toilet.getCustomizedColorizedName());
	}
}
