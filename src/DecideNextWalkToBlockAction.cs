/*
 * A behaviour-tree step that chooses the next path block a wandering person should walk to and
 * writes it into the data context under outBlock. It sorts the current block's neighbours by
 * heading into backward, interesting, normal and prohibited candidates. It then applies a fixed
 * order of preference and, after a turn, records up to two blocks in the person's
 * walkToPositionBlackList. Later runs of this node read that blacklist and mark those blocks as
 * prohibited.
 */
using UnityEngine;
using static SerializedMonoBehaviour;

public class DecideNextWalkToBlockAction : BehaviourTree.Node
{
    private Person person;
    private string outBlock;

    /// <summary>
    /// When false, a person with no candidate is told to stay on its current block instead of
    /// failing. The setter returns the node so it can be chained after the constructor.
    /// </summary>
    private bool failIfNoBlockFound = false;

    /// <summary>
    /// These buffers are reused across runs. Only the first num*AvailableBlocks entries of a run
    /// are meaningful.
    /// </summary>
    Block[] possibleNormalBlocks = new Block[3];
    Block[] possibleInterestingBlocks = new Block[3];
    Block[] possibleProhibitedBlocks = new Block[3];

    public DecideNextWalkToBlockAction(string outBlock)
    {
        this.outBlock = outBlock;
    }

    public DecideNextWalkToBlockAction setFailIfNoBlockFound(bool failIfNoBlockFound)
    {
        this.failIfNoBlockFound = failIfNoBlockFound;
        return this;
    }

