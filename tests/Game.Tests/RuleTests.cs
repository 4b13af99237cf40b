using System.Collections.Generic;
using BehaviourTree;
using UnityEngine;
using Xunit;
using Result = BehaviourTree.Node.Result;

/// <summary>
/// Rules the game's jobs rest on: how behaviour tree nodes go on or stop, scenario goals, monthly histories, loans
/// and a guest's thoughts.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// A node that answers the given results in turn, the last one from then on, and counts its starts.
    /// </summary>
    private class Step : Node
    {
        private readonly Queue<Result> results;
        public int starts;

        public Step(params Result[] results)
        {
            this.results = new Queue<Result>(results);
        }

        public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
        {
            starts++;
        }

        protected override Result run(float deltaTime, DataContext dataContext)
        {
            return results.Count > 1 ? results.Dequeue() : results.Peek();
        }
    }

    private static Result[] ticks(Node node, int count, DataContext context)
    {
        node.initialize(context, false, null);
        Result[] results = new Result[count];
        for (int i = 0; i < count; i++)
        {
            results[i] = node.triggerRun(0.1f, context);
        }
        return results;
    }

    /// <summary>
    /// The composites the behaviours are built of, as a queueing guest's tree combines them.
    /// </summary>
    [Fact]
    public void CompositesGoOnOrStopOnTheirNodesResults()
    {
        DataContext context = new DataContext();
        Result R = Result.RUNNING, S = Result.SUCCESS, F = Result.FAILED;

        // A sequence moves on after a success, succeeds after its last node and fails at a node's failure.
        Node walk = new Sequence(new SetDataContextValueAction("block", 7), new SetDataContextValueAction("position", 2f));
        Assert.Equal(new[] { R, S }, ticks(walk, 2, context));
        Assert.Equal(2f, context.getFloat("position"));
        Step after = new Step(S);
        Assert.Equal(new[] { R, R, F }, ticks(new Sequence(new Step(S), new Step(R, F), after), 3, context));
        Assert.Equal(0, after.starts);

        // A selector falls back to the next node after a failure and fails only when the last one fails.
        Step fallback = new Step(S);
        Assert.Equal(new[] { R, S }, ticks(new Selector(new Step(F), new SetDataContextValueAction("picked", true), fallback), 2, context));
        Assert.True(context.get<bool>("picked"));
        Assert.Equal(0, fallback.starts);
        Assert.Equal(new[] { R, F }, ticks(new Selector(new Step(F), new Step(F)), 2, context));

        // A loop starts its node again on every pass and runs until the node fails; LoopUntilFail ends there as success.
        Step idle = new Step(S);
        Assert.Equal(new[] { R, R, R }, ticks(new Loop(idle), 3, context));
        Assert.Equal(3, idle.starts);
        Assert.Equal(new[] { R, F }, ticks(new Loop(new Step(S, F)), 2, context));
        Assert.Equal(new[] { R, R, S }, ticks(new LoopUntilFail(new Step(S, S, F)), 3, context));
    }

    /// <summary>
    /// As the trash haulers' tree uses it: a failed action goes back to its setup, and only a failed setup ends it.
    /// </summary>
    [Fact]
    public void SetupAndActionSetsUpAgainAfterAFailedActionAndFailsOnlyWithItsSetup()
    {
        DataContext context = new DataContext();
        Result R = Result.RUNNING, F = Result.FAILED;
        Step setup = new Step(Result.SUCCESS, Result.SUCCESS, F);
        Step action = new Step(R, F);
        int failures = 0;
        Node node = new SetupAndAction(setup, action).withFailedHandler(() => failures++);

        Assert.Equal(new[] { R, R, R, R, R, F }, ticks(node, 6, context));
        Assert.Equal(3, setup.starts);
        Assert.Equal(2, action.starts);
        Assert.Equal(1, failures);

        Node done = new SetupAndAction(new SetDataContextValueAction("tile", 1), new SetDataContextValueAction("dumped", true));
        Assert.Equal(new[] { R, Result.SUCCESS }, ticks(done, 2, context));
        Assert.True(context.get<bool>("dumped"));
    }

    /// <summary>
    /// Sales and expenses go to the month in progress; reading the histories later adds the months that passed,
    /// across a new year, and the old months keep their sums.
    /// </summary>
    [Fact]
    public void ShopHistoriesRollOverToNewMonthsAndKeepTheOldOnes()
    {
        double time = ThreadTime.time;
        ShopTransactionHistories histories = new ShopTransactionHistories();
        ThreadTime.reset(100);
        histories.addTransaction("Fries", 2f);
        histories.addTransaction("Cola", 3f);
        histories.addTransaction("Fries", 2f);
        histories.addTransaction(null, -1.5f);

        ThreadTime.reset(950);
        histories.addTransaction("Cola", 4f);
        var months = histories.getHistories();
        Assert.Equal(4, months.Count);
        Assert.True(months[0].isMonth(1, 1) && months[3].isMonth(4, 1));
        Assert.Equal(4f, months[0].getSales("Fries"));
        Assert.Equal(3f, months[0].getSales("Cola"));
        Assert.Equal(5.5f, months[0].totalProfit);
        Assert.Equal(0f, months[2].totalRevenue);
        Assert.Equal(4f, months[3].getSales("Cola"));
        Assert.Equal(0f, months[3].getSales("Fries"));

        ThreadTime.reset(3650);
        months = histories.getHistories();
        Assert.Equal(13, months.Count);
        Assert.True(months[12].isMonth(1, 2));
        ThreadTime.reset(time);
    }

    private static Park startPark()
    {
        GameController controller = BlankAssets.newPark();
        controller.isInScenarioEditor = false;
        return controller.park;
    }

    /// <summary>
    /// Completed goals hand out their rewards once; the scenario is won once every mandatory goal has been held for
    /// the time restraint, optional goals left open.
    /// </summary>
    [Fact]
    public void GoalsRewardOnceAndWinAfterBeingHeld()
    {
        double time = ThreadTime.time;
        Park park = startPark();
        // Other tests' guests may have left work on the queue that delivers the event.
        ExecuteOnMainThread.mainThreadQueue.Clear();
        int won = 0;
        EventManager.OnScenarioWonHandler onWon = () => won++;
        EventManager.Instance.OnScenarioWon += onWon;
        ThreadTime.reset(1000);

        OwnedLandGoal ownLand = new OwnedLandGoal { value = 5 };
        OwnedLandGoal firstTile = new OwnedLandGoal { value = 1, isOptional = true };
        TerrainGoalReward land = new TerrainGoalReward();
        land.setup();
        land.terrain.add(0, 1, 0, 1);
        firstTile.addReward(land);
        ParkTicketsGoal tickets = new ParkTicketsGoal { value = 10, isOptional = true };
        GoalsController goals = new GoalsController { timeRestraint = 600 };
        foreach (IScenarioGoal goal in new IScenarioGoal[] { ownLand, firstTile, tickets })
        {
            goals.addGoal(goal);
        }
        park.getTerrain(new Vector3(8f, 0f, 8f)).Ownership = OwnershipState.OWNED;
        park.triggerOnLandPatchOwnershipsChanged();

        // The optional goal is met and hands out its land, which meets the mandatory goal only after this check.
        goals.checkGoals();
        Assert.True(firstTile.hasBeenWon && firstTile.hasReceivedRewards);
        Assert.Equal(5, park.getOwnedLandTilesCount());
        Assert.False(ownLand.hasBeenWon || goals.hasWonScenario);
        Assert.Equal(600, goals.timeLeft);

        // The hold starts at the first check that finds the mandatory goals met.
        ThreadTime.reset(1300);
        goals.checkGoals();
        ThreadTime.reset(1600);
        goals.checkGoals();
        Assert.Equal(300, goals.timeLeft);
        Assert.False(goals.hasWonScenario);

        ThreadTime.reset(1900);
        goals.checkGoals();
        goals.checkGoals();
        ExecuteOnMainThread.run();
        Assert.True(goals.hasWonScenario);
        Assert.False(tickets.hasBeenWon);
        Assert.Equal(1, won);

        // Goals already met at the first check are held too.
        GoalsController metAtOnce = new GoalsController { timeRestraint = 600 };
        metAtOnce.addGoal(new OwnedLandGoal { value = 5 });
        metAtOnce.checkGoals();
        Assert.False(metAtOnce.hasWonScenario);

        EventManager.Instance.OnScenarioWon -= onWon;
        BlankAssets.endPark();
        ThreadTime.reset(time);
    }

    /// <summary>
    /// A loan adds its amount to the park's money; no more than two run at once; paying back is capped at what is
    /// left, skipped when the park can't afford it, and ends the loan, which can't be taken again.
    /// </summary>
    [Fact]
    public void LoansMoveTheParksMoneyAsTakenAndPaidBack()
    {
        Park park = startPark();
        ParkInfo books = park.parkInfo;
        LoanController loans = park.loanController;
        LoanPlan first = loans.loanPlans[0], second = loans.loanPlans[1], third = loans.loanPlans[2];
        double money = books.money;
        CommandController commands = CommandController.Instance;

        foreach (LoanPlan plan in new[] { first, second, third })
        {
            commands.addCommand(new LoanTakeCommand(plan));
        }
        Assert.True(first.isActive && second.isActive);
        Assert.False(third.isActive);
        Assert.Equal(money + first.amount + second.amount, books.money, 2);
        Assert.Equal(first.amount + second.amount, books.getMonthlyTransactions()[^1].getSum(MonthlyTransactions.Transaction.LOAN), 2);

        commands.addCommand(new LoanRepayCommand(first, first.amount + 1000f));
        Assert.Equal(money + second.amount, books.money, 2);
        Assert.False(first.isActive || first.canBeTaken);
        Assert.Equal(1, loans.totalLoansPayedBack);
        commands.addCommand(new LoanTakeCommand(first));
        commands.addCommand(new LoanTakeCommand(third));
        Assert.False(first.isActive);
        Assert.True(third.isActive);

        books.moneyTransaction(-(float)books.money, MonthlyTransactions.Transaction.CONSTRUCTION);
        commands.addCommand(new LoanRepayCommand(second, 100f));
        Assert.Equal(second.amount, second.amountLeft);

        BlankAssets.endPark();
    }

    /// <summary>
    /// A guest rates prices into happy and angry thoughts, which make its experience rating; neutral ones don't count,
    /// and only the last 30 thoughts are kept.
    /// </summary>
    [Fact]
    public void GuestThoughtsMakeItsExperienceRating()
    {
        Park park = startPark();
        Guest guest = park.spawnGuest();
        Assert.Equal(0.5f, guest.getExperiencesRating());

        Assert.Equal(1f, guest.ratePriceStatisfaction(0f, 2f, "Fries"));
        Assert.Equal(0f, guest.ratePriceStatisfaction(50f, 2f, "Fries"));
        guest.ratePriceStatisfaction(50f, 2f, "Cola");
        guest.think(new Thought("Nice weather"));
        Assert.Equal(Thought.Emotion.ANGRY, guest.thoughts[^2].emotion);
        Assert.Equal(1f / 3f, guest.getExperiencesRating(), 4);

        for (int i = 0; i < 40; i++)
        {
            guest.think(new Thought("Thought " + i, Thought.Emotion.HAPPY));
        }
        Assert.Equal(30, guest.thoughts.Count);
        Assert.Equal("Thought 39", guest.thoughts[^1].text);
        Assert.Equal(41f / 43f, guest.getExperiencesRating(), 4);

        BlankAssets.endPark();
    }
}
