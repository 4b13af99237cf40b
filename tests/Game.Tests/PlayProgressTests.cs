using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// What a player's play leaves behind: a won campaign scenario recorded in the campaign progress, a won scenario
/// converted to sandbox, a followed guest's experiences in the notifications, and the achievement progress.
/// </summary>
public class PlayProgressTests
{
    /// <summary>
    /// A campaign scenario (as the campaign map's play button loads it) whose mandatory goal is met is recorded as
    /// completed once won, with its time, but not fully completed while an optional goal is open; the progress
    /// file written is what the campaign map reads on return.
    /// </summary>
    [Fact]
    public void WonCampaignScenarioIsRecorded()
    {
        using InstallFolder install = new InstallFolder("campaign");
        GameController.setupRequiredDirectories();
        double time = ThreadTime.time;
        try
        {
            GameController controller = BlankAssets.newPark();
            controller.isInScenarioEditor = false;
            controller.isCampaignScenario = true;
            Park park = controller.park;
            GoalsController goals = park.scenario.goals;
            goals.addGoal(new OwnedLandGoal { value = 1 });
            goals.addGoal(new ParkTicketsGoal { value = 10, isOptional = true });
            park.getTerrain(new Vector3(8f, 0f, 8f)).Ownership = OwnershipState.OWNED;
            park.triggerOnLandPatchOwnershipsChanged();
            ThreadTime.reset(1000);

            // The park goals tab checks the goals in a single player game.
            goals.checkGoals();

            string guid = park.scenario.guid;
            Assert.True(goals.hasWonScenario);
            CampaignProgress progress = new CampaignProgress(CampaignProgress.campaignProgressFilePath);
            Assert.True(progress.isScenarioCompleted(guid));
            Assert.False(progress.isScenarioFullyCompleted(guid));
            Assert.Equal(1, progress.getTokenCount(guid));
            Assert.Equal(guid, progress.getLastCompletedScenarioGUID());
            Assert.Equal(guid, progress.getLastCompletedScenarioUnlockGUID());
            Assert.Contains("\"requiredTime\":" + ParkInfo.ParkTime, System.Text.Encoding.UTF8.GetString(unzip(CampaignProgress.campaignProgressFilePath)));
            BlankAssets.endPark();
        }
        finally
        {
            ThreadTime.reset(time);
        }
    }

    private static byte[] unzip(string path)
    {
        using MemoryStream output = new MemoryStream();
        using (ICSharpCode.SharpZipLib.GZip.GZipInputStream input = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(File.OpenRead(path)))
        {
            input.CopyTo(output);
        }
        return output.ToArray();
    }

    /// <summary>
    /// Converting a won scenario to sandbox, as the goals tab's button does through the command queue, unlocks all of
    /// its research, hands out the rewards of the goals still open and clears the goals.
    /// </summary>
    [Fact]
    public void ConvertingToSandboxEndsTheScenario()
    {
        Park park = BlankAssets.newPark().park;
        ResearchRule rule = new ResearchRule { name = "Bench" };
        park.scenario.research.addRule(rule);
        OwnedLandGoal goal = new OwnedLandGoal { value = 3 };
        TerrainGoalReward land = new TerrainGoalReward();
        land.setup();
        land.terrain.add(0, 1, 0, 1);
        goal.addReward(land);
        park.scenario.goals.addGoal(goal);

        CommandController.Instance.addCommand(new ScenarioConvertToSandboxCommand());

        Assert.True(park.settings.isSandboxMode);
        Assert.True(rule.canUnlock);
        Assert.Equal(4, park.getOwnedLandTilesCount());
        Assert.Equal(0, park.scenario.goals.goalCount);
        BlankAssets.endPark();
    }

    /// <summary>
    /// Once the guest info window turns a guest's experience notifications on, each experience it logs raises a
    /// notification with the experience's description, added to the notification bar on the main thread.
    /// </summary>
    [Fact]
    public void FollowedGuestsExperiencesAreNotified()
    {
        Park park = BlankAssets.newPark().park;
        park.getTerrain(new Vector3(8f, 0f, 8f)).Ownership = OwnershipState.OWNED;
        ExecuteOnMainThread.actionQueue.Clear();
        // The guest enters the park where it spawns, unnoticed.
        Guest guest = park.spawnGuest();
        Assert.Single(guest.experienceLog.getExperiences());
        Assert.Empty(ExecuteOnMainThread.actionQueue.OfType<ActionTriggerNotification>());

        CommandController.Instance.addCommand(new GuestChangeTriggerExperienceNotifications(guest, true));
        guest.onLeavePark();

        ActionTriggerNotification action = Assert.Single(ExecuteOnMainThread.actionQueue.OfType<ActionTriggerNotification>());
        Assert.Equal(guest.getNameForUI(), action.notification.headerText);
        Assert.Equal("Left the park", action.notification.additionalText);
        Assert.Equal(Parkitect.UI.Notification.Type.PERSON_EXPERIENCE, action.notification.type);
        BlankAssets.endPark();
    }

    /// <summary>
    /// The achievements tracked while a park is played (initialised as the loader starts play) are completed by the
    /// park's events and saved to the progress file, which the achievements tab reads, as the park is left.
    /// </summary>
    [Fact]
    public void AchievementProgressIsSavedAsTheParkIsLeft()
    {
        using InstallFolder install = new InstallFolder("achievements");
        GameController.setupRequiredDirectories();
        IUnlockableAchievement haveMoney = AchievementsTracker.Instance.getAchievement("HAVE_X_MONEY");
        try
        {
            GameController controller = BlankAssets.newPark();
            controller.isInScenarioEditor = false;
            ParkInfo books = controller.park.parkInfo;
            AchievementsTracker.Instance.initialize();
            books.moneyTransaction(10025000f - (float)books.money, MonthlyTransactions.Transaction.LOAN);
            ExecuteOnMainThread.run();

            controller.quitGame();

            Assert.Contains("\"HAVE_X_MONEY\":{\"completed\":true}", File.ReadAllText(AchievementsTracker.achievementsFilePath));
            BlankAssets.endPark();
        }
        finally
        {
            // The achievements are kept for the whole run: unhooked from the events and not completed, as before.
            AchievementsTracker.Instance.deInitialize();
            haveMoney.deserialize(new SerializationContext(SerializationContext.Context.Savegame), new Dictionary<string, object> { { "completed", false } });
        }
    }

    /// <summary>
    /// The shopkeeper achievements' stat, counted as shopkeepers are hired, is known to the stats table by its key.
    /// </summary>
    [Fact]
    public void ShopkeeperStatIsKnownByItsKey()
    {
        Assert.Equal(Stats.TOTAL_SHOPKEEPERS, Stats.getStat(Stats.TOTAL_SHOPKEEPERS).getName());
    }
}
