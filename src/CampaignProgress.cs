/*
 * Keeps the player's campaign progress in a gzip-compressed JSON file: the completed scenarios
 * with best time and full-completion flag, plus last-completed markers. It is reached through a
 * lazily created shared Instance. The constructor loads the file into the fields, and each
 * mutating method writes the whole state back through save. Tokens come from the entries, 1 per
 * completed scenario or 2 when fully completed, and AssetManager GUID checks split them into
 * main-campaign and DLC totals.
 */
using System.Collections.Generic;
using MiniJSON;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using UnityEngine;

public class CampaignProgress : SerializedRawObject {

    /// <summary>
    /// 26 scenarios at up to 2 tokens each give the 52-token maximum; the DLC's 10 and 20 follow
    /// the same rule.
    /// </summary>
    public const int totalScenarioCountMainCampaign = 26;
    public const int totalTokenCountMainCampaign = 52;

    public const int totalScenarioCountDLC1Campaign = 10;
    public const int totalTokenCountDLC1Campaign = 20;

	private const int campaignProgressVersion = 1;
	
	public static string campaignProgressFilePath {
		get { 
			return FilePaths.getFolderPath("campaign");
		}
	}

	private static CampaignProgress instance;
	
	/// <summary>
	/// Created on first access from the campaign folder path, which also reads the file; the setter
	/// lets another instance replace it.
	/// </summary>
	public static CampaignProgress Instance {
		get {
			if (instance == null) {
				instance = new CampaignProgress(campaignProgressFilePath);
			}
			return instance;
		}
		set {
			instance = value;
		}
	}
	
	[Serialized]
	public int version;
	
	/// <summary>
	/// Holds at most one entry per GUID from this class's own inserts, since every insertion looks
	/// the GUID up first.
	/// </summary>
	[Serialized]
	private List<CompletedScenario> completedScenarios = new List<CompletedScenario>();
	
	[Serialized]
	private CompletedScenario lastCompletedScenarioUnlock;

	[Serialized]
	private CompletedScenario lastCompletedScenario;
	
	[Serialized]
	public bool mapRevealed;

    [Serialized]
    public bool bonus1Revealed;

    private string filePath;

    /// <summary>
    /// filePath is stored for save and backups even when no file exists yet.
    /// </summary>
    public CampaignProgress(string filePath) {
		this.filePath = filePath;
		SavegameManager.Campaign.updateCache();
		SavegameManager.Savegames.updateCache();
		try {
			if (File.Exists(filePath)) {
				Debug.Log("Loading campaign progress file...");
                var gzipStream = new GZipInputStream(new FileStream(filePath, FileMode.Open, FileAccess.Read));
                using (StreamReader reader = new StreamReader(gzipStream))
                {
                    string line;
                    SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
                    // Each line is one JSON object deserialized into this instance, so a later
                    // line overwrites fields set by an earlier one; save writes a single line.
                    while ((line = reader.ReadLine()) != null)
                    {
                        Debug.Log(line);
                        Dictionary<string, object> jsonObject = (Dictionary<string, object>)Json.Deserialize(line);
                        Serializer.deserialize(context, this, jsonObject);
                    }
                    reader.Close();
                }
			}
		} catch (System.Exception e) {
			// A read or parse failure is only logged; fields keep whatever was loaded before it,
			// or their defaults.
			Debug.LogError("Couldn't properly load campaign progress file! " + e);
		}
	}

	/// <summary>
	/// A copy of the current file is kept as filePath_reset_backup before the state is cleared and
	/// saved.
	/// </summary>
	public void reset() {
		createBackupFile("reset_backup");

		this.version = campaignProgressVersion;
		completedScenarios.Clear();
		lastCompletedScenarioUnlock = null;
		lastCompletedScenario = null;
		mapRevealed = false;
		save();
	}

	public bool createBackupFile(string suffix) {
		if (!File.Exists(filePath))
			return false;

		// Any earlier backup with the same suffix is replaced. Without a saved file nothing is
		// copied and false is returned.
		string targetPath = filePath + "_" + suffix;

		if (File.Exists(targetPath))
			File.Delete(targetPath);

		File.Copy(filePath, targetPath);
		return true;
	}

    public void save()
    {
        // The file is recreated on every save and stamped with the current version.
        version = campaignProgressVersion;

        SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);

