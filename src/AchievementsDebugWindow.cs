/*
 * Adds a debug window button that resets all Steam stats, achievements included, and uploads the
 * reset at once.
 */
using UnityEngine;

internal class AchievementsDebugWindow : DebugWindow
{
    public override string getName()
    {
        return "Achievements";
    }

    protected override void drawUI()
    {
        if (GUI.Button(new Rect(0, 25, 220, 20), "Reset achievements"))
        {
            Steamworks.SteamUserStats.ResetAllStats(true);
            Steamworks.SteamUserStats.StoreStats();
        }
    }
}
