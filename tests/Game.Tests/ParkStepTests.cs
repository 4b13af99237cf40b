using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// The park's own step as frames run: the calendar's weeks and months, bankruptcy, the weather; and where the player
/// may build. Parks are made as ParkTests makes them, then played from park time 0 as a new park is.
/// </summary>
public class ParkStepTests
{
    /// <summary>
    /// The park's prefab carries its weather, which guests look at as they tick.
    /// </summary>
    private static Park startPlaying(Action<Park> prefab = null)
    {
        ThreadTime.reset(0);
        GameController controller = BlankAssets.newPark(16, prefabPark =>
        {
            WeatherController weather = new GameObject("Weather", typeof(WeatherController)).GetComponent<WeatherController>();
            weather.transform.parent = prefabPark.transform;
            weather.cloudShadows = weather.gameObject.AddComponent<ScreenSpaceCloudShadow>();
            prefab?.Invoke(prefabPark);
        });
        controller.isInScenarioEditor = false;
        controller.park.onNewPark(false);
        // Play begins as the loader begins it once the park is there.
        EventManager.Instance.RaiseOnStartPlayingPark();
        return controller.park;
    }

    private static void runUntil(double parkTime)
    {
        while (ThreadTime.time < parkTime)
        {
            StandIn.EngineLoop.Run(1);
        }
    }

    /// <summary>
    /// Each week change charges the research budget that built up over the week and rates the guests' needs.
    /// </summary>
    [Fact]
    public void WeeksChargeTheResearchBudgetAndRateTheGuestsNeeds()
    {
        double time = ThreadTime.time;
        Park park = startPlaying(prefab => prefab.settings.researchEnabled = true);
        try
        {
            // The scenario lets a statistic be researched, so the team has work and spends its budget.
            ResearchController research = park.scenario.research;
            research.addRule(new ResearchRule { name = "statTotalGuests", canUnlock = true });
            CommandController.Instance.addCommand(new ResearchAddTeamCommand());
            ResearchTeam team = research.getTeams()[0];
            CommandController.Instance.addCommand(new ResearchChangeTeamAimCommand(team, research.getCategories().IndexOf(research.getCategory(ResearchCategoryType.STATISTICS))));
            MonthlyTransactions month = park.parkInfo.getMonthlyTransactions()[0];
            float weeklyBudget = team.getBudget() / 4f;

            runUntil(74);
            Assert.Equal(0f, month.getSum(MonthlyTransactions.Transaction.RESEARCH));
            // 50 guests, the fewest the ratings measure, all as hungry as can be.
            park.getTerrain(new Vector3(8f, 0f, 8f)).Ownership = OwnershipState.OWNED;
            for (int i = 0; i < 50; i++)
            {
                park.spawnGuest().Hunger = 1f;
            }
            Assert.Equal(0.5f, park.parkInfo.RatingHunger);

            runUntil(76);
            Assert.Equal(-weeklyBudget, month.getSum(MonthlyTransactions.Transaction.RESEARCH), 1.0);
            Assert.Equal(0f, park.parkInfo.RatingHunger);
            runUntil(151);
            Assert.Equal(-2 * weeklyBudget, month.getSum(MonthlyTransactions.Transaction.RESEARCH), 1.0);
        }
        finally
        {
            BlankAssets.endPark();
            ThreadTime.reset(time);
        }
    }

