/*
 * Gives the rest of the game one object for achievements and stats and forwards each call to a
 * platform adapter chosen at construction. Steam is preferred; GOG Galaxy is used only when Steam
 * is not initialized and Galaxy exposes its stats object; otherwise achievements are disabled.
 * Every forwarding method returns false or 0 while disabled. That means callers cannot tell a
 * disabled platform from a stat that is really 0. The controller also keeps, in the park save, the
 * park time of each stat's last average-rate update, which the Steam adapter reads through
 * getStatUpdateSpan and resetStatUpdateSpan.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class AchievementController : SerializedRawObject, IAchievementAdapter
{
    private bool _achievementsEnabled;
    public bool achievementsEnabled
    {
        get
        {
            return _achievementsEnabled;
        }
    }

    /// <summary>
    /// Both checks gate every forwarded call; the constructor sets the flag to true only after an
    /// adapter has been assigned.
    /// </summary>
    private bool canUpdate
    {
        get
        {
            return _achievementsEnabled && (achievementAdapter != null);
        }
    }

    private IAchievementAdapter achievementAdapter;

    /// <summary>
    /// Keyed by stat name, holding ParkInfo.ParkTime at the last reset; being serialized with the
    /// park, the spans carry across save and load.
    /// </summary>
    [Serialized]
    private Dictionary<string, float> updateTimes = new Dictionary<string, float>();

    public AchievementController()
    {
        // Steam is checked first, so when both platform managers are initialized the Steam adapter
        // wins.
        if (SteamManager.Initialized)
        {
            achievementAdapter = new AchievementAdapterSteam();
        }
        else if (GogGalaxyManager.Initialized)
        {
            if (GogGalaxyManager.Instance?.StatsAndAchievements != null)
            {
                achievementAdapter = new AchievementAdapterGOG();
            }
        }

        if (achievementAdapter == null)
        {
            Debug.Log("Disabling achievements because there is no adapter");

            _achievementsEnabled = false;
            return;
        }

        _achievementsEnabled = true;
    }

    public bool isUnlocked(string achievementName)
    {
        if (!canUpdate)
            return false;

        return achievementAdapter.isUnlocked(achievementName);
    }

    public void unlockAchievement(string achievementName)
    {
        // An achievement that is already unlocked is not set again, which on Steam also saves a
        // needless StoreStats upload.
        if (!canUpdate || isUnlocked(achievementName))
            return;

        achievementAdapter.unlockAchievement(achievementName);
    }

    public int updateStat(string statName, int value, Stats.StatMode mode)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateStat(statName, value, mode);
    }

    public float updateStat(string statName, float value, Stats.StatMode mode)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateStat(statName, value, mode);
    }

    public int getIntStat(string statName)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.getIntStat(statName);
    }

    public float getFloatStat(string statName)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.getFloatStat(statName);
    }

    public long getGlobalIntStat(string statName)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.getGlobalIntStat(statName);
    }

    public double getGlobalFloatStat(string statName)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.getGlobalFloatStat(statName);
    }

    public int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateProgress(progressableAchievement, value, mode);
    }

    public float updateProgress(IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateProgress(progressableAchievement, value, mode);
    }

    public int updateAvg(string statName, int value, float span = 0)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateAvg(statName, value, span);
    }

    public float updateAvg(string statName, float value, float span = 0)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateAvg(statName, value, span);
    }

    public int updateAvg(IProgressableAchievement progressableAchievement, int value)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateAvg(progressableAchievement, value);
    }

    public float updateAvg(IProgressableAchievement progressableAchievement, float value)
    {
        if (!canUpdate)
            return 0;

        return achievementAdapter.updateAvg(progressableAchievement, value);
    }

    /// <summary>
    /// A stat that was never reset measures from the moment play started in this park. For example,
    /// with ParkTime 300 and startPlayingParkTime 100 the span is 200; after a reset at 240 it
    /// becomes 60.
    /// </summary>
    public float getStatUpdateSpan(string stat)
    {
        float span;
        if (updateTimes.ContainsKey(stat))
        {
            span = ParkInfo.ParkTime - updateTimes[stat];
        }
        else
        {
            span = ParkInfo.ParkTime - ParkInfo.startPlayingParkTime;
        }

        // A zero span, for example a second update at the same park time, falls back to the frame
        // time so the average-rate update never gets a zero length.
        if (span == 0)
        {
            span = Time.deltaTime;
        }

        return span;
    }

    public void resetStatUpdateSpan(string stat)
    {
        // The indexer adds the entry on first use and overwrites it afterwards, so no existence
        // check is needed.
        updateTimes[stat] = (float)ParkInfo.ParkTime;
    }
}
