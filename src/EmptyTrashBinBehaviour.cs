/*
 * Makes a janitor empty the trash bins along paths. Each tick, if no bin is held, the janitor
 * takes one from the current path and reserves it, walks to within 0.3 of it and queues the
 * emptying on the main thread. When no bin is left, the janitor goes back to roaming. As a walk-to
 * interest calculator the class rates a path with a bin to empty at 1, and as a block listener it
 * switches into this behaviour on reaching such a path.
 */
using UnityEngine;

public class EmptyTrashBinBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
    /// <summary>
    /// The reserved bin; its reservedForEmptying flag is set when the bin is chosen and cleared in
    /// onChangeAwayFromThisBehaviour.
    /// </summary>
    [SerializedReference, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private TrashBin nextBinToEmpty;
    
    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        // the person might walk by new trash bins very close to her on the path
        if (!SerializedMonoBehaviour.exists(nextBinToEmpty) && person.currentBlock is Path) {
            Path path = (Path) person.currentBlock;
            nextBinToEmpty = path.getTrashBinForEmptying();
            if (SerializedMonoBehaviour.exists(nextBinToEmpty))
                nextBinToEmpty.reservedForEmptying = true;
        }
        
        if (SerializedMonoBehaviour.exists(nextBinToEmpty)) {
            if (!person.walkedToOnCurrentBlock(nextBinToEmpty.logicTransform.position, 0.3f))
                return;
        } else {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        ExecuteOnMainThread.add<ActionEmptyTrashBin>().set(person as Janitor, nextBinToEmpty);
        // The bin is cleared after queuing, so the next tick looks for another bin on the current
        // path or falls back to roaming.
        nextBinToEmpty = null;
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        if (SerializedMonoBehaviour.exists(nextBinToEmpty))
            nextBinToEmpty.reservedForEmptying = false;
        nextBinToEmpty = null;
    }
    
    public float calculateInterest(Block block, Person person) {
        var janitor = person as Janitor;
        
        // A non-path block, a janitor with the task turned off, or a janitor too tired to work
        // scores 0.
        if (!(block is Path) || !janitor.taskEmptyTrashBins || janitor.isTooTiredToWork())
            return 0f;
        
        if (SerializedMonoBehaviour.exists(((Path) block).getTrashBinForEmptying()))
            return 1.0f;
        
        return 0f;
    }
    
    public bool enforceTriggerOnReachNewBlock(Person person) {
        return false;
    }

    public void onReachNewBlock(Person person) {
        if (person.currentBlock is Path && ((Janitor) person).taskEmptyTrashBins) {
            if (!SerializedMonoBehaviour.exists(((Path) person.currentBlock).getTrashBinForEmptying()))
                return;

            person.instantlyChangeBehaviour<EmptyTrashBinBehaviour>();
        }
    }

    public override string getDescription() {
        return I18N.GetString("Emptying trash bin");
    }
}