    /// <summary>
    /// Each month change closes the month's record with its end balance and ratings and starts the next one; the
    /// loan's interest built up over the month is charged.
    /// </summary>
    [Fact]
    public void MonthsCloseTheirRecordAndChargeTheLoansInterest()
    {
        double time = ThreadTime.time;
        Park park = startPlaying();
        try
        {
            LoanPlan loan = park.loanController.loanPlans[0];
            CommandController.Instance.addCommand(new LoanTakeCommand(loan));
            double balance = park.parkInfo.money;

            runUntil(601);
            List<MonthlyTransactions> months = park.parkInfo.getMonthlyTransactions();
            Assert.Equal(new[] { 1, 2, 3 }, months.Select(m => m.month));
            Assert.Equal(balance, months[0].endOfMonthBalance, 2);
            Assert.Equal(0.5f, months[0].endOfMonthRatingOverall);
            Assert.Equal(-loan.monthlyAmount, months[1].getSum(MonthlyTransactions.Transaction.LOAN_FEES), 1.0);
            Assert.Equal(months[0].endOfMonthBalance + months[1].getProfit(), months[1].endOfMonthBalance, 2);
            Assert.Equal(-loan.monthlyAmount, months[2].getSum(MonthlyTransactions.Transaction.LOAN_FEES), 1.0);
        }
        finally
        {
            BlankAssets.endPark();
            ThreadTime.reset(time);
        }
    }

    /// <summary>
    /// The year's earnings achievement counts the twelve months closed by the year's last month change: twelve months'
    /// revenue that only together reach the tier unlock it then, not before.
    /// </summary>
    [Fact]
    public void TwelveMonthsRevenueUnlocksTheYearsEarningsTier()
    {
        using InstallFolder install = new InstallFolder("achievements");
        GameController.setupRequiredDirectories();
        double time = ThreadTime.time;
        AbstractAchievement tier = (AbstractAchievement)AchievementsTracker.Instance.getAchievement("EARN_X_IN_YEAR_TIER_1");
        Park park = startPlaying();
        try
        {
            AchievementsTracker.Instance.initialize();
            // 850 a month: 11 months make 9350, below the tier's 10000; 12 make 10200.
            for (int month = 0; month < 12; month++)
            {
                runUntil(month * 300 + 1);
                Assert.False(tier.completed);
                park.parkInfo.moneyTransaction(850f, MonthlyTransactions.Transaction.PARK_ADMISSION);
            }
            runUntil(3601);
            Assert.Equal(13, park.parkInfo.getMonthlyTransactions().Count);
            Assert.True(tier.completed);
        }
        finally
        {
            AchievementsTracker.Instance.deInitialize();
            tier.deserialize(new SerializationContext(SerializationContext.Context.Savegame), new Dictionary<string, object> { { "completed", false } });
            BlankAssets.endPark();
            ThreadTime.reset(time);
        }
    }

