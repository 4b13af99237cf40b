/// <summary>
/// Satisfies the achievement interface with empty initialize and deInitialize, so it subscribes to
/// nothing.
/// </summary>
internal class TestAchievement : SerializedRawObject, IUnlockableAchievement, ISerialized
{
    public AchievementController achievementController { get; set; }
    public string name { get; private set; }

    public void initialize()
    {
    }

    public void deInitialize()
    {
    }
}