        using (GZipOutputStream gzoStream = new GZipOutputStream(new FileStream(filePath, FileMode.Create)))
        {
            using (StreamWriter writer = new StreamWriter(gzoStream))
            {
                // It serializes the shared Instance, which need not be this object, into this
                // object's filePath.
                writer.WriteLine(Json.Serialize(Serializer.serialize(context, CampaignProgress.Instance)));
            }
        }
    }

	public void mergeProgressFromFile(CampaignProgress otherProgress) {
		// Entries with empty GUIDs are skipped. New ones are copied with their time and flag;
		// existing ones keep their time and can only gain fullyCompleted. Last-completed markers
		// and previousTokenCount are not taken over.
		foreach (var c in otherProgress.completedScenarios) {
			if (string.IsNullOrEmpty(c.scenarioGUID)) {
				continue;
			}

			CompletedScenario check = getCompletedScenario(c.scenarioGUID);
			
			if (check == null) {
				check = new CompletedScenario();
				check.scenarioGUID = c.scenarioGUID;
				check.requiredTime = c.requiredTime;
				check.fullyCompleted = c.fullyCompleted;
				completedScenarios.Add(check);
			}
			
			check.fullyCompleted = check.fullyCompleted || c.fullyCompleted;
		}

		save();
	}

	public bool isCampaignScenario(string scenarioGUID) {
		foreach (var file in SavegameManager.Campaign.getFiles()) {
			if (file.savegameHeader.scenario.guid == scenarioGUID) {
				return true;
			}
		}
		
		return false;
	}
	
	public void setScenarioCompleted(string scenarioGUID, int requiredTime = 0, bool fullyCompleted = false) {
		if (string.IsNullOrEmpty(scenarioGUID)) {
			return;
		}

		CompletedScenario check = getCompletedScenario(scenarioGUID);

		// A first completion starts requiredTime at int.MaxValue so the Min below takes the given
		// time, and it marks the entry as the last unlock. For example, times 120 then 90 keep 90,
		// while the default 0 stays for good.
		if(check == null) {
			check = new CompletedScenario();
			check.requiredTime = int.MaxValue;
			completedScenarios.Add(check);
			lastCompletedScenarioUnlock = check;
		}

		// The last-completed marker moves on every call, even for a replay.
		lastCompletedScenario = check;
		
		check.scenarioGUID = scenarioGUID;
		check.requiredTime = Mathf.Min(check.requiredTime, requiredTime);
		check.fullyCompleted = check.fullyCompleted || fullyCompleted;
        save();
	}
	
	public void setScenarioUncompleted(string scenarioGUID) {
		CompletedScenario check = getCompletedScenario(scenarioGUID);
		// Remove returns false for an unknown GUID (check is null), so nothing is cleared or saved
		// in that case.
		if (completedScenarios.Remove(check)) {
            if (lastCompletedScenario != null && scenarioGUID.Equals(lastCompletedScenario.scenarioGUID)) {
                lastCompletedScenario = null;
            }

            if (lastCompletedScenarioUnlock != null && scenarioGUID.Equals(lastCompletedScenarioUnlock.scenarioGUID)) {
				lastCompletedScenarioUnlock = null;
			}
			save();
		}
	}
	
	private CompletedScenario getCompletedScenario(string scenarioGUID) {
        if(scenarioGUID == null) {
            return null;
        }

		foreach (CompletedScenario check in completedScenarios) {
			if (scenarioGUID.Equals(check.scenarioGUID)) {
				return check;
			}
		}
		return null;
	}

	/// <summary>
	/// One-shot read: the marker is cleared and saved, so a second call returns null.
	/// </summary>
	public string getAndClearLastCompletedScenarioUnlockGUID() {
		if (lastCompletedScenarioUnlock == null) {
			return null;
		}
		
		string temp = lastCompletedScenarioUnlock.scenarioGUID;
		lastCompletedScenarioUnlock = null;
		save();
		return temp;
	}
	
	public string getAndClearLastCompletedScenarioGUID()
	{
		if (lastCompletedScenario == null)
		{
			return null;
		}
		
		string temp = lastCompletedScenario.scenarioGUID;
		lastCompletedScenario = null;
		save();
		return temp;
	}
	
	public void updatePreviousTokenCount(string scenarioGUID) {
		
		CompletedScenario scenario = getCompletedScenario(scenarioGUID);
		if (scenario != null) {

			int currentTokenCount = scenario.getTokenCount();
			// An unchanged count skips the save, while an unknown GUID still triggers one.
			if (scenario.previousTokenCount == currentTokenCount) {
				return;
			}
			
			scenario.previousTokenCount = currentTokenCount;
		}

		save();
	}

	public string getLastCompletedScenarioUnlockGUID() {
		return lastCompletedScenarioUnlock != null ? lastCompletedScenarioUnlock.scenarioGUID : null;
	}

    public string getLastCompletedScenarioGUID() {
        return lastCompletedScenario != null ? lastCompletedScenario.scenarioGUID : null;
    }

    /// <summary>
    /// Check if scenario file is completed
    /// </summary>
    /// <param name="scenarioGUID"></param>
    /// <returns></returns>
	public bool isScenarioCompleted(string scenarioGUID) {
		// The tutorial counts as completed without an entry.
		return getCompletedScenario(scenarioGUID) != null || scenarioGUID == AssetManager.Instance.tutorialGUID;
	}

    /// <summary>
    /// Check if scenario file is fully completed
    /// </summary>
    /// <param name="scenarioGUID"></param>
    /// <returns></returns>
	public bool isScenarioFullyCompleted(string scenarioGUID) {
		var file = getCompletedScenario(scenarioGUID);
		return file != null && file.fullyCompleted;
	}

	public int getPreviousTokenCount(string scenarioGUID) {
		CompletedScenario scenario = getCompletedScenario(scenarioGUID);
		return scenario != null ? scenario.previousTokenCount : 0;
	}

	public bool getTokenCountChanged(string scenarioGUID) {
		CompletedScenario scenario = getCompletedScenario(scenarioGUID);
		if (scenario == null) {
			return false;
		}
		
		return scenario.getTokenCount() != scenario.previousTokenCount;
	}
	
	public int getTokenCount(string scenarioGUID) {

		CompletedScenario scenario = getCompletedScenario(scenarioGUID);
		if (scenario != null) {
			return scenario.getTokenCount();
		}

		return 0;
	}

    public int getMainCampaignTokenCount()
    {
        int counter = 0;
        foreach(CompletedScenario scenario in completedScenarios)
        {
            // Tutorial, bonus1 and DLC entries are left out, so only main-campaign scenarios add 1
            // or 2 each.
            if(!AssetManager.Instance.isDLCCampaignScenario(scenario.scenarioGUID)
                && scenario.scenarioGUID != AssetManager.Instance.tutorialGUID
                && scenario.scenarioGUID != AssetManager.Instance.bonus1GUID)
            {
                counter += scenario.getTokenCount();
            }
        }
        return counter;
    }

    public int getDLC1CampaignTokenCount()
    {
        int counter = 0;
        foreach (CompletedScenario scenario in completedScenarios)
        {
            if (AssetManager.Instance.isDLCCampaignScenario(scenario.scenarioGUID))
            {
                counter += scenario.getTokenCount();
            }
        }
        return counter;
    }

    /// <summary>
    /// Uses the same exclusions as the main token count; isMainCampaignCompleted compares the
    /// result against 26.
    /// </summary>
    public int getMainCampaignCompletedScenariosCount()
    {
        int counter = 0;
        foreach (CompletedScenario scenario in completedScenarios) {
            if (!AssetManager.Instance.isDLCCampaignScenario(scenario.scenarioGUID)
                && scenario.scenarioGUID != AssetManager.Instance.tutorialGUID
                && scenario.scenarioGUID != AssetManager.Instance.bonus1GUID) {
                counter++;
            }
        }
        return counter;
    }

    public int getDLC1CampaignCompletedScenariosCount()
    {
        int counter = 0;
        foreach (CompletedScenario scenario in completedScenarios)
        {
            if (AssetManager.Instance.isDLCCampaignScenario(scenario.scenarioGUID))
            {
                counter++;
            }
        }
        return counter;
    }

    public bool isMainCampaignCompleted()
    {
        return getMainCampaignCompletedScenariosCount() >= totalScenarioCountMainCampaign;
    }

    public bool isDLC1CampaignCompleted()
    {
        return getDLC1CampaignCompletedScenariosCount() >= totalScenarioCountDLC1Campaign;
    }

	/// <summary>
	/// Linear search of the campaign savegame files; returns null when no header matches the GUID.
	/// </summary>
	public SavegameFile getScenarioFile(string scenarioGUID) {
		foreach (var file in SavegameManager.Campaign.getFiles()) {
			if (file.savegameHeader.scenario.guid == scenarioGUID) {
				return file;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// One persisted entry per scenario. previousTokenCount holds the count last stored by
	/// updatePreviousTokenCount, which getTokenCountChanged compares against.
	/// </summary>
	private class CompletedScenario : SerializedRawObject {
		[Serialized]
		public string scenarioGUID;

		[Serialized]
		public int requiredTime;

		[Serialized]
		public bool fullyCompleted;
		
		[Serialized]
		public int previousTokenCount;
		
		public int getTokenCount() {
			if (fullyCompleted) {
				return 2;
			} else {
				return 1;
			}
		}
	}
	
}
