/*
 * Sends a person to a zone. The tree finds a reachable block in the zone, turns it into a position
 * and paths there. It then runs an in-zone check alongside path following, which succeeds as soon
 * as either part succeeds and fails only when both fail, so entering the zone early ends the walk.
 */
using System;

public class WalkToZoneBehaviour : TreeBehaviour
{
	[NonSerialized]
	[SerializedReference]
	public Zone targetZone;

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindReachableBlockInZoneAction("targetZone", "targetBlock"),
			new TurnBlockIntoWalkToPositionAction("targetBlock", "targetPosition"),
			new FindBlockPathAction("targetPosition", "path", true),
			new BehaviourTree.Parallel(BehaviourTree.Parallel.Fail.IfAllNodesFail, BehaviourTree.Parallel.Succeed.IfOneNodeSucceeds, new BehaviourTree.Node[]
			{
				new IsInZoneCondition("targetZone"),
				new FollowBlockPathAction("path")
			})
		});
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		// Without a zone the behaviour fails before base setup runs.
		if (this.targetZone == null)
		{
			this.onFailed();
			return;
		}
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		this.dataContext.set("targetZone", this.targetZone);
	}

	protected override void onFailed()
	{
		base.onFailed();
		// After the base switch to roaming, going to a zone is blocked for 60.
		this.person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_ZONE, 60);
	}

	public override string getDescription()
	{
		return I18N.GetString("Heading for zone \"{0}\"", new object[]
		{
			this.targetZone.Name
		});
	}
}
