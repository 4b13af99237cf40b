/*
 * Synchronizes the game's user-created blueprints, savegames and scenarios, plus a few single data
 * files, in both directions between the local save folders and Steam Remote Storage. onBoot runs
 * synchronize and then cleanup, and only when Steam is initialized. synchronize first reads the
 * previous sync time into the shared lastSyncTime field, then builds name-keyed listings of Steam
 * and local files for each save type and hands each pair to mergeFiles, which relies on
 * lastSyncTime to decide uploads. Single files go through syncFile, where the newer side wins. The
 * current time is written to Steam last as the new sync marker, so reading the marker must come
 * before merging.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Parkitect.UI;
using Steamworks;
using UnityEngine;

class SteamSynchronizer
{
    /// <summary>
    /// Unix seconds of the previous sync, or neverSyncedTimeStamp; set at the start of synchronize
    /// and read by mergeFiles to decide whether a local-only file still needs uploading.
    /// </summary>
    private static long lastSyncTime;

    /// <summary>
    /// Marker for "no earlier sync"; because it is -1, every real local timestamp is greater, so on
    /// a first sync all local-only files get uploaded.
    /// </summary>
    private static readonly int neverSyncedTimeStamp = -1;

    private enum SaveType
    {
        SCENARIO,
        SAVE,
        BLUEPRINT,
    }

    /// <summary>
    /// One file's entry in a listing: for Steam files filePath is the bare remote name, for local
    /// files it is the full local path.
    /// </summary>
    private struct SaveInfo
    {
        public string filePath;
        public long lastModificationTimeStamp;
    }

    /// <summary>
    /// Steam must be initialized before any SteamRemoteStorage call, so both steps are skipped
    /// otherwise.
    /// </summary>
    public static void onBoot()
    {
        if (SteamManager.Initialized)
        {
            synchronize();
            cleanup();
        }
    }

    /// <summary>
    /// Nothing is synchronized when the debug switch is off or Steam Cloud is disabled for the
    /// account or the app.
    /// </summary>
    public static void synchronize()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.enableSteamSynchronization)
        {
            UnityEngine.Debug.LogWarning("Skipping Steam synchronization (disabled in debug settings).");
            return;
        }

        if (!SteamRemoteStorage.IsCloudEnabledForAccount() || !SteamRemoteStorage.IsCloudEnabledForApp())
        {
            return;
        }

        // The local ".sync" marker and the remote "sync" file must both exist for the previous
        // sync time to be trusted; if either is missing this is treated as a first sync.
        string path = FilePaths.getFolderPath("Saves") + "/.sync";

        if (SteamRemoteStorage.FileExists("sync") && File.Exists(path))
        {
            int fileSize = SteamRemoteStorage.GetFileSize("sync");
            byte[] bytes = new byte[fileSize];
            SteamRemoteStorage.FileRead("sync", bytes, fileSize);
            // The marker holds one 8-byte long; shorter data gives lastSyncTime 0, which unlike -1
            // does not trigger the first-sync backups in mergeFiles.
            if (bytes.Length < 8)
            {
                lastSyncTime = 0;
                UnityEngine.Debug.LogError("Steam Cloud sync file exists, but contains invalid values (length: "+bytes.Length+")");
            }
            else
            {
                lastSyncTime = BitConverter.ToInt64(bytes, 0);
                UnityEngine.Debug.Log("Found Steam Cloud sync file. Last sync: "+lastSyncTime);
            }
        }
        else
        {
            if (!File.Exists(path))
            {
                //create empty file
                File.CreateText(path);
            }
            // Reached when either marker is missing, including when only the local one was just
            // created, so the next run can trust the remote marker.
            lastSyncTime = neverSyncedTimeStamp;
        }
        
        // Every listing is built before any merge writes files, so files downloaded during one
        // merge do not appear in these listings.
        var steamBlueprints = getAllSteamSaves(SaveType.BLUEPRINT);
        var localBlueprints = getAllLocalSaves(SaveType.BLUEPRINT);
        var steamSaves = getAllSteamSaves(SaveType.SAVE);
        var localSaves = getAllLocalSaves(SaveType.SAVE);
        var steamScenarios = getAllSteamSaves(SaveType.SCENARIO);
        var localScenarios = getAllLocalSaves(SaveType.SCENARIO);

        // Each folder path is joined to bare file names by plain concatenation inside mergeFiles.
        mergeFiles(steamBlueprints, localBlueprints, SaveType.BLUEPRINT, GameController.blueprintsPath);
        mergeFiles(steamSaves, localSaves, SaveType.SAVE, GameController.savegamesPath);
        mergeFiles(steamScenarios, localScenarios, SaveType.SCENARIO, GameController.scenariosPath);
        
        // These files use the simple newest-wins rule of syncFile rather than the merge logic;
        // campaign progress is handled separately so it can be merged instead of overwritten.
        syncFile(SavegameManager.Savegames.contentProviderLinker.file);
        syncFile(SavegameManager.Scenarios.contentProviderLinker.file);
        syncFile(BlueprintManager.Instance.contentProviderLinker.file);
        syncFile(AchievementsTracker.achievementsFilePath);
        syncCampaignProgressFile();
        
        //write sync file for sync detection:
        TimeSpan elapsedTime = DateTime.UtcNow - new DateTime(1970, 1, 1);
        // Current UTC time as whole Unix seconds, the same scale as the file timestamps compared
        // in mergeFiles and syncFile.
        byte[] timestampBytes = BitConverter.GetBytes((long) elapsedTime.TotalSeconds);
        SteamRemoteStorage.FileWrite("sync", timestampBytes, timestampBytes.Length);
    }

    /// <summary>
    /// When the Steam copy is newer, syncFile writes it to a "_backup" path instead of over the
    /// local file; that copy is then merged into the live progress and deleted. When the local copy
    /// is newer it is simply uploaded and no temp file is written.
    /// </summary>
    private static void syncCampaignProgressFile()
    {
        string tempFileName = CampaignProgress.campaignProgressFilePath + "_backup";
        syncFile(CampaignProgress.campaignProgressFilePath, tempFileName);
        if (File.Exists(tempFileName))
        {
            CampaignProgress steamCampaignProgress = new CampaignProgress(tempFileName);
            CampaignProgress.Instance.mergeProgressFromFile(steamCampaignProgress);
            File.Delete(tempFileName);
        }
    }
    
    /// <summary>
    /// Removes the Steam copy under the bare file name only; the local progress file is left alone.
    /// </summary>
    public static void deleteCampaignProgressFile()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.enableSteamSynchronization)
        {
            UnityEngine.Debug.LogWarning("Skipping deletion of campaign progress file (disabled in debug settings).");
            return;
        }
        
        Debug.Log("Deleting campaign progress file from steam...");
        if (deleteFromSteam(System.IO.Path.GetFileName(CampaignProgress.campaignProgressFilePath)))
        {
            Debug.Log("Campaign progress file deleted from steam");
        }
        else
        {
            Debug.LogWarning("Campaign progress file could not be deleted from steam");
        }

    }

    /// <summary>
    /// Compares the Steam timestamp with the local one and copies the newer side over the older;
    /// toFilePath lets a download land somewhere other than the source path.
    /// </summary>
    private static void syncFile(string fromFilePath, string toFilePath = null)
    {
        //overwrite filePath if not specified otherwise
        if (toFilePath == null)
        {
            toFilePath = fromFilePath;
        }
        
        string file = System.IO.Path.GetFileName(fromFilePath);
        
        // A missing Steam file counts as timestamp 0, so the local side wins and is uploaded; if
        // the local file is missing too, readFromLocal returns null and writeToSteam does nothing.
        long steamTimeStamp = 0;
        if (SteamRemoteStorage.FileExists(file))
        {
            steamTimeStamp = SteamRemoteStorage.GetFileTimestamp(file);
        }

        TimeSpan elapsedTime = File.GetLastWriteTimeUtc(fromFilePath) - new DateTime(1970, 1, 1);
        TimeSpan elapsedTime2 = File.GetCreationTimeUtc(fromFilePath) - new DateTime(1970, 1, 1);
        
        // The later of write time and creation time is used, so a file copied in with an old write
        // time still counts as recent. Example: write 400 and creation 500 give 500; against a
        // Steam timestamp of 450 the local file is uploaded.
        long localTimestamp = (long)Math.Max(elapsedTime.TotalSeconds, elapsedTime2.TotalSeconds);

        // Ties go to the local copy, which is then uploaded.
        if (localTimestamp >= steamTimeStamp)
        {
            writeToSteam(file, readFromLocal(fromFilePath));
        }
        else
        {
            writeToLocal(toFilePath, readFromSteam(file));
        }
    }

    /// <summary>
    /// Lists the Steam files of one save type, keyed by their remote file name.
    /// </summary>
    private static Dictionary<string, SaveInfo> getAllSteamSaves(SaveType type)
    {
        Dictionary<string, SaveInfo> saveInfos = new Dictionary<string, SaveInfo>();

        string fileFilter;

        switch (type)
        {
            case SaveType.BLUEPRINT:
                // Regex.IsMatch is not anchored, so a name matches whenever the extension pattern
                // appears anywhere in it; names with the "backup-" prefix match as well and take
                // part in later merges.
                fileFilter = ".*\\.png";
                break;
            case SaveType.SAVE:
                fileFilter = ".*\\.(txt|park)";
                break;
            case SaveType.SCENARIO:
                fileFilter = ".*\\.scenario";
                break;
            default:
                return saveInfos;
        }

        for (int i = 0; i < SteamRemoteStorage.GetFileCount(); i++)
        {
            int sizeInBytes;
            string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out sizeInBytes);

            long lastModificationTimestamp = SteamRemoteStorage.GetFileTimestamp(fileName);

            //take only supported file types and skip preview files which are handled by Steam automatically:
            if (Regex.IsMatch(fileName, fileFilter) && !fileName.StartsWith("previewfile_"))
            {
                // Dictionary.Add throws on a duplicate key, so this relies on remote file names
                // being unique.
                saveInfos.Add(fileName, new SaveInfo { filePath = fileName, lastModificationTimeStamp = lastModificationTimestamp });
            }
        }

        return saveInfos;
    }

    /// <summary>
    /// Lists local user-created files of one save type, keyed by bare file name so the keys line up
    /// with Steam names; each manager's cache is refreshed before it is read.
    /// </summary>
    private static Dictionary<string, SaveInfo> getAllLocalSaves(SaveType type)
    {
        Dictionary<string, SaveInfo> saveInfos = new Dictionary<string, SaveInfo>();

        IEnumerable<KeyValuePair<string, SaveInfo>> kvPairs;

        switch (type)
        {
            case SaveType.BLUEPRINT:
                //refresh cache:
                BlueprintManager.Instance.updateCache();

                //only user-created files will be synced:
                kvPairs = from b in BlueprintManager.Instance.getAllBlueprints()
                    where b.contentSource == AbstractGameContent.ContentSource.USER_CREATED
                    select new KeyValuePair<string, SaveInfo>(System.IO.Path.GetFileName(b.path), getSaveInfoForFile(b.path));
                break;
            case SaveType.SCENARIO:
                //refresh cache:
                SavegameManager.Scenarios.updateCache();

                kvPairs = from s in SavegameManager.Scenarios.getFiles()
                    where s.contentSource == AbstractGameContent.ContentSource.USER_CREATED
                    select new KeyValuePair<string, SaveInfo>(System.IO.Path.GetFileName(s.path),
                        getSaveInfoForFile(s.path));
                break;
            case SaveType.SAVE:
                //refresh cache:
                SavegameManager.Savegames.updateCache();

                kvPairs = from s in SavegameManager.Savegames.getFiles()
                    where s.contentSource == AbstractGameContent.ContentSource.USER_CREATED
                    select new KeyValuePair<string, SaveInfo>(System.IO.Path.GetFileName(s.path),
                        getSaveInfoForFile(s.path));
                break;
            default:
                return saveInfos;
        }

        // Two local files with the same name in different folders map to one key; only the first
        // one listed is kept.
        foreach (var kvPair in kvPairs)
        {
            if (!saveInfos.ContainsKey(kvPair.Key))
            {
                saveInfos.Add(kvPair.Key, kvPair.Value);
            }
        }

        return saveInfos;
    }
    
    /// <summary>
    /// Builds a local entry whose timestamp is the later of write and creation time in Unix
    /// seconds, matching syncFile.
    /// </summary>
    private static SaveInfo getSaveInfoForFile(string filePath)
    {
        TimeSpan elapsedTime = File.GetLastWriteTimeUtc(filePath) - new DateTime(1970, 1, 1);
        TimeSpan elapsedTime2 = File.GetCreationTimeUtc(filePath) - new DateTime(1970, 1, 1);
        
        long timeStamp = (long)Math.Max(elapsedTime.TotalSeconds, elapsedTime2.TotalSeconds);
        
        return new SaveInfo { filePath = filePath, lastModificationTimeStamp = timeStamp };
    }

    /// <summary>
    /// Reconciles one save type by file name. Steam-only files are downloaded, and local-only files
    /// are uploaded only if changed after the last sync. For files on both sides with different
    /// timestamps, the content is compared and the copy with the newer header date wins. Files with
    /// equal timestamps are not touched.
    /// </summary>
    private static void mergeFiles(Dictionary<string, SaveInfo> steamFiles, Dictionary<string, SaveInfo> localFiles,
        SaveType saveType, string localFolder)
    {
        foreach (string fileName in steamFiles.Keys.Concat(localFiles.Keys).Distinct().ToList())
        {
            if (steamFiles.ContainsKey(fileName) && !localFiles.ContainsKey(fileName))
            {
                // file exists only in steam
                
                writeToLocal(localFolder + fileName, readFromSteam(fileName));
            }
            else if (!steamFiles.ContainsKey(fileName) && localFiles.ContainsKey(fileName))
            {
                // file exists only locally

                byte[] localBytes = readFromLocal(localFiles[fileName].filePath);

                // A local-only file not modified since the last sync is neither uploaded nor
                // deleted. Example: timestamp 500 with lastSyncTime 600 is skipped, with 400 it is
                // uploaded.
                if (localFiles[fileName].lastModificationTimeStamp > lastSyncTime)
                {
                    // modified since last sync
                    writeToSteam(fileName, localBytes);
                }
            }
            else if (steamFiles.ContainsKey(fileName) && localFiles.ContainsKey(fileName) &&
                     steamFiles[fileName].lastModificationTimeStamp != localFiles[fileName].lastModificationTimeStamp)
            {
                // file exists in steam and locally (possibly in different versions)

                byte[] steamBytes = readFromSteam(steamFiles[fileName].filePath);
                // Either array may be null if a read fails, and the checks below then take Length
                // of a null array.
                byte[] localBytes = readFromLocal(localFiles[fileName].filePath);

                //compare 500 bytes of images, which is enough data to determine 
                //all differences due to compression
                bool equal = true;
                // Different lengths mean different content; for equal lengths only the first 500
                // bytes are compared, so two files that differ only after byte 500 count as equal
                // and are left alone.
                if (steamBytes.Length != localBytes.Length)
                {
                    equal = false;
                }
                else
                {
                    for (int i = 0; i < Math.Min(Math.Min(steamBytes.Length, localBytes.Length), 500); i++)
                    {
                        if (steamBytes[i] != localBytes[i])
                        {
                            equal = false;
                            break;
                        }
                    }
                }

                if (!equal)
                {
                    // On a first sync the Steam version replaces the local file, and the old local
                    // bytes are kept as "backup-" copies both locally and on Steam. localBytes
                    // still holds the old content, so the date check below may write it back over
                    // the Steam version.
                    if (lastSyncTime == neverSyncedTimeStamp)
                    {
                        //first sync for this file! Create backup files:
                        writeToLocal(localFolder + fileName, steamBytes);
                        writeToLocal(localFolder + "backup-" + fileName, localBytes);
                        writeToSteam("backup-" + fileName, localBytes);
                    }

                    SavegameDeserializer localDeserializer;
                    SavegameDeserializer steamDeserializer;
                    if (saveType == SaveType.BLUEPRINT)
                    {
                        localDeserializer = BlueprintHeader.tryDeserialize(localBytes);
                        steamDeserializer = BlueprintHeader.tryDeserialize(steamBytes);
                    }
                    else
                    {
                        localDeserializer = SavegameHeader.tryDeserialize(localBytes);
                        steamDeserializer = SavegameHeader.tryDeserialize(steamBytes);   
                    }

                    // A copy whose header cannot be read loses to one that can be read; if neither
                    // can be read, both sides stay as they are.
                    if (steamDeserializer != null || localDeserializer != null)
                    {
                        if (steamDeserializer == null)
                        {
                            writeToSteam(fileName, localBytes);
                        }
                        else if (localDeserializer == null)
                        {
                            writeToLocal(localFolder + fileName, steamBytes);
                        }
                        else
                        {
                            // Newer header date wins in either direction; equal dates leave both
                            // copies unchanged.
                            if (steamDeserializer.serializationContext.header.date >
                                localDeserializer.serializationContext.header.date)
                            {
                                writeToLocal(localFolder + fileName, steamBytes);
                            }

                            if (steamDeserializer.serializationContext.header.date <
                                localDeserializer.serializationContext.header.date)
                            {
                                writeToSteam(fileName, localBytes);
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Logs the deletion to SaveLog first; failures are logged and not thrown.
    /// </summary>
    private static void deleteLocal(string path)
    {
        try
        {
            SaveLog.Write(SaveLog.Initiator.STEAM, SaveLog.Action.DELETE, path);
            File.Delete(path);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    private static bool deleteFromSteam(string file)
    {
        bool success = SteamRemoteStorage.FileDelete(file);
        return success;
    }

    /// <summary>
    /// A null array stands for a failed read and writes nothing; write errors are logged and
    /// swallowed, so a single failed file does not abort the sync.
    /// </summary>
    private static void writeToLocal(string path, byte[] bytes)
    {
        if (bytes == null)
        {
            //reading has failed
            return;
        }

        try
        {
            SaveLog.Write(SaveLog.Initiator.STEAM, SaveLog.Action.WRITE, path);
            File.WriteAllBytes(path, bytes);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// A null array from a failed read is skipped; the write itself is not checked.
    /// </summary>
    private static void writeToSteam(string path, byte[] bytes)
    {
        if (bytes == null)
        {
            //reading has failed
            return;
        }

        SteamRemoteStorage.FileWrite(path, bytes, bytes.Length);
    }

    /// <summary>
    /// Returns null when the file does not exist, which the write helpers treat as "skip".
    /// </summary>
    private static byte[] readFromLocal(string filePath)
    {
        if (File.Exists(filePath))
        {
            return File.ReadAllBytes(filePath);
        }
        return null;
    }

    /// <summary>
    /// Reads the whole remote file into a buffer of its reported size, or returns null when it does
    /// not exist.
    /// </summary>
    private static byte[] readFromSteam(string file)
    {
        if (SteamRemoteStorage.FileExists(file))
        {
            int fileSize = SteamRemoteStorage.GetFileSize(file);
            byte[] bytes = new byte[fileSize];
            SteamRemoteStorage.FileRead(file, bytes, fileSize);
            return bytes;
        }
        return null;
    }

    /// <summary>
    /// Runs after synchronize on boot; it only looks at file names in the blueprints folder.
    /// </summary>
    private static void cleanup()
    {
        //delete all leftover preview image files which stem from partially downloaded steam workshop entries:
        foreach (string file in Directory.GetFiles(GameController.blueprintsPath).Where(f => System.IO.Path.GetFileName(f).StartsWith("previewfile_")))
        {
            File.Delete(file);
        }
    }
}