    /// <summary>
    /// A park in debt gets the countdown from when its money went below zero: back above zero in time it plays on,
    /// and in debt when the countdown runs out the game is over and the game-over menu shown.
    /// </summary>
    [Fact]
    public void ParkInDebtPastTheCountdownIsOver()
    {
        double time = ThreadTime.time;
        UIAssetManager uiAssets = ScriptableSingleton<UIAssetManager>.Instance;
        GameOverMenu gameOverMenu = uiAssets.gameOverMenuGO;
        uiAssets.gameOverMenuGO = new GameObject("GameOverMenu").AddComponent<GameOverMenu>();
        Park park = startPlaying();
        try
        {
            ParkInfo books = park.parkInfo;
            books.moneyTransaction(-(float)books.money - 3000f, MonthlyTransactions.Transaction.CONSTRUCTION);
            runUntil(500);
            books.moneyTransaction(3000f, MonthlyTransactions.Transaction.PARK_ADMISSION);
            runUntil(700);
            Assert.False(park.isGameOver);

            books.moneyTransaction(-1f, MonthlyTransactions.Transaction.CONSTRUCTION);
            runUntil(700 + Global.BANKRUPTCY_COUNTDOWN_DURATION - 1);
            Assert.False(park.isGameOver);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<GameOverMenu>());
            runUntil(700 + Global.BANKRUPTCY_COUNTDOWN_DURATION + 1);
            Assert.True(park.isGameOver);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<GameOverMenu>().Length);
        }
        finally
        {
            BlankAssets.endPark();
            foreach (GameOverMenu menu in UnityEngine.Object.FindObjectsOfType<GameOverMenu>())
            {
                UnityEngine.Object.DestroyImmediate(menu.gameObject);
            }
            uiAssets.gameOverMenuGO = gameOverMenu;
            ThreadTime.reset(time);
        }
    }

    /// <summary>
    /// A new park's weather starts with the park and changes through the month; the park's close and reopen times are
    /// kept as it closes and opens.
    /// </summary>
    [Fact]
    public void NewParksWeatherChangesOverAMonth()
    {
        double time = ThreadTime.time;
        Park park = startPlaying();
        try
        {
            HashSet<float> temperatures = new HashSet<float>();
            for (int second = 1; second < 300; second++)
            {
                runUntil(second);
                temperatures.Add(park.weatherController.Temperature);
            }
            // Four weathers a month, each moving the temperature; the first month's are all sunny.
            Assert.IsType<WeatherController.Sunny>(park.weatherController.Weather);
            Assert.Equal(4, temperatures.Count(t => t != 0f));

            park.setState(Park.State.CLOSING);
            runUntil(300);
            Assert.Equal(299, park.parkInfo.LastCloseTime);
            park.setState(Park.State.OPENED);
            runUntil(301);
            Assert.Equal(300, park.parkInfo.LastReopenedTime);
        }
        finally
        {
            BlankAssets.endPark();
            ThreadTime.reset(time);
        }
    }

    /// <summary>
    /// A path dragged by the player is built on the land the park owns or has building rights for, not on land for
    /// sale; in the scenario editor it is built on every tile.
    /// </summary>
    [Fact]
    public void PathDraggedOverLandForSaleIsBuiltOnlyOnOwnedLand()
    {
        GameController controller = BlankAssets.newPark(12);
        Park park = controller.park;
        try
        {
            for (int x = 1; x <= 10; x++)
            {
                OwnershipState ownership = x == 5 || x == 6 ? OwnershipState.FOR_SALE : x == 8 ? OwnershipState.SUPPORT_RIGHTS : OwnershipState.OWNED;
                park.getTerrain(new Vector3(x, 0f, 2f)).Ownership = ownership;
                park.getTerrain(new Vector3(x, 0f, 4f)).Ownership = ownership;
            }
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(2.5f, 0f, 4.5f), new Vector3(9.5f, 0f, 4.5f), new Color[0], null, false, false, false));
            controller.isInScenarioEditor = false;
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(2.5f, 0f, 2.5f), new Vector3(9.5f, 0f, 2.5f), new Color[0], null, false, false, false));

            Assert.All(Enumerable.Range(2, 8), x => Assert.IsType<Path>(park.blockData.getBlock(new Vector3(x + 0.5f, 0f, 4.5f))));
            Assert.Equal(new[] { 2, 3, 4, 7, 8, 9 }, Enumerable.Range(2, 8).Where(x => park.blockData.getBlock(new Vector3(x + 0.5f, 0f, 2.5f)) is Path));
        }
        finally
        {
            PathTests.cleanup(park);
        }
    }

    /// <summary>
    /// A spawn, placed in the scenario editor, goes on a path on unobtainable land outside the park, not on land for
    /// sale.
    /// </summary>
    [Fact]
    public void SpawnGoesOnAPathOnUnobtainableLand()
    {
        GameController controller = BlankAssets.newPark(12);
        Park park = controller.park;
        Spawn spawn = new GameObject("Spawn").AddComponent<Spawn>();
        try
        {
            park.getTerrain(3, 2).Ownership = OwnershipState.FOR_SALE;
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(2.5f, 0f, 2.5f), new Vector3(3.5f, 0f, 2.5f), new Color[0], null, false, false, false));

            spawn.transform.position = new Vector3(2.5f, 0f, 2.5f);
            Assert.True(spawn.canBuild().result);
            spawn.transform.position = new Vector3(3.5f, 0f, 2.5f);
            Assert.False(spawn.canBuild().result);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(spawn.gameObject);
            PathTests.cleanup(park);
        }
    }
}
