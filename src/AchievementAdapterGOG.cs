/// <summary>
/// Serves the achievement adapter calls through the GOG Galaxy StatsAndAchievements object, reached
/// through GogGalaxyManager.Instance each time a method needs it. Unlock checks, unlocks and plain
/// stat reads map one to one onto Galaxy calls. A stat update reads the stored value, combines it
/// with the argument by mode, writes the result back and returns what was written. A progress
/// update wraps that stat update and captures the value beforehand, so the before and after pair
/// can go to checkAchievementProgress.
/// </summary>
public class AchievementAdapterGOG : IAchievementAdapter
{
    public AchievementAdapterGOG()
    {
    }

    public bool isUnlocked(string achievementName)
    {
        return GogGalaxyManager.Instance.StatsAndAchievements.GetAchievement(achievementName);
    }

    public void unlockAchievement(string achievementName)
    {
        GogGalaxyManager.Instance.StatsAndAchievements.SetAchievement(achievementName);
    }

    public int updateStat(string statName, int value, Stats.StatMode mode)
    {
        // This is a read-modify-write with nothing else consulted in between, so repeated calls
        // compound: ADD 3 on a stored 5 writes 8, and a second ADD 3 writes 11.
        int currentValue = GogGalaxyManager.Instance.StatsAndAchievements.GetStatInt(statName);
        int newValue = calculateNewValue(currentValue, value, mode);
        GogGalaxyManager.Instance.StatsAndAchievements.SetStatInt(statName, newValue);
        return newValue;
    }

    public float updateStat(string statName, float value, Stats.StatMode mode)
    {
        float currentValue = GogGalaxyManager.Instance.StatsAndAchievements.GetStatFloat(statName);
        float newValue = calculateNewValue(currentValue, value, mode);
        GogGalaxyManager.Instance.StatsAndAchievements.SetStatFloat(statName, newValue);
        return newValue;
    }

    public int getIntStat(string statName)
    {
        return GogGalaxyManager.Instance.StatsAndAchievements.GetStatInt(statName);
    }

    public float getFloatStat(string statName)
    {
        return GogGalaxyManager.Instance.StatsAndAchievements.GetStatFloat(statName);
    }

    public long getGlobalIntStat(string statName)
    {
        return 0;
    }

    public double getGlobalFloatStat(string statName)
    {
        return 0;
    }

    public int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode)
    {
        // The old value has to be read before updateStat runs, because afterwards the stat already
        // holds the new value and both halves of the pair would be equal.
        int oldValue = getIntStat(progressableAchievement.statName);
        int newValue = updateStat(progressableAchievement.statName, value, mode);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    public float updateProgress(IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode)
    {
        // This is the float twin of the integer path above, with the same read-before-update
        // order.
        float oldValue = getFloatStat(progressableAchievement.statName);
        float newValue = updateStat(progressableAchievement.statName, value, mode);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    public int updateAvg(string statName, int value, float span = 0)
    {
        return 0;
    }

    public float updateAvg(string statName, float value, float span = 0)
    {
        return 0;
    }

    public int updateAvg(IProgressableAchievement progressableAchievement, int value)
    {
        return 0;
    }

    public float updateAvg(IProgressableAchievement progressableAchievement, float value)
    {
        return 0;
    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, int oldValue, int newValue)
    {

    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, float oldValue, float newValue)
    {
    }

    /// <summary>
    /// With ADD the argument is added to the stored value (stored 5, value 3 gives 8). Any other
    /// mode replaces the stored value outright (gives 3), whatever it was.
    /// </summary>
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
