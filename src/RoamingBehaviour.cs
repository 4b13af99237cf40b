/// <summary>
/// Wanders a person around in an endless loop: pick the next block to walk to, turn it into a
/// position, walk there, trigger any long-term plan, then repeat. Entering the behaviour marks the
/// person as moved, except when restoring a multiplayer snapshot. A tree failure hands over to
/// TerrainTraversalBehaviour. The behaviour is idle and always interruptible.
/// </summary>
public class RoamingBehaviour : TreeBehaviour {
    protected override BehaviourTree.Node setupTree() {
        return new BehaviourTree.Loop(
            new DecideNextWalkToBlockAction("block"),
            new TurnBlockIntoWalkToPositionAction("block", "position"),
            new WalkToPositionAction("position", false),
            new TriggerLongTermPlanAction()
        );
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);

        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            person.onMoved();
        }
    }
    
    protected override void onFailed() {
        person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
    }

    public override bool canBeInterrupted() {
        return true;
    }

    public override bool isIdleBehaviour() {
        return true;
    }

    public override string getDescription() {
        return I18N.GetString("Wandering around");
    }
}
