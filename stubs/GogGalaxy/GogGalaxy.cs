// Stand-in for the GOG Galaxy integration: no Galaxy client runs here, so initialisation fails,
// nobody is signed in, and stats and achievements read as zero and not unlocked.
using Parkitect.GOG;

/// <summary>The Galaxy connection; it never initialises, so Instance stays null.</summary>
public class GogGalaxyManager
{
    public static bool Initialized => false;

    public static GogGalaxyManager Instance { get; private set; }

    public StatsAndAchievements StatsAndAchievements { get; private set; }

    public bool IsSignedIn(bool silent = false) => false;

    public bool CanUseOverlay() => false;

    public void openURL(string url) { }
}

namespace Parkitect.GOG
{
    /// <summary>User stats and achievements; with no Galaxy user, nothing is stored.</summary>
    public class StatsAndAchievements
    {
        public bool GetAchievement(string name) => false;

        public void SetAchievement(string name) { }

        public int GetStatInt(string name) => 0;

        public void SetStatInt(string name, int value) { }

        public float GetStatFloat(string name) => 0;

        public void SetStatFloat(string name, float value) { }
    }
}
