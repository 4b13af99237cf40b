/*
 * Debug panel for the game's Steam remote storage. When Steam is initialized it can run the
 * synchronizer, delete every remote file except the one named "sync", or delete only that file.
 */
using Steamworks;
using UnityEngine;

class SteamStorageHelper : DebugWindow
{
    public override string getName()
    {
        return "Steam storage";
    }

    protected override void drawUI()
    {
        if (SteamManager.Initialized)
        {
            if (GUILayout.Button("Synchronize"))
            {
                SteamSynchronizer.synchronize();
            }
            if (GUILayout.Button("Clear"))
            {
                // Runs from the last index down, so a deletion cannot shift files that are still
                // to be visited.
                for (int i = SteamRemoteStorage.GetFileCount() - 1; i >= 0; i--) {
                    int sizeOnDisk;
                    string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out sizeOnDisk);

                    if (fileName != "sync")
                    {
                        SteamRemoteStorage.FileDelete(fileName);
                    }
                }
            }
            if (GUILayout.Button("Clear sync file"))
            {
                SteamRemoteStorage.FileDelete("sync");
            }
        }
        else
        {
            GUILayout.Label("Steam not initialized, fix that!");
        }
    }

}
