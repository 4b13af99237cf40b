/*
 * Records recent per-tick diagnostics during a multiplayer session and, after a desync, writes
 * them into log files and packs those files into a zip archive for upload. Rolling buffers keyed
 * by network or logic tick hold recent checksums, stacktraces, weather, executed commands, key
 * events, random-number call sites and per-object states, and each buffer drops its oldest tick
 * once it is over capacity. setup must run before the logging, capture and output methods, because
 * it creates the loggers and the command recorder they write to. cleanup flushes those writers,
 * deletes the archives and resets state so that setup can run again. flush bundles the log files
 * into an archive and files it under a player id, and the upload coroutines request an upload
 * target, can add a comment to the archive, send it with a PUT and then delete the local file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Parkitect.UI;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using MiniJSON;
using NiceIO;
using UnityEngine;
using UnityEngine.Networking;
 
/// <summary>
/// Holds one session's diagnostic state; its logging members depend on setup having run and on
/// CommandController.Instance being available.
/// </summary>
public class DesyncHelper {
	/// <summary>
	/// Parsed from the presign response; id identifies the session to callers and upload is used as
	/// the PUT target for the archive bytes.
	/// </summary>
	public struct DesyncSession {
		public string id;
		public string upload;
	}

	/// <summary>
	/// Written to desync.log and encoded in the archive name as J, N or U.
	/// </summary>
	public enum JoinMode {
		UNKNOWN,
		NEW_GAME,
		JOIN
	}
	
	public ChecksumData desyncChecksumData { get; private set; }

	/// <summary>
	/// Stacktraces are kept for the last 100 stored network ticks; checksums and weather below are
	/// kept for 3000.
	/// </summary>
	private HistoricData<string[]> historicStacktraces;
	private HistoricData<Checksums> historicChecksums;
	private HistoricData<WeatherController.WeatherType> historicWeather;

	/// <summary>
	/// Pooled buffers reuse each tick's list or dictionary when a tick is evicted, so a returned
	/// container can later be cleared and reused for another tick.
	/// </summary>
	private PooledHistoricData<List<AbstractCommand>> lastExecutedCommands;
	private PooledHistoricData<List<AbstractCommand>> lastExecutedCommandsOnSend;
	private PooledHistoricData<List<AbstractCommand>> lastExecutedCommandsOnReceive;
	private PooledHistoricData<List<string>> lastShortTermKeyEvents;
	private PooledHistoricData<List<string>> lastKeyEvents;
	/// <summary>
	/// Random call-site buffers are keyed by logic tick, not network tick, because the add methods
	/// read the current logic tick count.
	/// </summary>
	private PooledHistoricData<List<HistoricRandomCallData>> lastRandomMainCalls;
	private PooledHistoricData<List<HistoricRandomCallData>> lastRandomPathfindingCalls;
	private PooledHistoricData<List<HistoricRandomCallData>> lastRandomAICalls;

	/// <summary>
	/// Snapshot buffers keyed by network tick; desync output compares them with the same tick's
	/// checksums.
	/// </summary>
	private PooledHistoricData<Dictionary<StationController, StationController.State>> historicStationControllerStates;
	private PooledHistoricData<Dictionary<PaymentProcessor, float>> historicPaymentProcessorAccumulatedDebt;
	private PooledHistoricData<Dictionary<PaymentProcessor, float>> historicPaymentProcessorMonthlyDueAmounts;
	private PooledHistoricData<Dictionary<Person, Vector3>> historicPeoplePositions;
	
	/// <summary>
	/// Maps a player id to an archive path: the host stores one entry per remote player from
	/// networkState, and a client stores one under its own id.
	/// </summary>
	private Dictionary<int, string> desyncArchives = new Dictionary<int, string>();

	/// <summary>
	/// Source location of one random-number draw, as passed in by the caller.
	/// </summary>
	private struct HistoricRandomCallData {
		public string sourceFilePath;
		public int sourceLineNumber;
	}

	private MemoryStream replaySerializedDataStream = new MemoryStream();
	private bool firstReplayData = true;

	/// <summary>
	/// Reset to UNKNOWN by cleanup; the joinedAt counts below are only logged when the mode is
	/// JOIN.
	/// </summary>
	private JoinMode joinMode = JoinMode.UNKNOWN;
	private int joinedAtNetworkTickCount;
	private int joinedAtLogicTickCount;
	/// <summary>
	/// Makes setup run once until cleanup clears it again.
	/// </summary>
	private bool setupDone = false;
	/// <summary>
	/// All writers stay null until setup and are set back to null by cleanup, so the members that
	/// use them without a null check need setup first.
	/// </summary>
	private DesyncHelperLogger stacktraceLogger = null;
	private DesyncHelperLogger desyncLogger = null;
	private DesyncHelperLogger decoScoreLogger = null;
	private DesyncHelperLogger pathfindingLogger = null;
	private DesyncHelperLogger objectIdLogger = null;
	private DesyncHelperLogger longTermPlansLogger = null;
	private CommandRecorder commandRecorder = null;
	private AbstractNetworkClient.INetworkPlayer networkPlayer = null;
	private NetworkState networkState = null;
	private string loggingDirectory;

	public Checksums hostDesyncChecksums { get; private set; }

	/// <summary>
	/// Reads the recorder directly, so it throws if setup has not run; captureCommand uses a zero
	/// count to detect its first capture.
	/// </summary>
	public int capturedCommands {
		get {
			return commandRecorder.capturedCommands;
		}
	}

	/// <summary>
	/// Capacities are counts of distinct ticks per buffer, so for example 30 keeps the commands of
	/// the 30 most recently started ticks.
	/// </summary>
	public DesyncHelper() {
		loggingDirectory = FilePaths.getFolderPath("Desync");
		historicStacktraces = new HistoricData<string[]>(100);
		historicChecksums = new HistoricData<Checksums>(3000);
		historicWeather = new HistoricData<WeatherController.WeatherType>(3000);
		lastExecutedCommands = new PooledHistoricData<List<AbstractCommand>>(30);
		lastExecutedCommandsOnSend = new PooledHistoricData<List<AbstractCommand>>(60);
		lastExecutedCommandsOnReceive = new PooledHistoricData<List<AbstractCommand>>(60);
		lastShortTermKeyEvents = new PooledHistoricData<List<string>>(60);
		lastKeyEvents = new PooledHistoricData<List<string>>(200);
		lastRandomMainCalls = new PooledHistoricData<List<HistoricRandomCallData>>(60);
		lastRandomPathfindingCalls = new PooledHistoricData<List<HistoricRandomCallData>>(60);
		lastRandomAICalls = new PooledHistoricData<List<HistoricRandomCallData>>(60);

		historicStationControllerStates = new PooledHistoricData<Dictionary<StationController, StationController.State>>(200);
		historicPaymentProcessorAccumulatedDebt = new PooledHistoricData<Dictionary<PaymentProcessor, float>>(60);
		historicPaymentProcessorMonthlyDueAmounts = new PooledHistoricData<Dictionary<PaymentProcessor, float>>(60);
	}

	/// <summary>
	/// Calls to this and the other MULTIPLAYER_DEBUG methods are dropped unless that symbol is
	/// defined; several draws in one logic tick append to the same pooled list.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void addHistoricRandomMainCallData(string sourceFilePath, int sourceLineNumber) {
		lastRandomMainCalls.getPool(CommandController.Instance.logicTickCount()).Add(new HistoricRandomCallData {sourceFilePath = sourceFilePath, sourceLineNumber = sourceLineNumber});
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void addHistoricRandomPathfindingCallData(string sourceFilePath, int sourceLineNumber) {
		lastRandomPathfindingCalls.getPool(CommandController.Instance.logicTickCount()).Add(new HistoricRandomCallData {sourceFilePath = sourceFilePath, sourceLineNumber = sourceLineNumber});
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void addHistoricRandomAICallData(string sourceFilePath, int sourceLineNumber) {
		lastRandomAICalls.getPool(CommandController.Instance.logicTickCount()).Add(new HistoricRandomCallData {sourceFilePath = sourceFilePath, sourceLineNumber = sourceLineNumber});
	}

	/// <summary>
	/// Ends a session: deletes every archive file still listed, flushes and releases the writers
	/// and empties the tick buffers, so the next setup starts with fresh writers.
	/// </summary>
	public void cleanup() {
		foreach (string archive in desyncArchives.Values) {
			// The existence check matters because the upload coroutines delete archives after
			// sending but leave their paths in desyncArchives.
			if (File.Exists(archive)) {
				File.Delete(archive);
			}
		}
		
		joinMode = JoinMode.UNKNOWN;
		firstReplayData = true;
		setupDone = false;
		stacktraceLogger?.flush();
		desyncLogger?.flush();
		decoScoreLogger?.flush();
		pathfindingLogger?.flush();
		commandRecorder?.flush();
		objectIdLogger?.flush();
		longTermPlansLogger?.flush();
		stacktraceLogger = null;
		desyncLogger = null;
		decoScoreLogger = null;
		pathfindingLogger = null;
		commandRecorder = null;
		objectIdLogger = null;
		longTermPlansLogger = null;
		historicChecksums.clear();
		historicStacktraces.clear();
		lastExecutedCommands.clear();
		lastExecutedCommandsOnSend.clear();
		lastExecutedCommandsOnReceive.clear();
		lastShortTermKeyEvents.clear();
		lastKeyEvents.clear();
		networkPlayer = null;
		networkState = null;
		desyncArchives.Clear();
		historicStationControllerStates.clear();
		lastRandomMainCalls.clear();
		lastRandomPathfindingCalls.clear();
		lastRandomAICalls.clear();
		Debug.Log($"Desync cleanup");
	}

	/// <summary>
	/// Creates the Desync folder if needed and opens one writer per log file; a second call before
	/// cleanup returns at once and keeps the existing writers.
	/// </summary>
	public void setup() {
		if (setupDone) return;
		setupDone = true;
		
		Debug.Log($"Desync setup");
		if (!Directory.Exists(loggingDirectory)) {
			Directory.CreateDirectory(loggingDirectory);
		}

		stacktraceLogger = new DesyncHelperLogger(loggingDirectory + "/stacktrace.log");
		desyncLogger = new DesyncHelperLogger(loggingDirectory + "/desync.log");
		decoScoreLogger = new DesyncHelperLogger(loggingDirectory + "/decoscore.log");
		pathfindingLogger = new DesyncHelperLogger(loggingDirectory + "/pathfinding.log");
		objectIdLogger = new DesyncHelperLogger(loggingDirectory + "/objects.log");
		longTermPlansLogger = new DesyncHelperLogger(loggingDirectory + "/longtermplans.log");
		commandRecorder = new CommandRecorder(loggingDirectory + "/desync.replay");
	}

	public void setJoinMode(JoinMode joinMode) {
		this.joinMode = joinMode;
	}

	/// <summary>
	/// Only logged by logDesyncOutput, and only when the join mode is JOIN.
	/// </summary>
	public void attachJoinTickInfo(int logicTickCount, int networkTickCount) {
		joinedAtLogicTickCount = logicTickCount;
		joinedAtNetworkTickCount = networkTickCount;
	}

	public void attachPlayer(AbstractNetworkClient.INetworkPlayer networkPlayer) {
		this.networkPlayer = networkPlayer;
	}

	public void attachDesyncChecksumData(ChecksumData desyncChecksumData) {
		this.desyncChecksumData = desyncChecksumData;
	}
	
	public void attachHostDesyncChecksums(Checksums hostDesyncChecksumData) {
		this.hostDesyncChecksums = hostDesyncChecksumData;
	}

	public void attachNetworkState(NetworkState networkState) {
		this.networkState = networkState;
	}

	/// <summary>
	/// Keeps one earlier savegame: an existing savegame.park becomes savegame_prev.park, replacing
	/// any older _prev file, so the returned path is free to write.
	/// </summary>
	private string clearAndGetSavegameFilePath() {
		var path = loggingDirectory + "/savegame.park";
		
		// Move existing savegame to savegame_prev.park
		if (File.Exists(path)) {
			var newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path) + "_prev" + System.IO.Path.GetExtension(path));
			if (File.Exists(newPath)) {
				File.Delete(newPath);
			}
			File.Move(path, newPath);
		}

		return path;
	}

	/// <summary>
	/// File.Copy without overwrite needs the target to be missing, which
	/// clearAndGetSavegameFilePath guarantees by moving the earlier file away.
	/// </summary>
	public void storeSavegame(SavegameFile savegameFile) {
		File.Copy(savegameFile.path, clearAndGetSavegameFilePath());
	}

	public void storeSavegame(byte[] savegameData) {
		File.WriteAllBytes(clearAndGetSavegameFilePath(), savegameData);
	}

	public void  storePeoplePositions(int networkTickCount) {
	}

	public bool tryGetHistoricPeoplePositionsForNetworkTick(int networkTickCount, out Dictionary<Person, Vector3> positions) {
		positions = null;
		return false;
	}

	/// <summary>
	/// Both buffers take the same tick's pooled dictionary, with one entry per processor that the
	/// manager lists at this moment.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void storeHistoricPaymentProcessorMonthlyDueAmounts(int networkTickCount) {
		Dictionary<PaymentProcessor, float> accumulatedDebt = historicPaymentProcessorAccumulatedDebt.getPool(networkTickCount);
		Dictionary<PaymentProcessor, float> dueAmounts = historicPaymentProcessorMonthlyDueAmounts.getPool(networkTickCount);
		foreach (PaymentProcessor processor in PaymentProcessorManager.Instance.getProcessors()) {
			accumulatedDebt[processor] = processor.getAccumulatedDebt();
			dueAmounts[processor] = processor.getCurrentMonthlyDueAmount();
		}
	}

	/// <summary>
	/// Returns the pooled dictionary itself, so its contents are cleared and reused once this tick
	/// leaves the 60-tick window.
	/// </summary>
	public bool tryGetHistoricPaymentProcessorAccumulatedDebt(int networkTickCount, out Dictionary<PaymentProcessor, float> accumulatedDebts) {
		return historicPaymentProcessorAccumulatedDebt.tryFetch(networkTickCount, out accumulatedDebts);
	}

	public bool tryGetHistoricPaymentProcessorMonthlyDueAmounts(int networkTickCount, out Dictionary<PaymentProcessor, float> dueAmounts) {
		return historicPaymentProcessorMonthlyDueAmounts.tryFetch(networkTickCount, out dueAmounts);
	}

	/// <summary>
	/// Stores the array reference from checksumData, not a copy.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void storeNetworkTickStacktraces(int networkTickCount, ChecksumData checksumData) {
		historicStacktraces.store(networkTickCount, checksumData.stacktraces);
	}

	public bool tryGetStacktracesForNetworkTick(int networkTickCount, out string[] stacktraces) {
		return historicStacktraces.tryFetch(networkTickCount, out stacktraces);
	}

	/// <summary>
	/// Not conditional, so checksums are recorded in every build and are available for comparison
	/// for the last 3000 network ticks.
	/// </summary>
	public void storeNetworkTickChecksums(int networkTickCount, ChecksumData checksumData) {
		historicChecksums.store(networkTickCount, checksumData.checksums);
	}

	public bool tryGetChecksumsForNetworkTick(int networkTickCount, out Checksums checksums) {
		return historicChecksums.tryFetch(networkTickCount, out checksums);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void storeHistoricWeatherType(int networkTickCount, WeatherController.WeatherType weatherType) {
		historicWeather.store(networkTickCount, weatherType);
	}

	public bool tryGetHistoricWeatherType(int networkTickCount, out WeatherController.WeatherType weatherType) {
		return historicWeather.tryFetch(networkTickCount, out weatherType);
	}

	/// <summary>
	/// Commands outside multiplayer mode are ignored; commands logged for the same network tick
	/// share one list.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void logExecutedCommand(int networkTickCount, AbstractCommand executedCommand) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		lastExecutedCommands.getPool(networkTickCount).Add(executedCommand);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void logExecutedCommandOnSend(int networkTickCount, AbstractCommand executedCommand) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		lastExecutedCommandsOnSend.getPool(networkTickCount).Add(executedCommand);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void logExecutedCommandOnReceive(int networkTickCount, AbstractCommand executedCommand) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		lastExecutedCommandsOnReceive.getPool(networkTickCount).Add(executedCommand);
	}

	/// <summary>
	/// Closed attractions are skipped, so their station controllers are absent from the snapshot;
	/// calling again for the same tick overwrites each controller's entry.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void storeStationControllerStates(int networkTickCount) {
		Dictionary<StationController, StationController.State> data = historicStationControllerStates.getPool(networkTickCount);
		foreach (Attraction attraction in GameController.Instance.park.getAttractions()) {
			if (attraction.isClosed()) continue;
			
			foreach (StationController stationController in attraction.getStationControllers()) {
				data[stationController] = stationController.getState();
			}
		}
	}

	/// <summary>
	/// Copies the pooled dictionary because the original is cleared and recycled when its tick is
	/// evicted, which would otherwise change the caller's snapshot.
	/// </summary>
	public bool tryGetHistoricStationControllerStates(int networkTickCount, out Dictionary<StationController, StationController.State> states) {
		Dictionary<StationController, StationController.State> fetchedStates;
		if (!historicStationControllerStates.tryFetch(networkTickCount, out fetchedStates)) {
			states = null;
			return false;
		}
		states = new Dictionary<StationController, StationController.State>(fetchedStates);
		return true;
	}

	/// <summary>
	/// Keyed by the current logic tick and kept for 200 ticks, while the short-term variant below
	/// keeps 60 and is recorded in every build.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	public void logKeyEvent(string keyEvent) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		int logicTickCount = CommandController.Instance.logicTickCount();
		lastKeyEvents.getPool(logicTickCount).Add(keyEvent);
	}
	
	public void logShortTermKeyEvent(string keyEvent) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		int logicTickCount = CommandController.Instance.logicTickCount();
		lastShortTermKeyEvents.getPool(logicTickCount).Add(keyEvent);
	}

	/// <summary>
	/// Writes to stacktrace.log, which flush adds to the archive only when it is not empty.
	/// </summary>
	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	internal void logMessage(string message) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		stacktraceLogger.addMessage(message);
	}

	/// <summary>
	/// Writes a full report into desync.log: session and player context, installed content, locks,
	/// windows, tick info, then checksum differences and every history buffer, and finally live
	/// park state. Weather, station states and payment data are looked up for networkTickCount,
	/// while the command, key-event and random-call sections dump each buffer's whole window.
	/// Campaigns, returning guests, paths and collisions are current values, not historic ones. The
	/// writers must exist, so setup is required first.
	/// </summary>
	internal void logDesyncOutput(ChecksumData expectedChecksumData, Checksums actualChecksums, int logicTickCount, int networkTickCount) {
		string roomName = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getName();

		desyncLogger.addMessage($"Platform: {CommandController.Instance.multiplayerController.ownState.runtimePlatform.ToString()}");
		desyncLogger.addMessage($"Room name: {roomName}");
		desyncLogger.addMessage($"Join mode: {joinMode.ToString()}");
		if (joinMode == JoinMode.JOIN) {
			desyncLogger.addMessage($"Joined at logic tick: {joinedAtLogicTickCount}");
			desyncLogger.addMessage($"Joined at network tick: {joinedAtNetworkTickCount}");
		}
		desyncLogger.addMessage("User type: " + (
			CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster()
				? "HOST"
				: "CLIENT"));

		foreach (DLC availableDLC in ScriptableSingleton<AssetManager>.Instance.availableDLCs) {
			desyncLogger.addMessage($"{availableDLC.dlcName} (installed: {availableDLC.isInstalled}, enabled:{DLC.isOwnedAndEnabledInCurrentPark(availableDLC.dlcID)})");
		}
		
		List<ModManager.ModEntry> mods = new List<ModManager.ModEntry>();
		int enabledModsCount = 0;
		// The header is written only before the first enabled mod, so "No mods enabled" replaces
		// it when the count stays zero.
		foreach (ModManager.ModEntry modEntry in ModManager.Instance.getModEntries()) {
			if (modEntry.isEnabled) {
				if (enabledModsCount == 0) {
					desyncLogger.addMessage($"Enabled mods:");
				}
				desyncLogger.addMessage($" - {modEntry.mod.getName()} ({modEntry.mod?.getVersionNumber()} #{modEntry.mod?.getVersionIdentifier()})");
				enabledModsCount++;
			}
		}
		if (enabledModsCount == 0) {
			desyncLogger.addMessage($"No mods enabled");
		}
		
		IReadOnlyDictionary<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> locks = GameController.Instance.park.lockManager.locksReadonly;
		if (locks.Count > 0) {
			desyncLogger.addMessage($"Behaviour locks:");
			foreach (KeyValuePair<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> keyValuePair in locks) {
				// Falls back to UNKNOWN when the lock holder's id has no known network state.
				string playerName = "UNKNOWN";
				if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(keyValuePair.Value.getID(), out NetworkState networkState)) {
					playerName = networkState?.playerName;
				}
				
				desyncLogger.addMessage($" - {keyValuePair.Key} by #{keyValuePair.Value?.getID()}: {playerName}");
			}
		} else {
			desyncLogger.addMessage($"No behaviour locks");
		}

		ReadOnlyCollection<UIWindowFrame> windows = UIWindowsController.Instance.getWindows();
		if (windows.Count > 0) {
			desyncLogger.addMessage($"Open windows:");
			foreach (UIWindowFrame window in windows) {
				desyncLogger.addMessage($" - {window?.windowContent?.ToString()}");
			}
		} else {
			desyncLogger.addMessage($"No windows open");
		}

		desyncLogger.addMessage($"Desync at network tick: {networkTickCount}");
		desyncLogger.addMessage($"While at logic tick: {logicTickCount} and network tick: {networkTickCount}");
		int networkTickLength = CommandController.Instance.multiplayerController.logicTicksPerNetworkTick;
		desyncLogger.addMessage($"Network tick length: {networkTickLength}");

		WeatherController.WeatherType weatherType;
		if (tryGetHistoricWeatherType(networkTickCount, out weatherType)) {
			desyncLogger.addMessage($"Weather: {weatherType?.ToString()}");
		} else {
			desyncLogger.addMessage($"No historic weather found");
		}

		List<AbstractCampaign> campaigns = GameController.Instance.park.campaignRunner.runningCampaigns;
		if (campaigns.Count > 0) {
			desyncLogger.addMessage($"Running campaigns (not historic):");
			foreach (AbstractCampaign campaign in campaigns) {
				desyncLogger.addMessage($" - {campaign.getReferenceName()}: {campaign.getName()}");
			}
		} else {
			desyncLogger.addMessage($"No running campaigns (not historic)");
		}

		// Without expected data only the context and the buffer sections are logged; the checksum,
		// station and stacktrace sections need the other side's data.
		if (expectedChecksumData != null) {
			string comparisonString;
			// compare returns false when the checksums differ and fills comparisonString, which is
			// also sent to the Unity error log.
			if (!expectedChecksumData.checksums.compare(actualChecksums, out comparisonString)) {
				desyncLogger.addMessage($"CHECKSUM COMPARISON:");
				desyncLogger.addMessage(comparisonString);
				Debug.LogError(comparisonString);
			}

			Dictionary<StationController, StationController.State> historicStationControllerStatesSnapshot;
			// Station snapshots are dumped only when that particular checksum differs and a
			// snapshot exists for this network tick.
			if (expectedChecksumData.checksums.stationControllerStates != actualChecksums.stationControllerStates &&
			    tryGetHistoricStationControllerStates(networkTickCount, out historicStationControllerStatesSnapshot)) {
				desyncLogger.addMessage($"HISTORIC STATION CONTROLLER STATES:");
				foreach (KeyValuePair<StationController, StationController.State> keyValuePair in historicStationControllerStatesSnapshot) {
					desyncLogger.addMessage($" - {keyValuePair.Key.getAttraction()?.getReferenceName()}#{keyValuePair.Key.getAttraction()?.objectID} controller index {keyValuePair.Key.stationIndex} = {keyValuePair.Value}");
				}
			}
			
			desyncLogger.addMessage($"CHECKSUMS ON DESYNC:");
			desyncLogger.addMessage(actualChecksums.output());
			desyncLogger.addMessage($"LAST STACKTRACES:");
			if (expectedChecksumData.stacktraces != null) {
				foreach (string stacktrace in expectedChecksumData.stacktraces) {
					desyncLogger.addMessage(stacktrace);
				}
			}
		}

		// Each buffer section is printed in tick insertion order, oldest first, and skipped
		// entirely when the buffer is empty.
		if (lastExecutedCommands.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"LAST COMMANDS:");
			foreach (KeyValuePair<int, List<AbstractCommand>> valuePair in lastExecutedCommands.iterateValues()) {
				desyncLogger.addMessage($"Network Tick #{valuePair.Key}");
				foreach (AbstractCommand command in valuePair.Value) {
					desyncLogger.addMessage($" - {command}");
				}
			}
		}
		if (lastExecutedCommandsOnSend.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"LAST COMMANDS (TRIGGERED ON SEND):");
			foreach (KeyValuePair<int, List<AbstractCommand>> valuePair in lastExecutedCommandsOnSend.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (AbstractCommand command in valuePair.Value) {
					desyncLogger.addMessage($" - {command}");
				}
			}
		}
		if (lastExecutedCommandsOnReceive.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"LAST COMMANDS (TRIGGERED ON RECEIVE):");
			foreach (KeyValuePair<int, List<AbstractCommand>> valuePair in lastExecutedCommandsOnReceive.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (AbstractCommand command in valuePair.Value) {
					desyncLogger.addMessage($" - {command}");
				}
			}
		}
		if (lastKeyEvents.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"LAST KEY EVENTS:");
			foreach (KeyValuePair<int, List<string>> valuePair in lastKeyEvents.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (string keyEvent in valuePair.Value) {
					desyncLogger.addMessage($" - {keyEvent}");
				}
			}
		}
		if (lastShortTermKeyEvents.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"LAST SHORT TERM KEY EVENTS:");
			foreach (KeyValuePair<int, List<string>> valuePair in lastShortTermKeyEvents.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (string keyEvent in valuePair.Value) {
					desyncLogger.addMessage($" - {keyEvent}");
				}
			}
		}
		
		Dictionary<PaymentProcessor, float> accumulatedDebts;
		if (tryGetHistoricPaymentProcessorAccumulatedDebt(networkTickCount, out accumulatedDebts)) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"PAYMENT PROCESSOR ACCUMULATED DEBTS:");
			foreach (KeyValuePair<PaymentProcessor, float> keyValuePair in accumulatedDebts) {
				// The "R" round-trip format with invariant culture prints every float digit that
				// survives parsing back, so values from different machines can be compared text to
				// text.
				desyncLogger.addMessage($" - {keyValuePair.Key}:{keyValuePair.Value.ToString("R", CultureInfo.InvariantCulture)}");
			}
		}
		Dictionary<PaymentProcessor, float> dueAmounts;
		if (tryGetHistoricPaymentProcessorMonthlyDueAmounts(networkTickCount, out dueAmounts)) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"PAYMENT PROCESSOR DUE AMOUNTS:");
			foreach (KeyValuePair<PaymentProcessor, float> keyValuePair in dueAmounts) {
				desyncLogger.addMessage($" - {keyValuePair.Key}:{keyValuePair.Value.ToString("R", CultureInfo.InvariantCulture)}");
			}
		}

		if (lastRandomMainCalls.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"RANDOM MAIN CALLS:");
			foreach (KeyValuePair<int, List<HistoricRandomCallData>> valuePair in lastRandomMainCalls.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (HistoricRandomCallData data in valuePair.Value) {
					desyncLogger.addMessage($" - {data.sourceFilePath}:{data.sourceLineNumber}");
				}
			}
		}

		if (lastRandomPathfindingCalls.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"RANDOM PATHFINDING CALLS:");
			foreach (KeyValuePair<int, List<HistoricRandomCallData>> valuePair in lastRandomPathfindingCalls.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (HistoricRandomCallData data in valuePair.Value) {
					desyncLogger.addMessage($" - {data.sourceFilePath}:{data.sourceLineNumber}");
				}
			}
		}
		
		if (lastRandomAICalls.hasData()) {
			desyncLogger.addMessage($"\n========================================\n");
			desyncLogger.addMessage($"RANDOM AI CALLS:");
			foreach (KeyValuePair<int, List<HistoricRandomCallData>> valuePair in lastRandomAICalls.iterateValues()) {
				desyncLogger.addMessage($"Logic Tick #{valuePair.Key}");
				foreach (HistoricRandomCallData data in valuePair.Value) {
					desyncLogger.addMessage($" - {data.sourceFilePath}:{data.sourceLineNumber}");
				}
			}
		}
		
		ReturningGuests returningGuests = GameController.Instance.park.returningGuests;
		desyncLogger.addMessage($"\n========================================\n");
		desyncLogger.addMessage($"RETURNING GUESTS:");
		// Printed from both the list and the hash set, each entry with its hash code, so the two
		// collections can be compared within one report.
		foreach (ReturningGuests.ReturningGuest entry in returningGuests.getReturningGuestsList()) {
			desyncLogger.addMessage($" - ({entry.GetHashCode()}): {entry}");
		}
		desyncLogger.addMessage($"RETURNING GUEST HASHES:");
		foreach (ReturningGuests.ReturningGuest entry in returningGuests.getReturningGuestsHashSet()) {
			desyncLogger.addMessage($" - ({entry.GetHashCode()}): {entry}");
		}

		desyncLogger.addMessage($"\n========================================\n");
		desyncLogger.addMessage($"PATH DIRECTLY COVERED:");
		// Only Path blocks are listed, one line per path with its center and cover flags.
		foreach (Block block in GameController.Instance.park.blockData.getAllBlocks()) {
			if (block is Path path) {
				desyncLogger.addMessage($" - {path.centerPosition.ToString("R", CultureInfo.InvariantCulture)}: {path.isDirectlyCovered()} (solid cover: {path.getHasSolidCover()} tunnel: {path.getIsInsideTunnel()})");
			}
		}
		
		desyncLogger.addMessage($"\n========================================\n");
		desyncLogger.addMessage($"COLLISION DATA");
		logOctree(desyncLogger, Collisions.Instance.octree.getRootNode());
	}
	
	/// <summary>
	/// Dumps the collision octree depth first, one line per node's bounds and one per stored
	/// object, indenting by depth.
	/// </summary>
	internal void logOctree(DesyncHelperLogger logger, BoundsOctreeNode<BoundingVolume> node, int depth = 1) {
		// Builds a space followed by depth dashes: depth 1 gives " -", depth 3 gives " ---";
		// object lines add one more dash.
		string indentation = new StringBuilder(depth + 2).Append(" ").Insert(1, "-", depth).ToString();
		Bounds bounds = node.GetBounds();
		logger.addMessage($"{indentation} [BOUNDS] C:{bounds.center.ToString("R", CultureInfo.InvariantCulture)} S:{bounds.size.ToString("R", CultureInfo.InvariantCulture)}");
		foreach (BoundsOctreeNode<BoundingVolume>.OctreeObject nodeObject in node.getObjects()) {
			SerializedMonoBehaviour serializedMonoBehaviour = nodeObject.Obj.serializedMonoBehaviour;
			logger.addMessage($"{indentation}- [OBJECT] C:{nodeObject.Bounds.center.ToString()} S:{nodeObject.Bounds.size.ToString("R", CultureInfo.InvariantCulture)} = {serializedMonoBehaviour?.getReferenceName()}#{serializedMonoBehaviour?.objectID} BV-P: {nodeObject.Obj.position.ToString("R", CultureInfo.InvariantCulture)} BV-R: {nodeObject.Obj.rotation.ToString("R", CultureInfo.InvariantCulture)} BV-S: {nodeObject.Obj.scale.ToString("R", CultureInfo.InvariantCulture)}");
		}

		if (node.HasChildren) {
			foreach (BoundsOctreeNode<BoundingVolume> childNode in node.getChildren()) {
				// Children are printed at depth + 1 right after their parent's objects, so nesting
				// shows in the dash count.
				logOctree(logger, childNode, depth + 1);
			}
		}
	}

	/// <summary>
	/// Recorded in every build, unlike the other message loggers below, and needs setup to have
	/// created desyncLogger.
	/// </summary>
	internal void logDesyncMessage(string message) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		desyncLogger.addMessage(message);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	internal void logDecoScoreMessage(string message) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		decoScoreLogger.addMessage(message);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	internal void logPathfindingMessage(string message) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		pathfindingLogger.addMessage(message);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	internal void logObjectIdMessage(string message) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		objectIdLogger.addMessage(message);
	}

	[System.Diagnostics.Conditional("MULTIPLAYER_DEBUG")]
	internal void logLongTermPlanMessage(string message) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		longTermPlansLogger.addMessage(message);
	}

	/// <summary>
	/// Writes the replay header before the first captured command (the recorder's count is still
	/// 0), then stores each payload with the sender's connection id and the unscaled time.
	/// </summary>
	public void captureCommand(int connectionId, byte[] data) {
		if (!CommandController.Instance.isInMultiplayerMode()) return;
		if (capturedCommands == 0) { // First command captured
			commandRecorder.writeHeader(new ReplayCommands.Header {
				connectionId = CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().getID(),
				isHost = CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster()
			});
		}
		commandRecorder.captureCommand(connectionId, data, Time.unscaledTime);
	}

	/// <summary>
	/// Flushes every writer; with desynced false it stops there. Otherwise it gathers the existing
	/// log files, zips them under a name built from player and room data, records the archive under
	/// a player id, and for a host outside replay mode reopens the writers for appending.
	/// </summary>
	public void flush(bool desynced=true) {
		bool initiator = CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster();
		bool isReplayMode = CommandController.Instance.multiplayerController.isReplayMode;

		stacktraceLogger?.flush();
		desyncLogger?.flush();
		decoScoreLogger?.flush();
		pathfindingLogger?.flush();
		commandRecorder?.flush();
		objectIdLogger?.flush();
		longTermPlansLogger?.flush();

		if (!desynced) return;


		List<string> filesToZip = new List<string>();
		string oldConsoleLogPath = null;
		// The console log is zipped through a copy named DesyncPlayer.log, which is deleted again
		// once the archive is written.
		if (File.Exists(Application.consoleLogPath)) {
			oldConsoleLogPath = loggingDirectory + "/DesyncPlayer.log";
			if (File.Exists(oldConsoleLogPath))
				File.Delete(oldConsoleLogPath);
			File.Copy(Application.consoleLogPath, oldConsoleLogPath);
			filesToZip.Add(oldConsoleLogPath);
		}
		if (File.Exists(loggingDirectory + "/savegame.park")) {
			filesToZip.Add(loggingDirectory + "/savegame.park");
		}
		FileInfo fileInfo = new FileInfo(loggingDirectory + "/stacktrace.log");
		if (fileInfo.Exists && fileInfo.Length > 0) {
			filesToZip.Add(loggingDirectory + "/stacktrace.log");
		}
		// Counts down from 100 and adds only the first numbered file found, the highest one;
		// stacktrace files must also be non-empty. With files .1 to .3 present, only
		// stacktrace.3.log is added.
		for (int i = 100; i > 0; i--) {
			fileInfo = new FileInfo(loggingDirectory + "/stacktrace." + i.ToString() + ".log");
			if (fileInfo.Exists && fileInfo.Length > 0) {
				filesToZip.Add(loggingDirectory + "/stacktrace." + i.ToString() + ".log");
				break;
			}
		}
		if (File.Exists(loggingDirectory + "/desync.log")) {
			filesToZip.Add(loggingDirectory + "/desync.log");
		}
		for (int i = 100; i > 0; i--) {
			if (File.Exists(loggingDirectory + "/desync." + i.ToString() + ".log")) {
				filesToZip.Add(loggingDirectory + "/desync." + i.ToString() + ".log");
				break;
			}
		}
		if (File.Exists(loggingDirectory + "/desync.replay")) {
			filesToZip.Add(loggingDirectory + "/desync.replay");
		}
		if (File.Exists(loggingDirectory + "/decoscore.log")) {
			filesToZip.Add(loggingDirectory + "/decoscore.log");
		}
		for (int i = 100; i > 0; i--) {
			if (File.Exists(loggingDirectory + "/decoscore." + i.ToString() + ".log")) {
				filesToZip.Add(loggingDirectory + "/decoscore." + i.ToString() + ".log");
				break;
			}
		}
		if (File.Exists(loggingDirectory + "/objects.log")) {
			filesToZip.Add(loggingDirectory + "/objects.log");
		}
		if (File.Exists(loggingDirectory + "/longtermplans.log")) {
			filesToZip.Add(loggingDirectory + "/longtermplans.log");
		}
		if (File.Exists(loggingDirectory + "/pathfinding.log")) {
			filesToZip.Add(loggingDirectory + "/pathfinding.log");
		}
		for (int i = 100; i > 0; i--) {
			if (File.Exists(loggingDirectory + "/pathfinding." + i.ToString() + ".log")) {
				filesToZip.Add(loggingDirectory + "/pathfinding." + i.ToString() + ".log");
				break;
			}
		}
		
		// Fields: remote player id, remote state id and name, HOST or CLIENT, own id and name, the
		// room name passed through GetStableHashCode, and J, N or U for the join mode. A missing
		// remote player or state gives "-", and a null room name formats as empty text.
		string archiveName = "Desync_{0}_{1}_({2}-{3})__{4}_{5}";
		archiveName = string.Format(archiveName,
			networkPlayer != null ? networkPlayer.getID().ToString() : "-",
			networkState != null ? networkState.playerID + "-" + networkState.playerName : "-",
			CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster() ? "HOST" : "CLIENT",
			$"{CommandController.Instance.multiplayerController.ownState.playerID}-{CommandController.Instance.multiplayerController.ownState.playerName}",
			CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getName()?.GetStableHashCode(),
			joinMode == JoinMode.JOIN ? "J" : (joinMode == JoinMode.NEW_GAME ? "N" : "U"));
	
		char[] invalids = System.IO.Path.GetInvalidFileNameChars();
		// Splitting on invalid file name characters with empty entries removed and joining with
		// "_" turns each run of them into one underscore and drops them at both ends, so "a/b::c"
		// becomes "a_b_c"; trailing dots are removed afterwards.
		archiveName = String.Join("_", archiveName.Split(invalids, StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');

		// The archive is written into the logging directory, replacing any earlier archive with
		// the same name.
		string archivePath = zip(filesToZip, archiveName);

		if (oldConsoleLogPath != null) {
			File.Delete(oldConsoleLogPath);
		}
		Debug.Log($"Desync log written to: {archivePath}");

		// The host files the archive under the remote player from networkState and stores nothing
		// when that state is null; a client uses its own id, which is the key uploadDesyncFiles
		// looks up.
		if (CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster()) {
			if (networkState != null) {
				desyncArchives[networkState.player.getID()] = archivePath;
			}
		} else {
			desyncArchives[CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().getID()] = archivePath;
		}

		// Automatically restart loggers if host (there won't necessarily be a new cleanup call)
		if (initiator && !isReplayMode) {
			stacktraceLogger?.reopenAppend();
			desyncLogger?.reopenAppend();
			decoScoreLogger?.reopenAppend();
			pathfindingLogger?.reopenAppend();
			commandRecorder?.reopenAppend();
			objectIdLogger?.reopenAppend();
			longTermPlansLogger?.reopenAppend();
		}
	}

	/// <summary>
	/// Writes each listed file as one flat entry named after its file name, keeping its last write
	/// time, at compression level 3, and returns the archive path.
	/// </summary>
	private string zip(List<string> filePaths, string archiveName) {
		NPath tmpArchivePath = new NPath(loggingDirectory).Combine($"{archiveName}.zip");
		if (tmpArchivePath.FileExists()) tmpArchivePath.Delete();

		ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(tmpArchivePath.ToString()));
		zipOutputStream.SetLevel(3);
		// DefaultCodePage is a static setting, so setting UTF-8 here also applies to any later zip
		// work in the process.
		ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;

		for (int i = 0; i < filePaths.Count; ++i) {
			var fileInfo = new FileInfo(filePaths[i]);

			var entry = new ZipEntry(ZipEntry.CleanName(fileInfo.Name));
			entry.DateTime = fileInfo.LastWriteTime;
			entry.Size = fileInfo.Length;
			zipOutputStream.PutNextEntry(entry);

			var buffer = new byte[4096];
			using(FileStream inputStream = File.OpenRead(filePaths[i])) {
				StreamUtils.Copy(inputStream, zipOutputStream, buffer);
			}

			zipOutputStream.CloseEntry();
		}

		// With IsStreamOwner set, Close also closes the file stream from File.Create, so the
		// archive can be read or deleted afterwards.
		zipOutputStream.IsStreamOwner = true;
		zipOutputStream.Close();

		return tmpArchivePath.ToString();
	}

	/// <summary>
	/// A coroutine that must be driven by Unity, yielding while each web request runs. It requests
	/// an upload target for the session, reports the session, then sends this player's archive with
	/// a PUT. The archive is deleted after the session request fails, after a malformed reply, and
	/// after the upload whether it succeeds or fails, while its entry stays in desyncArchives.
	/// </summary>
	public IEnumerator uploadDesyncFiles(string prefix, string comment, string sessionID, Action<DesyncSession> onDesyncSessionCreated, Action<string> onDesyncSessionCreationFailed, Action<DesyncSession> onUploadSuccess, Action<DesyncSession, string> onUploadFailed) {
		// A blank or whitespace comment counts as none; otherwise the prefix is marked, so prefix
		// "abc" with comment " hi " becomes "167COMMENT-abc" once the line below runs.
		if (comment != null && comment.Trim().Length > 0) {
			prefix = "COMMENT-" + prefix;
			comment = comment.Trim();
		} else {
			comment = null;
		}
		
		prefix = "167" + prefix;

		string archivePath;
		bool archiveFound = desyncArchives.TryGetValue(CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().getID(), out archivePath);
		
		using (UnityWebRequest webRequest = UnityWebRequest.Get("https://reports.example/desync-url-presign?session=" + sessionID + "&client&prefix=" + prefix))
		{
			yield return webRequest.SendWebRequest();
			if (webRequest.isNetworkError || webRequest.isHttpError)
			{
				Debug.LogError($"Error: {webRequest.error}");
				onDesyncSessionCreationFailed(webRequest.error);
				if (archiveFound) {
					File.Delete(archivePath);
				}
				yield break;
			} else {
				var resultBody = (Dictionary<string, object>) Json.Deserialize(webRequest.downloadHandler.text);
				// The reply must be a JSON object with both id and upload; a missing key reports
				// "Wrong data format".
				if (!resultBody.TryGetValue("id", out var idObj) || !resultBody.TryGetValue("upload", out var uploadObj)) {
					Debug.LogError("Wrong data format");
					onDesyncSessionCreationFailed("Wrong data format");
					if (archiveFound) {
						File.Delete(archivePath);
					}
					yield break;
				}

				DesyncSession desyncSession = new DesyncSession {
					id = (string) idObj,
					upload = (string) uploadObj
				};
				
				// The session is reported before the archive check, so callers receive it even
				// when the upload then fails for lack of an archive.
				onDesyncSessionCreated(desyncSession);

				if (!archiveFound) {
					onUploadFailed(desyncSession, "Could not find desync archive");
					yield break;
				}

				if (comment != null) {
					// Rewrites the archive in place to add comment.txt before its bytes are read
					// for sending.
					attachCommentToArchive(archivePath, comment);
				}
				byte[] bytes = File.ReadAllBytes(archivePath);
				using (UnityWebRequest putRequest = UnityWebRequest.Put(desyncSession.upload, bytes))
				{
					putRequest.SetRequestHeader("Content-Size", bytes.Length.ToString());
					putRequest.SetRequestHeader("Content-Type", "application/zip");
					yield return putRequest.Send();

					if (putRequest.isNetworkError || putRequest.isHttpError)
					{
						Debug.LogError(putRequest.error);
						onUploadFailed(desyncSession, putRequest.error);
						if (archiveFound) {
							File.Delete(archivePath);
						}
					} else {
						onUploadSuccess(desyncSession);
						if (archiveFound) {
							File.Delete(archivePath);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same flow as uploadDesyncFiles, but run by the host for one remote player: the host flag is
	/// sent, the archive is looked up under that player's id, and every callback receives the
	/// player.
	/// </summary>
	public IEnumerator uploadHostDesyncFiles(string prefix, string comment, string sessionID, AbstractNetworkClient.INetworkPlayer networkPlayer, Action<AbstractNetworkClient.INetworkPlayer, DesyncSession> onDesyncSessionCreated, Action<AbstractNetworkClient.INetworkPlayer, string> onDesyncSessionCreationFailed, Action<AbstractNetworkClient.INetworkPlayer, DesyncSession> onUploadSuccess, Action<AbstractNetworkClient.INetworkPlayer, DesyncSession, string> onUploadFailed) {
		if (comment != null && comment.Trim().Length > 0) {
			prefix = "COMMENT-" + prefix;
			comment = comment.Trim();
		} else {
			comment = null;
		}
		
		prefix = "167" + prefix;

		string archivePath;
		bool archiveFound = desyncArchives.TryGetValue(networkPlayer.getID(), out archivePath);
		
		using (UnityWebRequest webRequest = UnityWebRequest.Get("https://reports.example/desync-url-presign?session=" + sessionID + "&host&prefix=" + prefix))
		{
			yield return webRequest.SendWebRequest();
			if (webRequest.isNetworkError || webRequest.isHttpError)
			{
				Debug.LogError($"Error: {webRequest.error}");
				onDesyncSessionCreationFailed(networkPlayer, webRequest.error);
				if (archiveFound) {
					File.Delete(archivePath);
				}
				yield break;
			} else {
				var resultBody = (Dictionary<string, object>) Json.Deserialize(webRequest.downloadHandler.text);
				if (!resultBody.TryGetValue("id", out var idObj) || !resultBody.TryGetValue("upload", out var uploadObj)) {
					Debug.LogError("Wrong data format");
					onDesyncSessionCreationFailed(networkPlayer, "Wrong data format");
					if (archiveFound) {
						File.Delete(archivePath);
					}
					yield break;
				}

				DesyncSession desyncSession = new DesyncSession {
					id = (string) idObj,
					upload = (string) uploadObj
				};
				
				onDesyncSessionCreated(networkPlayer, desyncSession);

				if (!archiveFound) {
					onUploadFailed(networkPlayer, desyncSession, "Could not find desync archive");
					yield break;
				}

				if (comment != null) {
					attachCommentToArchive(archivePath, comment);
				}
				byte[] bytes = File.ReadAllBytes(archivePath);
				using (UnityWebRequest putRequest = UnityWebRequest.Put(desyncSession.upload, bytes))
				{
					putRequest.SetRequestHeader("Content-Size", bytes.Length.ToString());
					putRequest.SetRequestHeader("Content-Type", "application/zip");
					yield return putRequest.Send();

					if (putRequest.isNetworkError || putRequest.isHttpError)
					{
						Debug.LogError(putRequest.error);
						onUploadFailed(networkPlayer, desyncSession, putRequest.error);
						if (archiveFound) {
							File.Delete(archivePath);
						}
					} else {
						onUploadSuccess(networkPlayer, desyncSession);
						if (archiveFound) {
							File.Delete(archivePath);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reads the whole archive into memory first, because the same file is then truncated and
	/// rewritten. Every entry is copied back, recompressed at level 3, and comment.txt holding the
	/// UTF-8 comment is added as the last entry.
	/// </summary>
	private void attachCommentToArchive(string archivePath, string comment) {
		MemoryStream archiveCopy = new MemoryStream();
		using (var archive = File.Open(archivePath, FileMode.Open))
		{
			archive.CopyTo(archiveCopy);
			archive.Close();
		}
		archiveCopy.Seek(0, SeekOrigin.Begin);
		
		ZipOutputStream zout = new ZipOutputStream(File.Open(archivePath, FileMode.Truncate));
		zout.SetLevel(3);
		ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;
		
		using (ZipInputStream zipInputStream = new ZipInputStream(archiveCopy))
		{

			// Copy prepped zip file entries
			ZipEntry entry;
			while ((entry = zipInputStream.GetNextEntry()) != null)
			{
				// Copying the entry keeps the original name and timestamps; the data read from the
				// input stream is decompressed and is compressed again on write.
				ZipEntry fileEntry = new ZipEntry(entry);
				zout.PutNextEntry(fileEntry);

				var buffer = new byte[4096];
				StreamUtils.Copy(zipInputStream, zout, buffer);
				zout.CloseEntry();
			}
		}
		
		// Write comment entry
		var commentEntry = new ZipEntry("comment.txt");
		commentEntry.DateTime = DateTime.Now;
		byte[] content = Encoding.UTF8.GetBytes(comment);
		commentEntry.Size = content.Length;
		zout.PutNextEntry(commentEntry);
		zout.Write(content, 0, content.Length);
		zout.CloseEntry();
		
		zout.IsStreamOwner = true;
		zout.Close();
	}

	/// <summary>
	/// Rolling map from tick to value that keeps at most maxCount keys, evicting in insertion
	/// order.
	/// </summary>
	private class HistoricData<T> {
		private int maxCount;
		private Dictionary<int, T> data = new Dictionary<int, T>();
		private Queue<int> addedKeys = new Queue<int>();

		public HistoricData(int maxCount) {
			this.maxCount = maxCount;
		}

		/// <summary>
		/// Overwrites an existing key but always enqueues it again; eviction then removes the
		/// oldest enqueued keys until the count fits, so with maxCount 3 storing ticks 1 to 4 drops
		/// tick 1.
		/// </summary>
		public void store(int key, T data) {
			this.data[key] = data;
			this.addedKeys.Enqueue(key);
			while (this.data.Count > this.maxCount) {
				this.data.Remove(this.addedKeys.Dequeue());
			}
		}

		public bool tryFetch(int key, out T data) {
			return this.data.TryGetValue(key, out data);
		}
		
		public void clear() {
			this.data.Clear();
			this.addedKeys.Clear();
		}
		
		public bool hasData() {
			return this.data.Count > 0;
		}
		
		/// <summary>
		/// Yields in enqueue order, oldest first, reading each value from the map.
		/// </summary>
		public IEnumerable<KeyValuePair<int, T>> iterateValues() {
			foreach (var key in addedKeys) {
				yield return new KeyValuePair<int, T>(key, data[key]);
			}
		}
	}

	/// <summary>
	/// Like HistoricData, but each tick owns a reusable container, taken from a pool and filled by
	/// the caller through getPool.
	/// </summary>
	private class PooledHistoricData<T> where T : new() {
		private int maxCount;
		private Dictionary<int, T> data = new Dictionary<int, T>();
		private Queue<int> addedKeys = new Queue<int>();
		private ObjectPool<T> dataPool;

		public PooledHistoricData(int maxCount) {
			this.maxCount = maxCount;
			// One slot more than maxCount, because a new container is spawned before the oldest
			// one is recycled, so maxCount + 1 can be live at that moment.
			this.dataPool = new ObjectPool<T>(maxCount + 1);
		}

		/// <summary>
		/// Returns the tick's existing container so repeated calls in one tick append to the same
		/// list; a new key spawns a container and may evict the oldest tick.
		/// </summary>
		public T getPool(int key) {
			T dataArray;
			if (!data.TryGetValue(key, out dataArray)) {
				dataArray = dataPool.spawn();
				data[key] = dataArray;
				this.addedKeys.Enqueue(key);
				while (this.data.Count > this.maxCount) {
					var toRemove = this.addedKeys.Dequeue();
					T dataToRecycle;
					// The evicted container is emptied before it goes back to the pool, so a later
					// tick never starts with stale entries.
					if (this.data.TryGetValue(toRemove, out dataToRecycle)) {
						(dataToRecycle as System.Collections.IDictionary)?.Clear();
						(dataToRecycle as System.Collections.IList)?.Clear();
						dataPool.recycle(dataToRecycle);
						this.data.Remove(toRemove);
					}
				}
			}
			return dataArray;
		}

		public bool tryFetch(int key, out T data) {
			return this.data.TryGetValue(key, out data);
		}

		/// <summary>
		/// Empties the map and key queue without recycling containers; a later getPool spawns new
		/// ones.
		/// </summary>
		public void clear() {
			this.data.Clear();
			this.addedKeys.Clear();
		}

		public bool hasData() {
			return this.data.Count > 0;
		}

		public IEnumerable<KeyValuePair<int, T>> iterateValues() {
			foreach (var key in addedKeys) {
				yield return new KeyValuePair<int, T>(key, data[key]);
			}
		}
	}
}
