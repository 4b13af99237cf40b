/*
 * Keeps one lazily created tracker that owns every achievement object and persists their progress
 * to a file outside the park save. The constructor builds the fixed list, then applies each line
 * of the file by JSON-deserializing it into the tracker, which hands each achievement the
 * sub-dictionary stored under its name. initialize links each achievement to the current park's
 * controller and lets it start listening. deInitialize stops them, saves, and drops the instance,
 * so the next access to Instance rebuilds the list and rereads the file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class AchievementsTracker : SerializedRawObject
{
    public static AchievementsTracker __instance;
    public static AchievementsTracker Instance
    {
        get
        {
            // Creation happens on first access and includes reading the progress file, so the
            // first call to Instance does disk work.
            if (__instance == null)
            {
                __instance = new AchievementsTracker();
            }

            return __instance;
        }
    }

    public static String achievementsFilePath
    {
        get
        {
            return FilePaths.getFolderPath("prgrs.ach");
        }
    }

    public List<IUnlockableAchievement> achievements
    {
        get; private set;
    }

    private AchievementsTracker()
    {
        // Only achievements in this list are initialized, saved, loaded and found by
        // getAchievement; an instance defined in Achievements but left out here never tracks
        // anything.
        achievements = new List<IUnlockableAchievement>
        {
            // NO PROGRESS
            Achievements.guestInParkForXTimeAchievement,
            Achievements.coasterWithXIntensity,
            Achievements.profitForXMonths,
            Achievements.earnXInYearTier1,
            Achievements.earnXInYearTier2,
            Achievements.earnXInYearTier3,
            Achievements.paybackXLoansAchievement,
            Achievements.haveXMoney,
            Achievements.mrBones,
            Achievements.runXTvCampaigns,
            Achievements.runXMarketResearches,
            Achievements.teamVisited,
            Achievements.coasterXExcitement,
            Achievements.buildEveryRide,
            Achievements.getXGuestsAchievementTier1,
            Achievements.getXGuestsAchievementTier2,
            Achievements.getXGuestsAchievementTier3,
            Achievements.getXGuestsTotal,
            Achievements.banXVandals,
            Achievements.cleanXShops,
            Achievements.xParkRating,
            Achievements.popXBalloonsTier1,
            Achievements.popXBalloonsTier2,
            Achievements.popBalloonDrink,
            Achievements.happinessOverlay,

            // WITH PROGRESS
            Achievements.earnedXMoney,
            Achievements.buildXRides,
            Achievements.researchXRides,
            Achievements.sellXFoods,
            Achievements.hireXEmployees,
            Achievements.campaignModeCompleted,
            Achievements.campaignModeFullyCompleted,
            Achievements.campaignModeDLC1Completed,
            Achievements.campaignModeDLC1FullyCompleted
        };

        // Any failure while reading, such as unreadable JSON or a wrong shape, is logged, and
        // construction continues with whatever was applied before the failure; the remaining
        // achievements keep their constructed state. A missing file just skips loading.
        try
        {
            if (System.IO.File.Exists(achievementsFilePath))
            {
                using (System.IO.StreamReader file = new System.IO.StreamReader(achievementsFilePath))
                {
                    String line = "";

                    SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
                    // The lines are applied in order, each one through deserialize; save writes a
                    // single line, so normally there is only one.
                    while ((line = file.ReadLine()) != null)
                    {
                        // A line that parses to something other than a JSON object fails this cast
                        // and ends loading through the catch.
                        Dictionary<String, Object> loadedProgress = (Dictionary<String, Object>)MiniJSON.Json.Deserialize(line);
                        Serializer.deserialize(context, this, loadedProgress);
                    }

                    file.Close();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't properly load achievements progress file! " + e);
        }

    }

    /// <summary>
    /// Matches on the achievement's name, not its stat name, so progress achievements are found by
    /// constants such as BUILD_X_RIDES; the first match wins and null means no match.
    /// </summary>
    public IUnlockableAchievement getAchievement(String apiName)
    {
        foreach(IUnlockableAchievement achievement in achievements)
        {
            if (achievement.name == apiName)
            {
                return achievement;
            }
        }

        return null;
    }

    /// <summary>
    /// Needs GameController.Instance.park to exist. The controller is assigned before initialize so
    /// each achievement can use it while subscribing.
    /// </summary>
    public void initialize()
    {
        foreach (IUnlockableAchievement achievement in achievements)
        {
            achievement.achievementController = GameController.Instance.park.achievementController;
            achievement.initialize();
        }
    }

    public void save()
    {
        SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);

        // FileMode.Create truncates any existing file, so after a save the file holds exactly one
        // line with the full snapshot.
        using (System.IO.FileStream fileStream = new System.IO.FileStream(achievementsFilePath, System.IO.FileMode.Create))
        {
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileStream))
            {
                Dictionary<String, Object> savedData = Serializer.serialize(context, this);
                writer.WriteLine(MiniJSON.Json.Serialize(savedData));
            }
        }
    }

    public void deInitialize()
    {
        // Achievements stop listening before the save, so no event can change progress after the
        // snapshot. Clearing the instance last forces the next access to build a fresh tracker
        // from the saved file.
        foreach (IUnlockableAchievement achievement in achievements)
        {
            achievement.deInitialize();
        }
        save();
        __instance = null;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
   
        foreach (IUnlockableAchievement achievement in achievements)
        {
            // Each achievement gets its own nested dictionary under its name; two achievements
            // with the same name would overwrite each other's entry.
            values[achievement.name] = new Dictionary<String, Object>();
            achievement.serialize(context, (Dictionary<String, Object>)values[achievement.name]);
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        foreach (IUnlockableAchievement achievement in achievements)
        {
            object value = new Object();
            // TryGetValue sets the out value to null when the key is missing, so the placeholder
            // object is discarded and absent achievements are skipped with their state unchanged.
            // An entry that is not a dictionary throws on the cast below.
            values.TryGetValue(achievement.name, out value);

            if (value != null)
            {
                achievement.deserialize(context, (Dictionary<String, Object>)value);
            }
        }
    }
}
