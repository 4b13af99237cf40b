/*
 * Shared behaviour for park staff: costumes, zone assignment, tiredness and rest, training,
 * experience levels and patrol wandering. Subclasses supply the job name, task statistics, the
 * experience formula and a table of block visit times. onReachedNewBlock writes visit times into
 * that table, and pickWanderBlock reads them back to favour paths not walked recently. Staff and
 * training rooms come from getClosestReachableUtilityBuildings, which ranks reachable buildings by
 * squared distance to their entrance. Finished tasks and training go through
 * raiseOnCompletedTasksStatChanged, which recomputes the experience level before notifying
 * listeners; that level in turn scales stamina.
 */
using Parkitect.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Employee : Person
{
    public abstract string getJobName();

    public abstract string getCompletedTasksString();

    /// <summary>
    /// Returns the visit-time table for this job type, keyed by block objectID and holding the
    /// ThreadTime.time of the last visit. The subclass decides which table, so staff of one job
    /// share it.
    /// </summary>
    protected abstract Dictionary<uint, double> getLastVisitedBlockTimes();

    /// <summary>
    /// May return a fraction; onExperienceChanged floors it and clamps it to 0..maxExperienceLevel.
    /// </summary>
    public abstract float calculateExperienceLevel();

    public abstract float calculateTrainingUnitsRequiredForNextLevel();

    /// <summary>
    /// Copies the costume colours into the CustomColors slots from index 2 on. The park may hold an
    /// override list for this costume's reference name. Nothing happens without a CustomColors
    /// component.
    /// </summary>
    public void updateCustomColors()
    {
        CustomColors customColors = GetComponent<CustomColors>();
        if (customColors != null)
        {
            string referenceName = costume.getReferenceName();
            Color[] sourceColors = costume.customColors;
            if (gameController.park.employeeCostumeNameColorAssoc.ContainsKey(referenceName))
            {
                sourceColors = gameController.park.employeeCostumeNameColorAssoc[referenceName];
            }
            Color[] colors = customColors.getColors();
            for (int i = 0; i < sourceColors.Length; i++)
            {
                // Source colour i goes to slot i+2, so the first two slots are left alone.
                // Example: 3 source colours and 4 slots fill slots 2 and 3, and the third colour
                // is dropped.
                int slot = i + 2;
                if (slot >= colors.Length)
                {
                    break;
                }
                colors[slot] = sourceColors[i];
            }
            customColors.apply();
        }
    }

    /// <summary>
    /// A null costume is ignored. The mesh animations are refreshed even when the costume is
    /// unchanged. A real change swaps the animator controller and, once initialised, rebuilds the
    /// worn items.
    /// </summary>
    public void applyCostume(EmployeeCostume costume)
    {
        if (costume == null)
        {
            return;
        }
        meshAnimations = costume.meshAnimations;
        // Returning here means Initialize's call with the current costume only refreshes
        // meshAnimations.
        if (this.costume == costume)
        {
            return;
        }
        this.costume = costume;
        animator.runtimeAnimatorController = costume.animatorController;
        // Before initialisation only the costume and controller are stored; wearables and hair are
        // built later.
        if (hasBeenInitialized)
        {
            foreach (Product product in removeFromInventory<WearableProduct>())
            {
                product.Kill();
            }
            // The transform hierarchy is deoptimised before new wearables are spawned, and
            // stitchAndOptimize runs after them.
            AnimatorUtility.DeoptimizeTransformHierarchy(gameObject);
            // Seeding with objectID makes the random wearable picks repeat the same way for one
            // employee each time the costume is changed.
            spawnWearables(new System.Random((int)objectID));
            stitchAndOptimize();
            instantiateHairstyle();
            updateCustomColors();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Needs at least one entry in costumes.
        applyCostume(costumes[0]);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Staff walk twice the base distance before tiring; getUnitsToWalkUntilTired adds the
        // stamina bonus on top.
        unitsToWalkUntilTired *= 2;
        // Only freshly hired staff get an entry time and initial colours; loaded ones keep their
        // saved state.
        if (!isDeserialized)
        {
            parkEnterTime = ParkInfo.ParkTime;
            updateCustomColors();
        }
        gameController.park.addEmployee(this);
        lockMouthTo(PeopleFaceMaterialManager.MouthType.HAPPY);
        applyCostume(costume);
    }

    protected override void onKill()
    {
        base.onKill();
        gameController.park.removeEmployee(this);
    }

    /// <summary>
    /// Runs the per-block checks in order: record the visit, go back to the assigned zone, go to a
    /// staff room if too tired, go to a training room if training. It does nothing while busy or
    /// when the block is not a Path.
    /// </summary>
    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();

        if (isBusy() || currentBlock as Path==null)
            return;
        
        // Feeds the patrol weighting in pickWanderBlock.
        getLastVisitedBlockTimes()[currentBlock.objectID] = ThreadTime.time;
		
        if (needsToReturnToAssignedZone())
        {
            WalkToZoneBehaviour walkToZoneBehaviour = getBehaviour<WalkToZoneBehaviour>();
            
            walkToZoneBehaviour.targetZone = assignedToZone;
            changeBehaviour(walkToZoneBehaviour, false);
        }
        if (isTooTiredToWork() && !hasCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_STAFFROOM))
        {
            walkToStaffRoom();
        }
        if (isTraining && !hasCooldownOn(Person.Cooldown.COOLDOWN_GO_TO_TRAININGROOM)) {
            walkToTrainingRoom();
        }
    }

    /// <summary>
    /// True only when a zone is assigned, the zone cooldown has expired, the employee stands on a
    /// path, and that path's centre is outside the zone.
    /// </summary>
    private bool needsToReturnToAssignedZone()
    {
        return assignedToZone != null && !hasCooldownOn(Cooldown.COOLDOWN_GO_TO_ZONE) && currentBlock as Path!=null && !assignedToZone.contains(currentBlock.centerPosition);
    }

    public bool canWorkOnJob()
    {
        return !isBusy() && !isTooTiredToWork();
    }

    public virtual bool isVisibleInEmployeeOverviewPanel()
    {
        return true;
    }

    /// <summary>
    /// Experience level scaled to 0..0.5; level 3 gives 3/9 * 0.5 ≈ 0.167 and level 9 gives 0.5.
    /// </summary>
    private float getStaminaBonus()
    {
        return getNormalizedExperienceLevel() * 0.5f;
    }

    public virtual string getAdditionalStatsText()
    {
        return I18N.GetString("Stamina: {0}", new object[]
        {
            "+" + TextUtility.formatPercentage(getStaminaBonus(), 0)
        });
    }

    /// <summary>
    /// Example: a base of 1000 units at level 9 gives floor(1000 * 1.5) = 1500.
    /// </summary>
    public override int getUnitsToWalkUntilTired()
    {
        return Mathf.FloorToInt(base.getUnitsToWalkUntilTired()*(1f + getStaminaBonus()));
    }

    public override float calculateRestingInterest()
    {
        // Returns zero unless the staff-room cooldown is running; only then does the base resting
        // interest apply.
        return !hasCooldownOn(Cooldown.COOLDOWN_GO_TO_STAFFROOM) ? 0f : base.calculateRestingInterest();
    }

    public bool isTooTiredToWork()
    {
        return Tiredness > tirednessThresholdIsTired;
    }

    public override bool canLeavePark()
    {
        return true;
    }

    public override bool canDespawn()
    {
        return false;
    }

    /// <summary>
    /// Adds two limits to the base rule. An employee may not step from a guest entrance inside the
    /// park onto terrain outside it. An employee standing on a path inside the assigned zone may
    /// not step onto a block outside it.
    /// </summary>
    public override bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        if (!base.canWanderOnto(fromBlock, toBlock))
        {
            return false;
        }
        // The toBlock test uses the Unity object truth check, so a missing or destroyed target
        // skips this part.
        if (fromBlock as GuestEntrance!=null && toBlock)
        {
            LandPatch fromTerrain = gameController.park.getTerrain(fromBlock.centerPosition);
            LandPatch toTerrain = gameController.park.getTerrain(toBlock.centerPosition);
            if (fromTerrain != null && toTerrain != null && fromTerrain.BelongsToPark && !toTerrain.BelongsToPark)
            {
                return false;
            }
        }
        return !(fromBlock as Path!=null && assignedToZone != null && assignedToZone.contains(currentPosition) && !assignedToZone.contains(toBlock.centerPosition));
    }

    /// <summary>
    /// Employee paths cost 1% of normal, so routes prefer them strongly. A directional shop with at
    /// least two connections costs 1000 times as much when entered from its front side.
    /// </summary>
    public override float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
    {
        if (toBlock as EmployeePath!=null)
        {
            return 0.01f;
        }
        if (toBlock as Shop!=null)
        {
            Shop shop = toBlock as Shop;
            if (shop.walkableFlag == Block.WalkableFlagType.DIRECTIONAL && shop.getConnected().Length >= 2)
            {
                // The direction points from the shop to the block being left, flattened to the
                // horizontal. Example: a shop facing +z with the previous block at +z gives a dot
                // of 1, so the front entry is penalised.
                Vector3 entryDirection = fromBlock.centerPosition - toBlock.centerPosition;
                entryDirection.y = 0f;
                entryDirection.Normalize();
                float frontDot = Vector3.Dot(toBlock.cachedTransform.forward, entryDirection);
                if (frontDot > 0f)
                {
                    return 1000f;
                }
            }
        }
        return base.pathfindingCostsMultiplier(fromBlock, toBlock);
    }

    protected override BodyPartsContainer getBodyPartsContainer()
    {
        // The female set is used when the employee is female and the costume has one, or when the
        // costume has no male set; otherwise the male set.
        return (gender == Gender.FEMALE && costume.bodyPartsFemale || !costume.bodyPartsMale)
            ? costume.bodyPartsFemale : costume.bodyPartsMale;
    }

    /// <summary>
    /// Setting the same zone again does nothing, so both events fire only on a real change.
    /// </summary>
    public void setAssignedToZone(Zone zone)
    {
        if (assignedToZone == zone)
        {
            return;
        }
        assignedToZone = zone;
        OnAssignedToZoneChanged.raise();
        EventManager.Instance.RaiseOnEmployeeAssignedToZone(this, zone);
    }

    /// <summary>
    /// The experience level is recomputed before the event is raised, so listeners see the new
    /// level.
    /// </summary>
    protected void raiseOnCompletedTasksStatChanged()
    {
        onExperienceChanged();
        OnCompletedTasksStatChanged.raise();
    }

    public override bool onOpenInfoWindow()
    {
        UIWindowsController.Instance.spawnWindowFromPrefab<EmployeeInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.employeeInfoWindowGO, this).setObject(this);
        return true;
    }

    /// <summary>
    /// Collects reachable buildings of type T, keyed by squared distance from the current position
    /// to the entrance. SortedList keys must be unique, so a second building at exactly the same
    /// distance is skipped.
    /// </summary>
    private SortedList<float, T> getClosestReachableUtilityBuildings<T>() where T : UtilityBuilding
    {
        SortedList<float, T> sortedList = new SortedList<float, T>();
        IList<UtilityBuilding> utilityBuildings = gameController.park.getUtilityBuildings();
        for (int i = 0; i < utilityBuildings.Count; i++)
        {
            UtilityBuilding utilityBuilding = utilityBuildings[i];
            if (utilityBuilding as T != null && ConnectivityMapper.Instance.canReach(this, currentPosition, utilityBuilding.entrance.centerPosition))
            {
                float sqrMagnitude = (currentPosition - utilityBuilding.entrance.centerPosition).sqrMagnitude;
                if (!sortedList.ContainsKey(sqrMagnitude))
                {
                    sortedList.Add(sqrMagnitude, utilityBuilding as T);
                }
            }
        }
        return sortedList;
    }

    private T getClosestReachableUtilityBuilding<T>() where T : UtilityBuilding
    {
        SortedList<float, T> closestReachableUtilityBuildings = getClosestReachableUtilityBuildings<T>();
        if (closestReachableUtilityBuildings.Count > 0)
        {
            // Values[0] has the smallest key, which is the nearest entrance.
            return closestReachableUtilityBuildings.Values[0];
        }
        return null;
    }

    /// <summary>
    /// With no reachable staff room the employee voices a sad thought. The 120 cooldown then stops
    /// onReachedNewBlock from retrying on every block.
    /// </summary>
    private void walkToStaffRoom()
    {
        StaffRoom closestReachableUtilityBuilding = getClosestReachableUtilityBuilding<StaffRoom>();
        if (closestReachableUtilityBuilding != null)
        {
            WalkToStaffRoomBehaviour behaviour = getBehaviour<WalkToStaffRoomBehaviour>();
            behaviour.staffRoom = closestReachableUtilityBuilding;
            changeBehaviour(behaviour, false);
            return;
        }
        think(new Thought(
            I18N.GetString("There are no staff rooms!"),
            Thought.Emotion.SAD,
            gameController.park
        ));
        setCooldownOn(Cooldown.COOLDOWN_GO_TO_STAFFROOM, 120);
    }

    /// <summary>
    /// Walks the buildings nearest first and returns the first unoccupied one, or null.
    /// </summary>
    public TrainingRoom getReachableUnoccupiedTrainingRoom()
    {
        SortedList<float, TrainingRoom> closestReachableUtilityBuildings = getClosestReachableUtilityBuildings<TrainingRoom>();
        foreach (TrainingRoom tr in closestReachableUtilityBuildings.Values)
        {
            if (!tr.isOccupied())
            {
                return tr;
            }
        }
        return null;
    }

    private void walkToTrainingRoom()
    {
        // At the top level training stops, even if isTraining stays true.
        if (experienceLevel >= maxExperienceLevel)
        {
            return;
        }
        TrainingRoom tr = getReachableUnoccupiedTrainingRoom();
        if (tr == null)
        {
            think(new Thought(
                I18N.GetString("All training rooms are occupied!"),
                Thought.Emotion.SAD,
                gameController.park
            ));
            // The cooldown of 180 holds off the next search, just as for staff rooms.
            setCooldownOn(Cooldown.COOLDOWN_GO_TO_TRAININGROOM, 180);
            return;
        }
        WalkToTrainingRoomBehaviour behaviour = getBehaviour<WalkToTrainingRoomBehaviour>();
        behaviour.trainingRoom = tr;
        changeBehaviour(behaviour, false);
    }

    /// <summary>
    /// Charges trainingUnitCost per unit as a staff-training transaction. Example: 0.5 units cost
    /// 37.5. It then recomputes the level through raiseOnCompletedTasksStatChanged.
    /// </summary>
    public void receiveTraining(float deltaTrainingUnits)
    {
        trainingUnitsReceived += deltaTrainingUnits;
        float amount = -trainingUnitCost * deltaTrainingUnits;
        gameController.park.parkInfo.moneyTransaction(amount, MonthlyTransactions.Transaction.STAFF_TRAINING);
        raiseOnCompletedTasksStatChanged();
    }

    /// <summary>
    /// Turning training on sends the employee to a room straight away; turning it off only raises
    /// the events.
    /// </summary>
    public void setIsTraining(bool isTraining)
    {
        if (this.isTraining == isTraining)
        {
            return;
        }
        this.isTraining = isTraining;
        if (isTraining)
        {
            walkToTrainingRoom();
        }
        OnIsTrainingChanged.raise();
        EventManager.Instance.RaiseOnEmployeeTrainingStateChanged(this);
    }

    public virtual RectTransform getSettingsUIPanel()
    {
        return null;
    }

    /// <summary>
    /// The string is built once and then reused from __jobAndName.
    /// </summary>
    public override string getJobAndName()
    {
        if (__jobAndName == null)
        {
            __jobAndName = getJobName() + " " + getName();
        }
        return __jobAndName;
    }

    public virtual RectTransform getTasksUIPanel()
    {
        return null;
    }

    public override PersonStatus getStatus()
    {
        PersonStatus status = base.getStatus();
        if (isTooTiredToWork())
        {
            status.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
            status.text += " (" + I18N.GetString("Too tired to work") + ")";
        }
        return status;
    }

    public override bool isEmployee()
    {
        return true;
    }

    /// <summary>
    /// Chooses the next block by weight. Behaviour interests on the allowed blocks come first, then
    /// interests on prohibited blocks, and last the patrol age of the allowed blocks. Returns null
    /// only when both counts are below one.
    /// </summary>
    public override Block pickWanderBlock(Block[] blocks, int blockCount, Block[] prohibitedBlocks, int prohibitedBlockCount)
    {
        if (blockCount < 1 && prohibitedBlockCount < 1)
        {
            return null;
        }
        Block[] candidates = blocks;
        int candidateCount = blockCount;
        // wanderProbabilities is a shared scratch buffer of three entries indexed by block
        // position, so it is cleared on each call.
        wanderProbabilities[0] = 0f;
        wanderProbabilities[1] = 0f;
        wanderProbabilities[2] = 0f;
        bool hasInterest = false;
        for (int i = 0; i < blockCount; i++)
        {
            foreach (PersonBehaviour personBehaviour in behaviours)
            {
                if (personBehaviour as WalkToInterestCalculator != null)
                {
                    float interest = (personBehaviour as WalkToInterestCalculator).calculateInterest(blocks[i], this);
                    if (interest > wanderProbabilities[i])
                    {
                        wanderProbabilities[i] = interest;
                        hasInterest = true;
                        // This break leaves only the behaviour loop for the current block; the
                        // remaining blocks are still scored.
                        if (interest >= 1f)
                        {
                            break;
                        }
                    }
                }
            }
        }
        // Prohibited blocks are scored only if no allowed block drew any interest. A positive
        // score switches the candidate set to the prohibited blocks.
        if (!hasInterest)
        {
            for (int j = 0; j < prohibitedBlockCount; j++)
            {
                foreach (PersonBehaviour personBehaviour in behaviours)
                {
                    if (personBehaviour as WalkToInterestCalculator != null)
                    {
                        float interest = (personBehaviour as WalkToInterestCalculator).calculateInterest(prohibitedBlocks[j], this);
                        if (interest > wanderProbabilities[j])
                        {
                            candidates = prohibitedBlocks;
                            candidateCount = prohibitedBlockCount;
                            wanderProbabilities[j] = interest;
                            hasInterest = true;
                            if (interest >= 1f)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        // Patrol weighting: the time since the last recorded visit, capped at maxPatrolAgeRating
        // and squared. A block never visited gets the cap, 1800² = 3,240,000. A block visited 30
        // time units ago gets 900, so unvisited paths win almost always.
        if (!hasInterest)
        {
            Dictionary<uint, double> lastVisitedBlockTimes = getLastVisitedBlockTimes();
            for (int k = 0; k < blockCount; k++)
            {
                float patrolAge = maxPatrolAgeRating;
                double lastVisitTime = 0.0;
                if (lastVisitedBlockTimes.TryGetValue(blocks[k].objectID, out lastVisitTime))
                {
                    patrolAge = Mathf.Min(Mathf.Abs((float)(lastVisitTime - ThreadTime.time)), maxPatrolAgeRating);
                }
                wanderProbabilities[k] = patrolAge * patrolAge;
            }
        }
        float totalWeight = 0f;
        for (int l = 0; l < candidateCount; l++)
        {
            totalWeight += wanderProbabilities[l];
        }
        if (totalWeight <= 0f)
        {
            // With no positive weight, a uniform random candidate is chosen.
            return candidates[RandomGenerator.Instance().Range(0, candidateCount)];
        }
        // Roulette pick. Example: weights 1 and 3 give a total of 4; a roll of 2.5 becomes 1.5
        // after the first entry and -1.5 after the second, so index 1 is chosen.
        float remainingWeight = RandomGenerator.Instance().Range(0f, totalWeight);
        for (int m = 0; m < candidateCount; m++)
        {
            remainingWeight -= wanderProbabilities[m];
            if (remainingWeight <= 0f)
            {
                return candidates[m];
            }
        }
        // Covers rounding leaving remainingWeight above zero after the loop.
        if (blockCount > 0)
        {
            // Takes the last allowed block rather than a candidate.
            return blocks[blockCount - 1];
        }
        return null;
    }

    /// <summary>
    /// Floors and clamps the subclass level to 0..9. Only an increase triggers the happy thought
    /// and the level-up particles; a drop changes the level silently.
    /// </summary>
    private void onExperienceChanged()
    {
        int previousLevel = experienceLevel;
        experienceLevel = Mathf.Clamp(Mathf.FloorToInt(calculateExperienceLevel()), 0, maxExperienceLevel);
        if (experienceLevel > previousLevel)
        {
            think(new Thought(
                I18N.GetString("I'm doing a great job!"),
                Thought.Emotion.HAPPY,
                null
            ));
            // Particle spawning is queued onto the main thread, attached to ownTransform, with 10
            // as its extra argument.
            ExecuteOnMainThread.add<ActionGameObjectInstantiateLocal>().set(ScriptableSingleton<AssetManager>.Instance.employeeLevelUpParticlesGO, ownTransform, 10f);
        }
    }

    /// <summary>
    /// Level divided by 9, giving 0..1; the stamina, charm and entertain formulas use this value.
    /// </summary>
    public float getNormalizedExperienceLevel()
    {
        return (float)experienceLevel / (float)maxExperienceLevel;
    }

    public virtual int getMaxExperienceLevel()
    {
        return maxExperienceLevel;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        // The costume is stored by reference name; deserialize resolves it again.
        values.Add("costume", costume.getReferenceName());
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // The costume is restored before base.deserialize runs. An unknown name only logs a
        // warning and leaves the current costume in place.
        if (values.ContainsKey("costume"))
        {
            string costumeName = (string)values["costume"];
            EmployeeCostume savedCostume = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<EmployeeCostume>(costumeName);
            if ((UnityEngine.Object)savedCostume == null)
            {
                Debug.LogWarning("A costume named \"" + costumeName + "\" doesn't exist. Using default.");
            }
            else
            {
                costume = savedCostume;
            }
        }
        base.deserialize(context, values);
    }

    // ----------------------
    //                Fields
    // ----------------------

    public EmployeeCostume[] costumes;

    public int wage;

    /// <summary>
    /// Raised by raiseOnCompletedTasksStatChanged after the level is recomputed.
    /// </summary>
    public MainThreadEvent OnCompletedTasksStatChanged = new MainThreadEvent();

    public MainThreadEvent OnAssignedToZoneChanged = new MainThreadEvent();

    public MainThreadEvent OnIsTrainingChanged = new MainThreadEvent();

    /// <summary>
    /// Accumulated by receiveTraining; the subclass experience formulas read it.
    /// </summary>
    [NonSerialized]
    [Serialized]
    public float trainingUnitsReceived;

    [SerializedReference]
    public Zone assignedToZone
    {
        get;
        private set;
    }

    public EmployeeCostume costume
    {
        get;
        private set;
    }

    [Serialized]
    public int experienceLevel
    {
        get;
        private set;
    }

    [Serialized]
    public bool isTraining
    {
        get;
        private set;
    }

    /// <summary>
    /// Caps the patrol age used in pickWanderBlock before squaring.
    /// </summary>
    private const int maxPatrolAgeRating = 1800;

    private float[] wanderProbabilities = new float[3];

    public bool canBePickedUp = true;

    public bool canBeFired = true;

    public bool canAssignZone = true;

    /// <summary>
    /// Upper bound for experienceLevel and the divisor in getNormalizedExperienceLevel.
    /// </summary>
    private const int maxExperienceLevel = 9;

    public const float trainingUnitDuration = 300f;

    /// <summary>
    /// Money charged per training unit in receiveTraining.
    /// </summary>
    public const float trainingUnitCost = 75f;
}
