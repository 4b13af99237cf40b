/*
 * Runs one research team as a timed cycle. The team gathers ideas for 30 seconds of park time,
 * researches a chosen item with speed scaled by budget, then cleans up for 90 seconds and starts
 * again. The controller calls update every frame and supplies candidate items, categories and the
 * completion callback. The team stores only the reference names of its current and previous items
 * and resolves them through the controller. A nested payment processor charges the budget monthly
 * and adds to budgetUsed, which lowers the failure rate. ResearchableStatistic lets park
 * statistics be listed as research items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parkitect.UI;

public class ResearchTeam : SerializedRawObject
{
    /// <summary>
    /// Charges the budget as a monthly research transaction. Nothing is due while the team has
    /// nothing left to research, and a zero budget is due as zero.
    /// </summary>
    private class ResearchPaymentProcessor : PaymentProcessor
    {
        public ResearchTeam team;

        protected override float getMonthlyDueAmount()
        {
            if (team.getState() == State.NO_RESEARCH)
                return 0f;

            return team.getBudget();
        }

        protected override void onPaid(float amount)
        {
            // Accumulated spending drives getFailureRate.
            team.budgetUsed += amount;
        }

        protected override MonthlyTransactions.Transaction getTransactionType()
        {
            return MonthlyTransactions.Transaction.RESEARCH;
        }
    }
    
    public enum State {
        PRE_RESEARCH,
        IN_RESEARCH,
        POST_RESEARCH,
        NO_RESEARCH, // no research left in park
        FAILED
    }

    public const float BUDGET_MAX = 1500f;
    public const float BUDGET_STEP_SIZE = 50f;

    private const float TIME_PREPARE = 30f;
    private const float TIME_CLEANUP = 90f;
    private const float FAILURE_MAX = 0.05f;
    private const float FAILURE_NONE_AFTER = 7000f; // team needs 7000$ of budget until failure is eliminated

    [Serialized]
    private float budget;
    [Serialized]
    public ResearchCategoryType categoryType;
    [Serialized]
    public int teamNumber;
    [Serialized]
    private ResearchPaymentProcessor paymentProcessor;

    [Serialized]
    private float progress;
    [Serialized]
    private float lastStateUpdate;

    [Serialized]
    private State state;
    [Serialized]
    public int hiredTime;

    [Serialized]
    public float budgetUsed;

    [Serialized]
    private string researchItemName;

    [Serialized]
    private string previousResearchItemName;
    [Serialized]
    public int previousResearchCompletionTime;

    private ResearchController researchController;

    /// <summary>
    /// Stores only the reference name; each read looks it up again through the controller, so it
    /// returns null when the name is unset or no longer matches an item.
    /// </summary>
    public ResearchItem researchItem
    {
        get { return this.researchController.getItem(this.researchItemName); }
        set { this.researchItemName = value == null ? null : value.referenceName; }
    }

    public ResearchItem previousResearchItem
    {
        get { return this.researchController.getItem(this.previousResearchItemName); }
        set { this.previousResearchItemName = value == null ? null : value.referenceName; }
    }

    /// <summary>
    /// The team's aim, which can differ from the category of the item in progress after
    /// setCategory; stage names and duration during research come from the item's own category.
    /// </summary>
    public ResearchCategory category
    {
        get
        {
            return this.researchController.getCategory(this.categoryType);
        }
    }

    public string getName()
    {
        return I18N.GetString("Team #{0}", new object[] { teamNumber });
    }

    public delegate void OnStatusUpdatedEventHandler();
    public delegate void OnBudgetChangedEventHandler(float budget);
    public delegate void OnAimChangedEventHandler(ResearchCategoryType categoryType);

    public event OnStatusUpdatedEventHandler onStatusUpdated;
    public event OnAimChangedEventHandler onAimChanged;
    public event OnBudgetChangedEventHandler onBudgetChanged;

    public float getProgress()
    {
        // Reports 1 while cleaning up after success, the stored progress while researching, and 0
        // in every other state.
        if (this.state == State.POST_RESEARCH)
            return 1f;
        else if (state == State.IN_RESEARCH)
            return this.progress;
        else
            return 0f;
    }

    /// <summary>
    /// Maps progress onto equal stage slices and needs a current research item. Example: progress
    /// 0.6 with four stages gives (int)2.4 = 2.
    /// </summary>
    public int getStageIndex()
    {
        ResearchCategory category = this.researchController.getCategory(this.researchItem.category);
        return (int)(this.progress * category.stages.Length);
    }

    public string getStatus()
    {
        // A budget of zero or less reports on hold before any state is checked.
        if (budget <= 0)
            return I18N.GetString("On hold");

        if (this.state == State.NO_RESEARCH)
            return I18N.GetString("Nothing left to research");
        else if(this.state == State.IN_RESEARCH)
        {
            ResearchCategory category = this.researchController.getCategory(this.researchItem.category);
            int index = (int)(this.progress * category.stages.Length);
            return category.stages[index];
        }
        else if (this.state == State.FAILED)
            return I18N.GetString("Research failed! Cleaning up research lab");
        else if (this.state == State.POST_RESEARCH)
            return I18N.GetString("Cleaning up research lab");
        else if (this.state == State.PRE_RESEARCH)
            return I18N.GetString("Gathering ideas");

        return "?";
    }

    /// <summary>
    /// Binds the team to the current scenario's controller, which update needs. A saved item name
    /// that no longer resolves is cleared and the team goes back to gathering ideas. The payment
    /// processor is created only when the save has none, and is linked to this team either way.
    /// </summary>
    public void initialize()
    {
        researchController = GameController.Instance.park.scenario.research;

        if (researchItemName != null && this.researchItem == null)
        {
            researchItemName = null;
            this.setState(State.PRE_RESEARCH);
        }

        if (paymentProcessor == null)
            paymentProcessor = new ResearchPaymentProcessor();

        paymentProcessor.team = this;
        paymentProcessor.initialize();

        if (!isDeserialized)
            this.setState(State.PRE_RESEARCH);
    }

    /// <summary>
    /// Nothing happens before initialize has set the controller, while there is nothing left to
    /// research, or while the budget is zero. In the zero-budget case, IN_RESEARCH progress is
    /// kept.
    /// </summary>
    public void update()
    {
        if (researchController == null)
            return;

        float parkTimeSinceStartInSeconds = ParkInfo.ParkTime;
        float deltaTime = UnityEngine.Time.deltaTime;

        if (state == State.NO_RESEARCH || budget <= 0)
            return;

        switch (this.state)
        {
            case State.PRE_RESEARCH:
                // Waits 30 seconds of park time since the last state change, or since the budget
                // last changed to or from zero.
                if (parkTimeSinceStartInSeconds - lastStateUpdate < TIME_PREPARE)
                    return;
                else
                {
                    List<ResearchItem> researchables = this.researchController.getResearchableItems(this.categoryType);
                    // An empty list parks the team in NO_RESEARCH; only updateResearchableState
                    // brings it back.
                    if (researchables.Count <= 0)
                    {
                        setState(State.NO_RESEARCH);

                        Notification notification = new Notification(I18N.GetString("{0} has nothing left to research in this scenario.", new object[] { getName() }), Notification.Type.RESEARCH);
                        notification.OnClick += () =>
                        {
                            var researchWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ResearchWindow>(ScriptableSingleton<UIAssetManager>.Instance.researchWindowGo);
                            researchWindow.windowFrame.openTabByTag(Parkitect.UI.UITabSettings.TabTag.RESEARCH);
                        };
                        NotificationBar.Instance.addNotification(notification);
                    }
                    else
                    {
                        // determineResearch needs a non-empty list, which this branch guarantees.
                        this.researchItem = this.determineResearch(researchables);
                        this.progress = 0f;
                        this.setState(State.IN_RESEARCH);
                    }
                }
                break;
            case State.IN_RESEARCH:
                ResearchCategory category = this.researchController.getCategory(this.researchItem.category);

                int oldStageIndex = getStageIndex();

                // Each frame adds deltaTime divided by the budget-scaled duration, clamped to at
                // most 1. Example: duration 612 and deltaTime 0.02 add about 0.0000327.
                this.progress += Mathf.Clamp01(deltaTime / getDuration(category));

                if (this.progress >= 1f)
                {
                    // The callback runs while researchItem is still set, because it needs the
                    // item; only then is the item moved to previousResearchItem and cleared.
                    this.researchController.handleResearchCompleted(this, researchItem);
                    this.previousResearchItem = this.researchItem;
                    this.previousResearchCompletionTime = ParkInfo.ParkTime;
                    this.researchItem = null;
                    this.progress = 1f;
                    this.setState(State.POST_RESEARCH);
                }
                else
                {
                    // Listeners hear about progress only when the stage index changes, not every
                    // frame.
                    if (this.getStageIndex() != oldStageIndex)
                    {
                        if (onStatusUpdated != null)
                            onStatusUpdated();
                    }
                }
                break;
            case State.POST_RESEARCH:
            case State.FAILED:
                // Success and failure share the 90-second cleanup wait before returning to
                // PRE_RESEARCH with progress reset.
                if (parkTimeSinceStartInSeconds - lastStateUpdate < TIME_CLEANUP)
                    return;
                else
                {
                    this.progress = 0f;
                    this.setState(State.PRE_RESEARCH);
                }
                break;
        }
    }

    /// <summary>
    /// Shop teams first try to pick a toilet, then a food shop, then a drink shop when none of that
    /// kind is unlocked. All other cases pick uniformly at random from items.
    /// </summary>
    private ResearchItem determineResearch(List<ResearchItem> items)
    {
        if (categoryType == ResearchCategoryType.SHOPS)
        {
            var prefabs = ScriptableSingleton<AssetManager>.Instance.getShopObjects();
            var shops = new List<Shop>(prefabs.Count);
            foreach (var shop in prefabs)
            {
                if (shop.isResearchableInPark())
                    shops.Add(shop);
            }

            //toilets first
            if (items.Any(i => ScriptableSingleton<AssetManager>.Instance.getPrefab<SerializedMonoBehaviour>(i.referenceName) is Toilet))
            {
                var researchableToilet = default(Toilet);
                bool foundUnlockedToilet = false;
                var rnd=RandomGenerator.Instance().Range(0, shops.Count);
                for (var i = 0; i < shops.Count; i++)
                {
                    var index = (i + rnd) % shops.Count;
                    var toilet = shops[index] as Toilet;
                    if (toilet == null)
                        continue;

                    var referenceName = toilet.getResearchReferenceName();
                    if (this.researchController.isUnlocked(referenceName))
                    {
                        foundUnlockedToilet = true;
                        break;
                    }
                    else if (this.researchController.isResearchable(referenceName))
                        researchableToilet = toilet;
                }

                if (!foundUnlockedToilet && researchableToilet != null)
                {
                    return this.researchController.getItem(researchableToilet.getResearchReferenceName());
                }
            }

            // Only product shops that need a shopkeeper and are among the candidates can be
            // chosen. A shop is chosen when its total effect on hunger or thirst is below the
            // lowest seen so far, starting from 0, so the most negative total wins. Example:
            // hunger totals -20 and -35 pick the -35 shop. Unlocked shops mark food or drink as
            // covered, and the scan stops once both are.
            var cheapestFoodShop = default(ProductShop);
            var cheapestDrinkShop = default(ProductShop);
            
            var minHungerPrice = 0f;
            
            var minThirstPrice = 0f;

            var foodUnlocked = false;
            var drinkUnlocked = false;
            var start = RandomGenerator.Instance().Range(0, shops.Count);
            for (var i = 0; i < shops.Count; i++)
            {
                var index = (i + start) % shops.Count;
                var shop = shops[index] as ProductShop;
                if (shop == null || !shop.requiresShopkeeper)
                    continue;

                var productShopResearchName = shop.getResearchReferenceName();
                if (this.researchController.isUnlocked(productShopResearchName))
                {
                    if (shop.checkCanSellProductsAffectingStat(ConsumableEffect.AffectedStat.HUNGER, -1) && !foodUnlocked)
                        foodUnlocked = true;
                    if (shop.checkCanSellProductsAffectingStat(ConsumableEffect.AffectedStat.THIRST, -1) && !drinkUnlocked)
                        drinkUnlocked = true;

                    if (foodUnlocked && drinkUnlocked)
                        break;
                }

                if (!items.Any(it => it.referenceName == productShopResearchName))
                    continue;

                if (!foodUnlocked && shop.getTotalStatEffect(ConsumableEffect.AffectedStat.HUNGER) < minHungerPrice)
                {
                    cheapestFoodShop = shop;
                    minHungerPrice = shop.getTotalStatEffect(ConsumableEffect.AffectedStat.HUNGER);
                }

                if (!drinkUnlocked && shop.getTotalStatEffect(ConsumableEffect.AffectedStat.THIRST) < minThirstPrice)
                {
                    cheapestDrinkShop = shop;
                    minThirstPrice = shop.getTotalStatEffect(ConsumableEffect.AffectedStat.THIRST);
                }
            }

            // Food is preferred over drink when neither is covered yet.
            if (!foodUnlocked && cheapestFoodShop != null)
            {
                return this.researchController.getItem(cheapestFoodShop.getResearchReferenceName());
            }

            if (!drinkUnlocked && cheapestDrinkShop != null)
            {
                return this.researchController.getItem(cheapestDrinkShop.getResearchReferenceName());
            }
        }

        // Uniform random choice; items holds at least one entry when called from update.
        var researchedItems = items;
        
        var researchedItem = researchedItems[RandomGenerator.Instance().Range(0, researchedItems.Count)];

        return researchedItem;
    }

    public void kill()
    {
        paymentProcessor.kill();
    }

    public float getBudget()
    {
        return this.budget;
    }

    public void setBudget(float value)
    {
        var oldBudget = budget;
        
        // The wait timer restarts only when the budget moves to or from zero. Example: 0 to 500 or
        // 500 to 0 restarts it; 500 to 1000 does not.
        var resetTimer = (!this.budget.Equals(value) && (this.budget.Equals(0f) || value.Equals(0f)));
        
        this.budget = value;
        
        if (resetTimer)
        {
            this.lastStateUpdate = ParkInfo.ParkTime;
            this.onStatusUpdated?.Invoke();
        }

        if (oldBudget != budget)
            onBudgetChanged?.Invoke(budget);
    }

    public float getFailureRate()
    {
        // Falls linearly from 0.05 with no budget used to 0 at 7000 or more. Example: 3500 used
        // gives 0.5 × 0.05 = 0.025.
        return Mathf.InverseLerp(FAILURE_NONE_AFTER, 0f, this.budgetUsed) * FAILURE_MAX;
    }

    public State getState()
    {
        return state;
    }

    private void setState(State newState)
    {
        // A switch to the current state is ignored, so lastStateUpdate and the event change only
        // on a real transition.
        if (newState == state)
            return;

        this.state = newState;
        this.lastStateUpdate = ParkInfo.ParkTime;
        if (this.onStatusUpdated != null)
            this.onStatusUpdated();
    }

    /// <summary>
    /// Scales the category duration by a cubic in the budget fraction, clamped to 0..1. Example:
    /// budget 1500 gives fraction 1 and factor -0.43741 + 1.07774 - 1.16033 + 1 = 0.48, so Coasters
    /// take 1275 × 0.48 = 612; budget 750 gives about 0.635; budget 0 gives 1.
    /// </summary>
    private float getDuration(ResearchCategory category)
    {
        var budget = this.budget / ResearchTeam.BUDGET_MAX;

        return category.duration * Mathf.Clamp01(-0.43741f * Mathf.Pow(budget, 3f) + 1.07774f * Mathf.Pow(budget, 2f) - 1.16033f * budget + 1f);
    }

    /// <summary>
    /// A new aim can bring back a team stuck in NO_RESEARCH if the new category has work; research
    /// already in progress continues on its current item.
    /// </summary>
    public void setCategory(ResearchCategoryType newCategory)
    {
        this.categoryType = newCategory;
        updateResearchableState();
        onAimChanged?.Invoke(newCategory);
    }

    public void updateResearchableState()
    {
        // Writes the state directly rather than through setState, so lastStateUpdate keeps its
        // earlier value and no status event is raised.
        if (this.state == State.NO_RESEARCH)
        {
            var researchableItems = this.researchController.getResearchableItems(this.categoryType);
            if (researchableItems.Count > 0)
                this.state = State.PRE_RESEARCH;
        }
    }
}

/// <summary>
/// Turns a park statistic into a research item: always in the STATISTICS category and always
/// researchable in any park, with the reference and display names given at construction.
/// </summary>
public class ResearchableStatistic : IResearchable
{
    private readonly string referenceName;
    private readonly string name;

    public ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.STATISTICS;
    }

    public ResearchableStatistic(string referenceName, string name)
    {
        this.referenceName = referenceName;
        this.name = name;
    }

    public string getResearchReferenceName()
    {
        return this.referenceName;
    }

    public string getResearchName()
    {
        return this.name;
    }

    public bool isResearchableInPark()
    {
        return true;
    }
}
