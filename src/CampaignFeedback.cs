/*
 * Keeps per-scenario feedback (time taken, end money, fun and difficulty ratings, comment,
 * finished flag) plus a username, stored as gzip-compressed JSON lines at the campaignFeedback
 * path. The lazily created Instance loads that file on first access, getFeedback hands out entries
 * and creates missing ones with default ratings, and save writes the whole object back as a single
 * line.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using ICSharpCode.SharpZipLib.GZip;

public class CampaignFeedback : SerializedRawObject {

	private const int campaignFeedbackVersion = 1;

	[Serialized]
	public int version;

	[Serialized]
	public string username;

	[Serialized]
	private List<ScenarioFeedback> scenarioFeedback = new List<ScenarioFeedback>();

	public class ScenarioFeedback : SerializedRawObject {
		
		[Serialized]
		public string scenarioGUID;

		[Serialized]
		public int requiredTime;

		[Serialized]
		public double endMoney;

		[Serialized]
		public int funRating;

		[Serialized]
		public int difficultyRating;

		[Serialized]
		public string comment;

		[Serialized]
		public bool finished;

	}

	private static string campaignFeedbackFilename {
		get {
			return FilePaths.getFolderPath("campaignFeedback");
		}
	}


	//load the feedback file if there is one
	private CampaignFeedback () {

		// The Steam persona name is filled in before the file is read.
		if (SteamManager.Initialized) {
			username = Steamworks.SteamFriends.GetPersonaName();
		}
		
		//load from saved file if any
		try {
			if (File.Exists(campaignFeedbackFilename)) {

				Debug.Log("Loading campaign feedback file...");
				using (StreamReader sr = new StreamReader(new GZipInputStream(new FileStream(campaignFeedbackFilename, FileMode.Open, FileAccess.Read)))) {
					String line;

					SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);

					// Every line is deserialized into this same object in turn.
					while((line = sr.ReadLine()) != null) {
						Debug.Log(line);
						Dictionary<string, object> rootObject = (Dictionary<string, object>)MiniJSON.Json.Deserialize(line);
						Serializer.deserialize(context, this, rootObject);
					}

					sr.Close();
				}

			}
		} catch(Exception e) {

			// Any failure is only logged, leaving the object with whatever was read before the
			// error.
			Debug.LogError("Couldn't properly load campaign feedback file! " + e);
		}

	}

	public void save () {
		// The version is set only when saving, so after a load the field holds the value read from
		// disk until the next save.
		version = campaignFeedbackVersion;
		SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
		using (GZipOutputStream fs = new GZipOutputStream(new FileStream(campaignFeedbackFilename, FileMode.Create))) {
			using (StreamWriter sw = new StreamWriter(fs)) {

				sw.WriteLine(MiniJSON.Json.Serialize(Serializer.serialize(context, Instance, null)));

			}
		}
	}

	private static CampaignFeedback instance;
	public static CampaignFeedback Instance {
		get {
			if (instance == null) {
				instance = new CampaignFeedback();
			}
			return instance;
		}
		set {
			instance = value;
		}
	}

	public ScenarioFeedback getFeedback (string scenarioGUID) {
		foreach (ScenarioFeedback sf in scenarioFeedback) {
			// Matching calls Equals on the argument, so scenarioGUID must not be null.
			if (scenarioGUID.Equals(sf.scenarioGUID)) {
				return sf;
			}
		}
		//none found, save a new one
		ScenarioFeedback feedBack = new ScenarioFeedback();
		feedBack.scenarioGUID = scenarioGUID;
		// A new entry starts with both ratings at 2 and is added to the list at once, so the next
		// save includes it even if nothing else is set.
		feedBack.difficultyRating = 2;
		feedBack.funRating = 2;
		scenarioFeedback.Add(feedBack);
		return feedBack;
	}
	
}
