/*
 * Looks up designer-assigned AchievementData by apiName with a linear search, returning the first
 * match or null when none matches.
 */
using UnityEngine;

public class AchievementDataManager : ScriptableSingleton<AchievementDataManager>
{
    [SerializeField] private AchievementData[] achievementData;

    public void OnEnable()
    {
    }

    public AchievementData getAchievementData(string apiName)
    {
        foreach (AchievementData aData in achievementData)
        {
            if (aData.apiName == apiName)
            {
                return aData;
            }
        }

        return null;
    }
}
