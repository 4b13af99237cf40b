/*
 * Performs one entertaining act. Initialize stops the entertainer, plays the entertaining
 * animation and waits for its baked duration, then entertains each guest in range who was not
 * entertained in the last 120 of park time. Once the animation wait has run out, tick returns the
 * person to roaming.
 */
using UnityEngine;

public class EntertainBehaviour : PersonBehaviour {
    private const float entertainCooldown = 120f;

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        // A multiplayer restore keeps the saved animation wait, so the act is not replayed and
        // guests are not entertained again.
        if (isDeserialized && serializationContext.isContext(SerializationContext.Context.Multiplayer))
            return;

        Entertainer entertainer = person as Entertainer;
        ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Entertainer.animationEntertaining);
        entertainer.velocity = Vector3.zero;
        entertainer.setAnimationSpeedFromWalkingSpeed(0f);
        waitForAnimation(Entertainer.animationEntertaining);

        if (person.isVisible)
            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.entertainerWave, person.ownTransform);

        for (int i = 0; i < entertainer.guestsWithinEntertainRangeList.Count; i++) {
            var guest = entertainer.guestsWithinEntertainRangeList[i] as Guest;
            if (!SerializedMonoBehaviour.exists(guest))
                continue;
            
            // Example: a guest entertained at park time 500 is skipped until park time reaches
            // 620.
            if (guest.lastEntertainedTime + entertainCooldown > ParkInfo.ParkTime)
                continue;

            guest.entertain(entertainer);
            entertainer.raiseGuestsEntertained();
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        if (isWaitingForAnimation())
            return;

        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public override string getDescription() {
        return I18N.GetString("Entertaining");
    }
}
