/*
 * Serves the achievement adapter calls through the Steamworks SteamUserStats API. Reads go through
 * out parameters, and each write (unlock, stat set, average-rate update) is followed by StoreStats
 * so the change is uploaded. Progress updates capture the old value, write the new one, then
 * compare the two against the achievement's progress ticks to show a Steam progress notice.
 * Average-rate updates get their time span from the park's achievementController and reset it
 * afterwards, so they need GameController.Instance.park to exist.
 */
using Steamworks;

internal class AchievementAdapterSteam : IAchievementAdapter
{
    public AchievementAdapterSteam()
    {
        // Both requests are asynchronous in Steamworks, so stat and achievement reads made before
        // the data arrives may not reflect the user's stored values; global stats also come only
        // from the second request.
        SteamUserStats.RequestCurrentStats();
        SteamUserStats.RequestGlobalStats(30);
    }

    public bool isUnlocked(string achievementName)
    {
        bool unlocked;
        SteamUserStats.GetAchievement(achievementName, out unlocked);
        return unlocked;
    }

    public void unlockAchievement(string achievementName)
    {
        SteamUserStats.SetAchievement(achievementName);
        // StoreStats right after SetAchievement pushes the unlock to the server, which is also
        // when Steam shows the unlock notice.
        SteamUserStats.StoreStats();
    }

    public int updateStat(string statName, int value, Stats.StatMode mode)
    {
        int currentValue;
        // The stored value is fetched first so that ADD mode can build on it; without this read
        // ADD would behave like a plain set.
        SteamUserStats.GetStat(statName, out currentValue);

        int newValue = calculateNewValue(currentValue, value, mode);
        SteamUserStats.SetStat(statName, newValue);
        // Each stat write is stored immediately, so every update is one upload; batching would
        // need these calls moved out.
        SteamUserStats.StoreStats();
        return newValue;
    }

    public float updateStat(string statName, float value, Stats.StatMode mode)
    {
        float currentValue;
        SteamUserStats.GetStat(statName, out currentValue);

        float newValue = calculateNewValue(currentValue, value, mode);
        SteamUserStats.SetStat(statName, newValue);
        SteamUserStats.StoreStats();
        return newValue;
    }

    public int getIntStat(string statName)
    {
        int value;
        SteamUserStats.GetStat(statName, out value);
        return value;
    }

    public float getFloatStat(string statName)
    {
        float value;
        SteamUserStats.GetStat(statName, out value);
        return value;
    }

    public long getGlobalIntStat(string statName)
    {
        long value;
        // Global values come from the RequestGlobalStats call made in the constructor, so they are
        // only meaningful once that request has completed.
        SteamUserStats.GetGlobalStat(statName, out value);
        return value;
    }

    public double getGlobalFloatStat(string statName)
    {
        double value;
        SteamUserStats.GetGlobalStat(statName, out value);
        return value;
    }

    public int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode)
    {
        // The old value is taken before the update so checkAchievementProgress can tell which
        // progress tick, if any, this single change crossed.
        int oldValue = getIntStat(progressableAchievement.statName);
        int newValue = updateStat(progressableAchievement.statName, value, mode);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    public float updateProgress(IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode)
    {
        float oldValue = getFloatStat(progressableAchievement.statName);
        float newValue = updateStat(progressableAchievement.statName, value, mode);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    /// <summary>
    /// A span of 0 means "since the last update of this stat", which is taken from the controller.
    /// For example, with park time 500 and the stat last reset at 380, the span is 120. An explicit
    /// non-zero span is used as given, but the timer is still reset.
    /// </summary>
    public int updateAvg(string statName, int value, float span = 0)
    {
        if (span == 0)
        {
            span = GameController.Instance.park.achievementController.getStatUpdateSpan(statName);
        }

        // Steam computes the new average itself from the count and the span, so the method reads
        // the resulting stat back instead of computing it locally.
        SteamUserStats.UpdateAvgRateStat(statName, value, span);
        SteamUserStats.StoreStats();

        // The reset comes after the upload, so the next span is measured from this update;
        // skipping it would make each span cover the whole time since the first update.
        GameController.Instance.park.achievementController.resetStatUpdateSpan(statName);
        int newValue;
        SteamUserStats.GetStat(statName, out newValue);
        return newValue;
    }

    public float updateAvg(string statName, float value, float span = 0)
    {
        if (span == 0)
        {
            span = GameController.Instance.park.achievementController.getStatUpdateSpan(statName);
        }

        SteamUserStats.UpdateAvgRateStat(statName, value, span);
        SteamUserStats.StoreStats();

        GameController.Instance.park.achievementController.resetStatUpdateSpan(statName);
        float newValue;
        SteamUserStats.GetStat(statName, out newValue);
        return newValue;
    }

    public int updateAvg(IProgressableAchievement progressableAchievement, int value)
    {
        int oldValue;
        // Reads the old value straight from Steam, then calls the string overload with no span, so
        // the span comes from the controller's timer.
        SteamUserStats.GetStat(progressableAchievement.statName, out oldValue);

        int newValue = updateAvg(progressableAchievement.statName, value);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    public float updateAvg(IProgressableAchievement progressableAchievement, float value)
    {
        float oldValue;
        SteamUserStats.GetStat(progressableAchievement.statName, out oldValue);

        float newValue = updateAvg(progressableAchievement.statName, value);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    /// <summary>
    /// Walks the ticks in array order and reports on the first one crossed (old &lt; tick &lt;=
    /// new), then stops, so one update gives at most one notice. With ticks {1, 25, 50}, going from
    /// 20 to 60 reports once, with current 60 against the unlock value. Because the notice carries
    /// newValue rather than the tick, it matters only whether some tick was crossed, not which one.
    /// </summary>
    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, int oldValue, int newValue)
    {
        int currentValue;
        SteamUserStats.GetStat(progressableAchievement.statName, out currentValue);
        foreach (uint tick in progressableAchievement.getProgressTicks())
        {
            // The int and the uint are both widened to long for the comparison, so a negative old
            // value still counts as below every tick.
            if ((oldValue < tick) && (newValue >= tick))
            {
                SteamUserStats.IndicateAchievementProgress(progressableAchievement.name, (uint)newValue, progressableAchievement.getAchievementUnlockValue());
                return;
            }
        }
    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, float oldValue, float newValue)
    {
        foreach (uint tick in progressableAchievement.getProgressTicks())
        {
            if ((oldValue < tick) && (newValue >= tick))
            {
                // The cast truncates the float progress, so 25.7 is reported as 25.
                SteamUserStats.IndicateAchievementProgress(progressableAchievement.name, (uint)newValue, progressableAchievement.getAchievementUnlockValue());
                return;
            }
        }
    }

    private int calculateNewValue(int currentValue, int newValue, Stats.StatMode mode)
    {
        if (mode == Stats.StatMode.ADD)
        {
            return currentValue + newValue;
        }
        else
        {
            return newValue;
        }
    }

    private float calculateNewValue(float currentValue, float newValue, Stats.StatMode mode)
    {
        if (mode == Stats.StatMode.ADD)
        {
            return currentValue + newValue;
        }
        else
        {
            return newValue;
        }
    }
}
