/*
 * Holds a person while they are picked up. Initialize stops movement, drops any long-term plan,
 * resets pending animator triggers and plays the picked-up animation. Leaving the behaviour clears
 * the picked-up flag and, when the random roll hits 0, makes the person think one of four confused
 * phrases.
 */
using System;
using UnityEngine;

public class PickedUpBehaviour : PersonBehaviour {
    private string[] randomDropPhrases = {
        I18N.GetString("Huh?!"),
        I18N.GetString("How did I get here...?"),
        I18N.GetString("Where am I?"),
        I18N.GetString("That was weird...")};

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        person.startLongTermPlan(null);

        person.animator.SetBool(Person.animationParamIsPathfindingRunning, false);
        // The pending triggers are reset so that no queued pathfinding, idle, eating, sitting or
        // standing transition fires out of the picked-up state.
        person.animator.ResetTrigger(Person.animationParamTriggerStartPathfinding);
        person.animator.ResetTrigger(Person.animationParamTriggerIdleAnimation);
        person.animator.ResetTrigger(Person.animationTriggerConsumeWithHands);
        person.animator.ResetTrigger(Person.animationTriggerSitDown);
        person.animator.ResetTrigger(Person.animationTriggerStandUp);

        // The flag is set and the state is played directly, so the animator switches to the
        // picked-up pose at once.
        person.animator.SetBool(Person.animationParamIsPickedUp, true);
        person.animator.Play(Person.animationPickedUp);
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        person.animator.SetBool(Person.animationParamIsPickedUp, false);

        if (RandomGenerator.Instance().Range(0, 5) == 0)
            person.think(new Thought(randomDropPhrases[RandomGenerator.Instance().Range(0, randomDropPhrases.Length)], Thought.Emotion.NEUTRAL));
    }

    public override bool canUseBakedAnimations() {
        return false;
    }

    public override string getDescription() {
        return I18N.GetString("Being picked up");
    }
}
