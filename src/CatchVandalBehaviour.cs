/*
 * Sends a security guard after a guest flagged as vandal. The behaviour tree finds a block path to
 * the stored position, follows it, closes to within 0.4 of the target and then runs the ban action
 * on the vandal. Initialize writes the position and the vandal into the tree's data context, and
 * it fails at once if the vandal no longer exists.
 */
using UnityEngine;

public class CatchVandalBehaviour : TreeBehaviour {
    [SerializedReference] public Guest vandal;

    [Serialized] public Vector3 position;

    protected override BehaviourTree.Node setupTree() {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("vandalPosition", "path", true),
            new FollowBlockPathAction("path"),
            new WalkToPositionAction("vandalPosition", 0.4f, false),
            new BanVandalAction("vandal", 0.5f)
        );
    }

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        // A vandal who is no longer present ends the behaviour through onFailed before any sound
        // plays or any data is set.
        if (!SerializedMonoBehaviour.exists(vandal)) {
            onFailed();
            return;
        }

        if (!isDeserialized) {
            if (person.gender == Person.Gender.MALE)
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.securityHeyMale, person.ownTransform);
            else
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.securityHeyFemale, person.ownTransform);
        }

        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            dataContext.set("vandalPosition", position);
            dataContext.set("vandal", vandal);
        }
    }

    public override float getMinWalkingSpeed() {
        // With a running speed bonus of 0.2 the minimum is 1.05 * 1.2 = 1.26, and a bonus of zero
        // gives 1.05.
        var speedbonus = (person as Security).getRunningSpeedBonus();
        return 1.05f * (1.0f + speedbonus);
    }

    public override string getDescription() {
        return I18N.GetString("Catching vandal");
    }
}
