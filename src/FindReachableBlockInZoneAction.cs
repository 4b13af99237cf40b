/*
 * Searches a zone for a block the person can reach and publishes it under outBlock. Land patches
 * are visited in cyclic order from a random offset, so different persons start scanning at
 * different patches. The serialized position counter lets scanning resume across ticks and saves.
 * When every patch has been checked without a hit, the person thinks a can't-reach thought and the
 * node fails.
 */
using UnityEngine;

public class FindReachableBlockInZoneAction : BehaviourTree.Node
{
	private Person person;
	private string inZone;
	private string outBlock;
	private Zone targetZone;

	[Serialized]
	private int landPatchOffset;
	[Serialized]
	private int landPatchPosition;

	public FindReachableBlockInZoneAction(string inZone, string outBlock)
	{
		this.inZone = inZone;
		this.outBlock = outBlock;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;
		targetZone = dataContext.get<Zone>(inZone);

		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			// Starts at -1 so the first increment in run yields position 0.
			landPatchPosition = -1;
			landPatchOffset = RandomGenerator.Instance().Range(0, targetZone.getLandPatchesCount());
		}
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		// At most 2000 patches are checked per tick; the rest wait for later ticks.
		for (int i = 0; i < 2000; ++i) //limit loop to 2000 iterations per tick
		{
			landPatchPosition += 1;
			if (landPatchPosition >= targetZone.getLandPatchesCount())
			{
				person.think(new Thought(GlobalStrings.getCantReachString(targetZone.Name), Thought.Emotion.NEUTRAL, GameController.Instance.park));
				return Result.FAILED;
			}

			// Example: with 5 patches and offset 3, positions 0 to 4 visit indices 3, 4, 0, 1, 2.
			int landPatchIndex = (landPatchOffset + landPatchPosition) % targetZone.getLandPatchesCount();
			LandPatch landPatch = targetZone.getLandPatches()[landPatchIndex];

			foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(landPatch.x, landPatch.z))
			{
				if (ConnectivityMapper.Instance.canReach(person, person.currentPosition, block.centerPosition))
				{
					dataContext.set(outBlock, block);
					return Result.SUCCESS;
				}
			}
		}

		// Patches remain unchecked, so scanning continues on the next tick.
		return Result.RUNNING;
	}
}
