/*
 * Treats a nauseous guest at a first aid room. onReachNewBlock checks usability, affordability,
 * value and capacity, then buys admission and switches to this behaviour. onChangeToThisBehaviour
 * rates the room on price and dirt. tick walks the guest to the room's center and lowers nausea
 * there until it reaches zero, then raises the used event and sends the guest roaming.
 */
using UnityEngine;

//This is put as the current behaviour to use a first aid room this person is standing at.
public class UseFirstAidRoomBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {

    /// <summary>
    /// Not serialized; Initialize finds it again from the current block.
    /// </summary>
    private FirstAidRoom firstAidRoom;

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);
        
        firstAidRoom = person.currentBlock as FirstAidRoom;
        if (!firstAidRoom.exists()) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        // Checked every tick so a removed room sends the guest back to roaming.
        if(!firstAidRoom.exists()) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        // Treatment starts only once the guest reaches the block's center.
        if (!person.walkedToOnCurrentBlock(person.currentBlock.centerPosition)) {
            //Just lets the person continue to walk to the first aid room.
            return; 
        }
        if (person.Nausea > 0) {
            //If person is nauseous, we server them until they are better.
            //The person may be nauseous even after the thought bubble is over.
            float changePerSecond = deltaTime * (-1f / 45f);
            person.Nausea += changePerSecond;
            if(person.Tiredness > 0) {
                person.Tiredness += deltaTime * (-1f / 90f);
            }
        }else {
            //Person is healthy and leaves the first aid room.
            EventManager.Instance.RaiseOnFirstAidRoomUsed(person);
            if(person is Guest) {
                (person as Guest).dirtEncountered += 1f * firstAidRoom.dirtiness;
            }

            person.instantlyChangeBehaviour<RoamingBehaviour>();
        }
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            float priceSatisfaction = person.ratePriceStatisfaction(firstAidRoom.getPrice(), firstAidRoom.calculateRealisticValueFor(person), "First Aid Room");
            // Cubing keeps mild dirt from counting much. Dirtiness 0.63 gives 1 − 0.25 = 0.75,
            // which already triggers the disgusting thought.
            float dirtSatisfaction = 1f - Mathf.Pow(firstAidRoom.dirtiness, 3);

            if (dirtSatisfaction <= 0.75f) {
                person.think(new Thought(I18N.GetString("{0} is disgusting!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.ANGRY,Thought.Emotion.SICK,
                    firstAidRoom));
                // Raises nausea by 5% of its current value, so a guest with no nausea is
                // unaffected.
                person.Nausea += person.Nausea * 0.05f;
            }

            if (priceSatisfaction < 0.1f) {
                person.think(new Thought(I18N.GetString("{0} is ridiculously expensive!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.ANGRY,
                    firstAidRoom));
            } else if (priceSatisfaction < 0.25f) {
                person.think(new Thought(I18N.GetString("{0} is a bit overpriced.", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.SAD,
                    firstAidRoom));
            }

            // The simple average of the two scores; for example, dirt 0.9 and price 0.3 give a
            // rating of 0.6.
            float overallSatisfaction = (dirtSatisfaction + priceSatisfaction) / 2f;
            firstAidRoom.receiveRating(overallSatisfaction);
            person.experienceLog.addExperience(new UsedFirstAidRoomExperience(person.interpolatedPosition, person.currentBlock as FirstAidRoom));
        }
    }

    public float calculateInterest(Block block, Person person) {
        FirstAidRoom firstAidRoom = block as FirstAidRoom;
        if (!firstAidRoom.exists()) {
            return 0;
        }
        if (!firstAidRoom.canBeUsed()) {
            return 0;
        }

        if (person.hasCooldownOn(firstAidRoom)) {
            return 0;
        }

        return firstAidRoom.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person) {
        // Only nauseous guests trigger entry, so healthy guests walk past.
        return person.Nausea > 0 && person.currentBlock is FirstAidRoom;
    }

    public void onReachNewBlock(Person person) {
        if (enforceTriggerOnReachNewBlock(person)) {
            FirstAidRoom firstAidRoom = person.currentBlock as FirstAidRoom;

            if (!firstAidRoom.canBeUsed()) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom, 60);
                return;
            }
            if (!firstAidRoom.canSellTo(person)) {
                person.think(new Thought(I18N.GetString("I can't afford to use {0}!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, firstAidRoom));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom, 120);
                return;
            }

            // Refuses when the price is above the value the guest perceives, even if it can afford
            // it.
            if (firstAidRoom.getPrice() > firstAidRoom.calculatePerceivedValueFor(person)) {
                person.think(new Thought(I18N.GetString("I'm not paying that much for {0}!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.ANGRY,
                    firstAidRoom));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom, 120);
                return;
            }

            if (firstAidRoom.isFull()) {
                person.think(new Thought(I18N.GetString("{0} is occupied!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.SAD,
                    firstAidRoom));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom, 60);
                return;
            }

            // Admission is bought before switching, so the price rating in onChangeToThisBehaviour
            // follows a paid entry.
            firstAidRoom.buyAdmission(person);
            person.instantlyChangeBehaviour<UseFirstAidRoomBehaviour>();
        }
    }

    public override bool canBeInterrupted() {
        return true;
    }

    public override int getTickInterval() {
        return 50;
    }

    public override string getDescription() {
        return I18N.GetString("Using {0}", firstAidRoom.getCustomizedColorizedName());
    }
}
