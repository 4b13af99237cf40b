/*
 * Drives the campaign menu scene: it picks and loads one campaign map scene additively, swaps maps
 * behind a full-screen fade, and runs the reveal sequence after a scenario is finished. A map
 * scene reports itself through onCampaignMapLoaded, the only method that sets campaignMap to a
 * map, so the loaders wait on that field rather than on the scene load alone. Completions flow
 * from onCampaignMapLoaded or the debug menu into onScenarioCompleted, which sets marker
 * visibility and may start animateReveal. Update pushes global water and wind shader values every
 * frame, and the static Instance lives from Awake to OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class CampaignMapController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; map code such as CampaignMapDefault.onStartPlaying
	/// reaches the controller through it.
	/// </summary>
	public static CampaignMapController Instance;

	public TrophyUnlockCamera trophyUnlockCamera;

	public Canvas menuCanvas;
	public CanvasGroup menuCanvasGroup;
	public CanvasGroup fader;
	public SplashMenu splashMenu;

	/// <summary>
	/// Set only by onCampaignMapLoaded and cleared during a map switch; null means no map scene has
	/// registered yet.
	/// </summary>
	public CampaignMapAbstract campaignMap { get; private set; }
	/// <summary>
	/// Its name is what reloadMap loads again; replaced whenever a new map scene finishes loading.
	/// </summary>
	private Scene loadedMapScene;

	public delegate void OnStartChangingCampaignMapHandler();
	/// <summary>
	/// Fired at the start of loadMapScene, before anything fades or unloads.
	/// </summary>
	public event OnStartChangingCampaignMapHandler OnStartChangingCampaignMap;

	public delegate void OnTransitionCampaignMapHandler();
	/// <summary>
	/// Fired after the old map scene is unloaded and before the new one starts loading.
	/// </summary>
	public event OnTransitionCampaignMapHandler OnTransitionCampaignMap;

	public delegate void OnFinishedChangingCampaignMapHandler();
	/// <summary>
	/// Fired after the new map's transition-in ends, before any triggered start of play.
	/// </summary>
	public event OnFinishedChangingCampaignMapHandler OnFinishedChangingCampaignMap;

	/// <summary>
	/// Property IDs resolved once in Awake so Update avoids string lookups each frame.
	/// </summary>
	private int waterTimeID;
	private int windSwayTimeID;
	private int windStrengthID;
	private int windTimeID;

	private void Awake()
	{
		Instance = this;
			
		I18N.GetInstance();
		SteamSynchronizer.onBoot();
		
		menuCanvas.gameObject.SetActive(true);
		
		//Cache savegames
		SavegameManager.Campaign.updateCache();
		// Filled before any map scene loads, since onCampaignMapLoaded and onScenarioCompleted
		// read the campaign file list.
		SavegameManager.Savegames.updateCache();

		waterTimeID = Shader.PropertyToID("_WaterTime");
		windTimeID = Shader.PropertyToID("_WeatherWindTime");
		windSwayTimeID = Shader.PropertyToID("_WeatherWindSwayTime");
		windStrengthID = Shader.PropertyToID("_WeatherWindStrength");
		
		Shader.SetGlobalFloat("_SuperBlurUITransparency", 1.0f);

		QualitySettings.shadowDistance = 70.0f;
	}

	/// <summary>
	/// Candidates are the base map plus the map of each installed DLC that names one; the saved
	/// name must also be in the build settings. If the last map belonged to a DLC that is no longer
	/// installed, the set lacks it and the base map is returned.
	/// </summary>
	private string determineInitialMapToLoad()
	{
		HashSet<string> avaialbleMaps = new HashSet<string>{ "campaignMap" };

		foreach (DLC dlc in ScriptableSingleton<AssetManager>.Instance.availableDLCs)
		{
			if (string.IsNullOrEmpty(dlc.campaignMapName))
				continue;

			if (ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(dlc.dlcID))
			{
				avaialbleMaps.Add(dlc.campaignMapName);
			}
		}

		string lastLoadedMap = Settings.Instance.lastLoadedCampaignMap;
		if (!avaialbleMaps.Contains(lastLoadedMap) || SceneUtility.GetBuildIndexByScenePath(lastLoadedMap) < 0)
			lastLoadedMap = "campaignMap";

		return lastLoadedMap;
	}

	private void Start()
	{
		// A map that registered before Start means nothing more is loaded here.
		if (campaignMap == null)
		{
			StartCoroutine(loadInitialScene());
		}
	}

	/// <summary>
	/// Additive LoadScene completes at the end of the frame, not at once, so the coroutine polls
	/// isLoaded before making the scene active.
	/// </summary>
	private IEnumerator loadInitialScene()
	{
		string mapToLoad = determineInitialMapToLoad();
		SceneManager.LoadScene(mapToLoad, LoadSceneMode.Additive);
		loadedMapScene = SceneManager.GetSceneByName(mapToLoad);
		
		while (!loadedMapScene.isLoaded) yield return null;
		SceneManager.SetActiveScene(loadedMapScene);
	}

	private void Update()
	{
		// Packs elapsed time, its cosine and the sine of half of it into one vector for water
		// shaders.
		Shader.SetGlobalVector(waterTimeID, new Vector4(Time.time, Mathf.Cos(Time.time), Mathf.Sin(Time.time / 2.0f)));
		
		Shader.SetGlobalFloat(windTimeID, Time.time);
		// Lerp(1, 2, 0.5) is 1.5, so sway time grows by half the frame step; at 60 frames per
		// second each frame adds about 0.0083.
		windSwayTime += Time.deltaTime / 3.0f * Mathf.Lerp(1, 2, 0.5f);
		Shader.SetGlobalFloat(windSwayTimeID, windSwayTime);
		Shader.SetGlobalFloat(windStrengthID, 0.5f);
		
		ShockwaveController.Instance.update(Time.deltaTime);
	}

	/// <summary>
	/// Chooses the other map from the type of the map currently registered.
	/// </summary>
	public void toggleLoadedMap()
	{
		if (campaignMap is CampaignMapDLC1)
			StartCoroutine(transitionToMap("campaignMap"));
		else
			StartCoroutine(transitionToMap("campaignMapDLC1"));
	}

	public void reloadMap(bool triggerStartPlaying)
	{
		StartCoroutine(transitionToMap(loadedMapScene.name, triggerStartPlaying));
	}
	
	private IEnumerator transitionToMap(string name, bool triggerStartPlaying = false)
	{
		yield return loadMapScene(name, triggerStartPlaying);
	}
	
	/// <summary>
	/// The order matters: input is locked and the save setting updated, the fade to black starts
	/// unawaited while the old map animates out, the old scene unloads, the new scene loads and
	/// registers, then input unlocks and the fade back starts before the new map's transition-in.
	/// </summary>
	private IEnumerator loadMapScene(string name, bool triggerStartPlaying)
	{
		if (OnStartChangingCampaignMap != null) OnStartChangingCampaignMap();

		Settings.Instance.lastLoadedCampaignMap = name;
		
		CampaignUIController.Instance.locked = true;
		campaignMap.cameraController.locked = true;
		// Moved out of the map scene so unloading it does not destroy this camera; it is destroyed
		// only after the new map has registered.
		GameObject oldCamera = campaignMap.cameraController.gameObject;
		DontDestroyOnLoad(oldCamera);
		
		// Keeps clicks from reaching the menu while the screen is covered.
		fader.blocksRaycasts = true;
		StartCoroutine(animateFade(1.0f, 1.0f));
		splashMenu.stopMapMusic();
		
		if (campaignMap != null)
		{
			yield return StartCoroutine(campaignMap.animateTransitionOut());
			yield return SceneManager.UnloadSceneAsync(campaignMap.gameObject.scene);
			if (OnTransitionCampaignMap != null) OnTransitionCampaignMap();
			
			campaignMap = null;
		}

		AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		
		while (!asyncLoad.isDone) yield return null;
		// Load completion alone is not enough: the next loop also waits for the new map to call
		// onCampaignMapLoaded, because every later step dereferences campaignMap.
		loadedMapScene = SceneManager.GetSceneByName(name);

		while (campaignMap == null) yield return null;
		SceneManager.SetActiveScene(loadedMapScene);
		
		Destroy(oldCamera);
		campaignMap.cameraController.locked = true;

		// The fade back runs alongside the rest of the method, and raycasts are released at once
		// rather than after it.
		StartCoroutine(animateFade(0.0f, 0.5f));
		fader.blocksRaycasts = false;

		CampaignUIController.Instance.locked = false;
		campaignMap.cameraController.locked = false;
			
		yield return StartCoroutine(campaignMap.animateTransitionIn());
		
		if (OnFinishedChangingCampaignMap != null) OnFinishedChangingCampaignMap();
		
		if (triggerStartPlaying)
		{
			onStartPlaying(false);
		}
	}
	
	/// <summary>
	/// Moves alpha from 1 - target to target whatever the current alpha, so target 1 fades in from
	/// 0 and target 0 fades out from 1. With duration 0.5 at 60 frames per second each step adds
	/// about 0.033, finishing in 30 frames; unscaled time keeps it running at time scale 0.
	/// </summary>
	public IEnumerator animateFade(float target, float duration)
	{
		float t = 0.0f;
		while (t < 1.0f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime / duration));
			fader.alpha = Mathf.Lerp(1.0f - target, target, t);
			
			yield return null;
		}
	}

	/// <summary>
	/// campaignMap must be set before Initialize and the marker queries below, and the campaign
	/// cache is refreshed so onScenarioCompleted sees current files.
	/// </summary>
	public void onCampaignMapLoaded(CampaignMapAbstract campaignMap)
	{
		this.campaignMap = campaignMap;

		SavegameManager.Campaign.updateCache();
		
		campaignMap.Initialize();
		
		// Hide splash menu if we've just quit from a campaign scenario
		if (GameSessionManager.Instance.hasQuitCampaignScenario || CampaignProgress.Instance.getTokenCountChanged(campaignMap.lastCompletedScenarioGUID))
		{
			splashMenu.setHidden();
			GameSessionManager.Instance.hasQuitCampaignScenario = false;
		}
		
		// Music follows the splash state left by the check above.
		if (splashMenu.visible)
		{
			splashMenu.playSplashMusic();
		}
		else
		{
			splashMenu.playMapMusic();
		}
		
		ScenarioMarker lastCompletedScenarioMarker = campaignMap.getScenarioMarker(campaignMap.lastCompletedScenarioGUID);
		ScenarioMarker rightmostVisibleMarker = campaignMap.getRightmostVisibleScenarioMarker(campaignMap.lastUnlockedScenarioGUID);

		// With no marker for a completed scenario, the camera starts on the rightmost visible
		// marker; otherwise onScenarioCompleted below focuses it.
		if (lastCompletedScenarioMarker == null && rightmostVisibleMarker != null)
		{
			campaignMap.cameraFocusOnInitialScenarioMarker(rightmostVisibleMarker);
		}
		
		// Runs even when nothing new was completed; a null or tutorial GUID returns at once.
		onScenarioCompleted(campaignMap.lastCompletedScenarioGUID);
		
		ObjectEventManager.Instance.enableStart();
		ObjectEventManager.Instance.updateObjects = true;
	}

	public void onStartPlaying(bool fromSplash)
	{
		campaignMap.onStartPlaying(fromSplash);
	}

	/// <summary>
	/// Registers only the first campaign savegame whose GUID matches as a built-in scenario; an
	/// unknown marker stops processing after that.
	/// </summary>
	public void onScenarioCompleted(string scenarioGUID)
	{
		if (scenarioGUID == null || scenarioGUID == ScriptableSingleton<AssetManager>.Instance.tutorialGUID) return;
		
		// register save game file
		foreach (SavegameFile file in SavegameManager.Campaign.getFiles())
		{
			if (file.savegameHeader.scenario.guid == scenarioGUID)
			{
				SavegameManager.Scenarios.registerFile(file.path, AbstractGameContent.ContentSource.BUILT_IN);
				break;
			}
		}

		// unlock outgoing connections
		ScenarioMarker scenarioMarker = campaignMap.getScenarioMarker(scenarioGUID);
		if (scenarioMarker == null) return;

		// Runs only on a first completion. A target fed by this scenario and by an already
		// completed one stays visible; a target fed only by this scenario is hidden here, and
		// animateReveal later unlocks its connection.
		if (CampaignProgress.Instance.getPreviousTokenCount(scenarioGUID) == 0)
		{
			foreach (ScenarioConnection connection in scenarioMarker.outgoingConnections)
			{
				bool showConnection = false;
				
				foreach (ScenarioConnection incomingConnection in connection.connectsTo.incomingConnections)
				{
					if (incomingConnection.connectsFrom != scenarioMarker && incomingConnection.connectsFrom.isCompleted())
					{
						showConnection = true;
						break;
					}
				}

				connection.connectsTo.setVisible(showConnection);
			}
		}
		
		campaignMap.cameraFocusOnInitialScenarioMarkerAfterUnlocking(scenarioMarker);
		
		if (CampaignProgress.Instance.getTokenCountChanged(scenarioGUID))
		{
			ScenarioMarker rightmostVisibleMarker = campaignMap.getRightmostVisibleScenarioMarker(null);
			StartCoroutine(animateReveal(scenarioMarker, rightmostVisibleMarker));
		}
	}

	/// <summary>
	/// Plays the reward sequence with input locked. The completed marker may be null, as on the
	/// first map reveal, and then only the reveal branch applies.
	/// </summary>
	public IEnumerator animateReveal(ScenarioMarker completedScenarioMarker, ScenarioMarker rightmostVisibleMarker)
	{
		CampaignUIController.Instance.locked = true;
		campaignMap.cameraController.locked = true;
		menuCanvasGroup.interactable = false;

		if (completedScenarioMarker != null && completedScenarioMarker.trophy != null)
		{
			trophyUnlockCamera.gameObject.SetActive(true);
			yield return StartCoroutine(trophyUnlockCamera.animateTrophy(completedScenarioMarker));
		}

		if (CampaignProgress.Instance.getPreviousTokenCount(completedScenarioMarker?.scenarioGUID) == 0)
		{
			yield return campaignMap.animateScenarioMarkerReveal(rightmostVisibleMarker);

			if (completedScenarioMarker != null)
			{
				foreach (ScenarioConnection connection in completedScenarioMarker.outgoingConnections)
				{
					if (connection.connectsTo.isUnlocked()) connection.unlock();
				}

				// Polls once per frame until no outgoing connection reports isUnlocking, so input
				// stays locked until every unlock animation ends.
				bool isUnlocking = true;
				while (isUnlocking)
				{
					isUnlocking = false;
					foreach (ScenarioConnection connection in completedScenarioMarker.outgoingConnections)
					{
						isUnlocking |= connection.isUnlocking;
					}
					
					yield return null;
				}
			}
		}

		campaignMap.onTokenCountChanged();
		// Updated only after the reveal, so the checks above still read the old previous count.
		CampaignProgress.Instance.updatePreviousTokenCount(completedScenarioMarker?.scenarioGUID);
		
		CampaignUIController.Instance.locked = false;
		campaignMap.cameraController.locked = false;
		menuCanvasGroup.interactable = true;
	}

	private void OnGUI()
	{
		if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI) return;
		
		GUILayout.BeginArea(new Rect(10.0f, 30.0f, 350.0f, Screen.height));
		
		debugMenuScrollPosition = GUILayout.BeginScrollView(debugMenuScrollPosition);

		GUIStyle label = new GUIStyle(GUI.skin.label);
		label.fontSize = 10;

		if (GUILayout.Button("Unlock all"))
		{
			// Every campaign scenario is marked completed, but only the first iteration reports an
			// unlock GUID, so onScenarioCompleted runs once.
			int i = 0;
			foreach (SavegameFile file in SavegameManager.Campaign.getFiles())
			{
				CampaignProgress.Instance.setScenarioCompleted(file.savegameHeader.scenario.guid, 0, false);
				if (i == 0 && Instance != null)
					Instance.onScenarioCompleted(CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID());
				i++;
			}
		}
		if (GUILayout.Button("Lock all"))
		{
			foreach (SavegameFile file in SavegameManager.Campaign.getFiles())
			{
				CampaignProgress.Instance.setScenarioUncompleted(file.savegameHeader.scenario.guid);
			}
		}

		if (CampaignProgress.Instance.bonus1Revealed)
		{
			if (GUILayout.Button("Set bonus1 hidden"))
			{
				CampaignProgress.Instance.bonus1Revealed = false;
				CampaignProgress.Instance.save();
			}
		}
		else
		{
			if (GUILayout.Button("Set bonus1 revealed"))
			{
				CampaignProgress.Instance.bonus1Revealed = true;
				CampaignProgress.Instance.save();
			}
		}


		GUILayout.Space(20);

		foreach (SavegameFile file in SavegameManager.Campaign.getFiles())
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(file.getName(), GUILayout.Width(150)))
			{
				Loader.Instance.loadSavegame(file.path, GameController.GameMode.NO_OVERRIDE, null, false, true);
			}

			string guid = file.savegameHeader.scenario.guid;
			
			if (CampaignProgress.Instance.isScenarioCompleted(guid))
			{
				if (GUILayout.Button("Set locked"))
				{
					CampaignProgress.Instance.setScenarioUncompleted(guid);
				}
			}
			else
			{
				if (GUILayout.Button("Set unlocked"))
				{
					CampaignProgress.Instance.setScenarioCompleted(guid, 0, false);

					if (Instance != null)
						Instance.onScenarioCompleted(CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID());
				}
			}
			
			if (!CampaignProgress.Instance.isScenarioCompleted(guid) || !CampaignProgress.Instance.isScenarioFullyCompleted(guid))
			{
				if (GUILayout.Button("Set completed"))
				{
					CampaignProgress.Instance.setScenarioCompleted(guid, 0, true);
					if (Instance != null)
					{
						// The unlock GUID is cleared and discarded so the completed GUID is the
						// one reported.
						CampaignProgress.Instance.getAndClearLastCompletedScenarioUnlockGUID();
						Instance.onScenarioCompleted(CampaignProgress.Instance.getAndClearLastCompletedScenarioGUID());
					}
				}
			}
			GUILayout.EndHorizontal();
		}

		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Kept between OnGUI calls so the scroll position survives frames.
	/// </summary>
	private Vector2 debugMenuScrollPosition;
	private float windSwayTime = 0.0f;

	private void OnDestroy()
	{
		Instance = null;
	}
}