    public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized,
        SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        person = dataContext.person;
    }

    override protected Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Block preferredBlock = null;
        Block goodBlock = null;
        Block alternativeBlock = null;
        if (!exists(person.currentBlock))
        {
            return Result.FAILED;
        }

        int numNormalAvailableBlocks = 0;
        int numInterestingAvailableBlocks = 0;
        int numProhibitedAvailableBlocks = 0;

        // The heading is the direction of the last step between block centres, flattened to the
        // ground plane. Without a previous block, the person's own forward vector is used.
        var forward = Vector3.zero;
        if (exists(person.previousBlock))
        {
            forward = person.currentBlock.centerPosition - person.previousBlock.centerPosition;
            forward.y = 0;
            forward.Normalize();
        }
        else
        {
            forward = person.ownForward;
        }

        foreach (var connection in person.currentBlock.getConnected())
        {
            Block connected = connection.block;
            bool isProhibited = false;
            bool canWanderOnto = person.canWanderOnto(person.currentBlock, connected);
            bool avoidBlock = person.shouldAvoidSteppingOnto(person.currentBlock, connected);
            // A neighbour counts as prohibited when it cannot be wandered onto, should be avoided,
            // or sits in either blacklist slot.
            if (!canWanderOnto || avoidBlock || person.walkToPositionBlackList[0] == connected ||
                person.walkToPositionBlackList[1] == connected)
            {
                isProhibited = true;
            }

            var otherfwd = connected.centerPosition - person.currentBlock.centerPosition;
            otherfwd.y = 0;
            otherfwd.Normalize();
            // A dot product below -0.5 means the neighbour lies more than 120 degrees away from
            // the heading, so stepping there means turning back. The last such neighbour seen is
            // kept as goodBlock if allowed, otherwise as alternativeBlock.
            if (Vector3.Dot(forward, otherfwd) < -0.5f)
            {
                if (canWanderOnto)
                {
                    if (!isProhibited)
                    {
                        goodBlock = connected;
                    }
                    else
                    {
                        alternativeBlock = connected;
                    }
                }
            }
            else
            {
                // A block that is not normally wanderable can still attract the person. The
                // highest interest reported by any WalkToInterestCalculator behaviour is used as
                // the probability of adding it. For example, an interest of 0.3 adds it on about
                // 30% of runs.
                if (!canWanderOnto)
                {
                    if (connected.canBeSteppedOn(person.currentBlock, person))
                    {
                        float interest = 0.0f;
                        var behaviours = person.getBehaviours();
                        for (int i = 0; i < behaviours.Count; i++)
                        {
                            var personBehaviour = behaviours[i];
                            if (personBehaviour is WalkToInterestCalculator)
                            {
                                float i2 =
                                    (personBehaviour as WalkToInterestCalculator).calculateInterest(connected, person);
                                if (i2 > interest)
                                    interest = i2;
                            }
                        }

                        if (interest > 0.0f && RandomGenerator.Instance().value < interest)
                        {
                            possibleInterestingBlocks[numInterestingAvailableBlocks++] = connected;
                        }
                    }
                }
                else
                {
                    // Among wanderable forward or sideways neighbours, only a blacklist hit makes
                    // a block prohibited. The normal list is capped at three entries.
                    if (!avoidBlock)
                    {
                        if (isProhibited)
                        {
                            possibleProhibitedBlocks[numProhibitedAvailableBlocks++] = connected;
                        }
                        else if (numNormalAvailableBlocks < possibleNormalBlocks.Length)
                        {
                            possibleNormalBlocks[numNormalAvailableBlocks++] = connected;
                        }
                    }
                }
            }
        }

        // preferredBlock is still null at this point. With no normal candidates, the person falls
        // back to a non-prohibited backward block, or else to the prohibited candidates plus the
        // prohibited backward block.
        if (numNormalAvailableBlocks <= 0 && !exists(preferredBlock))
        {
            if (!exists(goodBlock))
            {
                for (int i = 0; i < numProhibitedAvailableBlocks; i++)
                {
                    possibleNormalBlocks[i] = possibleProhibitedBlocks[i];
                }

                numNormalAvailableBlocks = numProhibitedAvailableBlocks;
                preferredBlock = alternativeBlock;
            }
            else
            {
                preferredBlock = goodBlock;
            }
        }

        // Any interesting candidate overrides every earlier choice.
        if (numInterestingAvailableBlocks > 0)
        {
            preferredBlock = possibleInterestingBlocks[
                RandomGenerator.Instance().Range(0, numInterestingAvailableBlocks)];
        }
        else
        {
            // Prohibited candidates are promoted to normal when none exist yet. Once a fallback is
            // chosen, only those the person can wander onto are promoted.
            if (numNormalAvailableBlocks <= 0)
            {
                for (int i = 0; i < numProhibitedAvailableBlocks; i++)
                {
                    Block block = possibleProhibitedBlocks[i];
                    if (!exists(preferredBlock) || person.canWanderOnto(person.currentBlock, block))
                    {
                        possibleNormalBlocks[numNormalAvailableBlocks] = block;
                        numNormalAvailableBlocks++;
                    }
                }
            }

            // A block returned by pickWanderBlock replaces the fallback.
            var pickedNext = person.pickWanderBlock(possibleNormalBlocks, numNormalAvailableBlocks,
                possibleProhibitedBlocks, numProhibitedAvailableBlocks);
            if (exists(pickedNext))
            {
                preferredBlock = pickedNext;
            }
        }

        // With nothing chosen and failIfNoBlockFound false, the person stays on its current block,
        // which the early return guarantees exists.
        if (!exists(preferredBlock))
        {
            if (failIfNoBlockFound)
            {
                return Result.FAILED;
            }
            else if (exists(person.currentBlock))
            {
                preferredBlock = person.currentBlock;

                // An employee stuck inside its multi-patch zone on a connected block voices this
                // thought at most once per cooldown period.
                if (person is Employee)
                {
                    Employee employee = person as Employee;
                    if (employee.assignedToZone != null &&
                        employee.assignedToZone.getLandPatchesCount() > 1
                        && employee.assignedToZone.contains(preferredBlock.centerPosition)
                        && !employee.hasCooldownOn(Person.Cooldown.COOLDOWN_BLOCKED_BY_ZONE_THOUGHT)
                        && preferredBlock.getConnected().Length != 0)
                    {
                        employee.think(new Thought(I18N.GetString("The zone I'm assigned to doesn't allow me to go anywhere!"), Thought.Emotion.INFO, null));
                        employee.setCooldownOn(Person.Cooldown.COOLDOWN_BLOCKED_BY_ZONE_THOUGHT, 10 * 60);
                    }
                }
            }
            else if (exists(person.previousBlock) && person.canWanderOnto(null, person.previousBlock))
            {
                preferredBlock = person.previousBlock;
            }
        }

        // The dot compares the last step with the reversed next step. Going straight gives 1,
        // turning sideways gives 0, and reversing gives -1.
        if (exists(person.previousBlock))
        {
            float dot = TileVector3.Dot(person.previousBlock.tilePosition - person.currentBlock.tilePosition,
                person.currentBlock.tilePosition - preferredBlock.tilePosition);
            // On a turn, the blacklist is rebuilt. For example, walking from (0,0) to (1,0) and
            // then turning to (1,1) gives dir (0,1). That blacklists the block at (0,1) and then
            // (0,2), as long as each is connected in sequence and is not an AttractionPlatform.
            if (Mathf.Abs(dot) < 1)
            {
                person.walkToPositionBlackList[0] = null;
                person.walkToPositionBlackList[1] = null;

                var dir = (Vector3) (preferredBlock.tilePosition - person.currentBlock.tilePosition);
                Block b = GameController.Instance.park.blockData.getBlock(person.previousBlock.centerPosition + dir);
                if (exists(b) && !(b is AttractionPlatform) && person.previousBlock.isConnectedTo(b))
                {
                    person.walkToPositionBlackList[0] = b;
                    Block b2 = GameController.Instance.park.blockData.getBlock(b.centerPosition + dir);
                    if (exists(b2) && !(b2 is AttractionPlatform) && b.isConnectedTo(b2))
                    {
                        person.walkToPositionBlackList[1] = b2;
                    }
                }
            }
            else if (dot < 0)
            {
                // Reversing direction clears the blacklist. Going straight leaves it unchanged.
                person.walkToPositionBlackList[0] = null;
                person.walkToPositionBlackList[1] = null;
            }
        }

        dataContext.set(outBlock, preferredBlock);

        return Result.SUCCESS;
    }
}
