/*
 * Watches the game's log stream for exceptions and asserts and counts each distinct error under a
 * hash of its message plus stack trace. When one error has repeated more than 50 times, it opens
 * an error window for it. The window names the mod entries whose assembly defines the class at the
 * top of the stack trace, or falls back to a general report when no mod matches. Only one window
 * is open at a time, and closing it with the hide toggle on suppresses that error for the rest of
 * the session. Messages are only watched between start and stop, on a singleton that survives
 * scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Parkitect.UI;
using UnityEngine;
using Object = UnityEngine.Object;

public class ExceptionWatcher : MonoBehaviour {
    private static ExceptionWatcher __instance;

    /// <summary>
    /// Occurrences per error hash since that error last opened a window; entries are never removed.
    /// </summary>
    private Dictionary<string, int> errorCounts = new Dictionary<string, int>();

    /// <summary>
    /// Hash of the error in the open window; onErrorWindowClose uses it to mark that error hidden.
    /// </summary>
    private string lastHash;

    private string lastError;

    private string lastStacktrace;

    private bool showingErrorWindow = false;

    private Parkitect.UI.PerformanceIssuesWindow activeWindow;

    private bool started = false;

    /// <summary>
    /// Hashes the player chose to hide; onError checks this before opening a window.
    /// </summary>
    private Dictionary<string, bool> hiddenErrors = new Dictionary<string, bool>();

    public static ExceptionWatcher Instance {
        get {
            if (__instance == null) {
                // Clones the watcher prefab held by the AssetManager singleton, and
                // DontDestroyOnLoad keeps the clone alive across scene loads, so counts and hidden
                // errors persist.
                __instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.exceptionWatcher);
                DontDestroyOnLoad(__instance.gameObject);
            }

            return __instance;
        }
    }

    public void start() {
        // The started flag stops repeated start calls from subscribing onError twice, which would
        // count every message twice.
        if (started) return;
        started = true;
        Application.logMessageReceived += onError;
    }

    public void stop() {
        if (!started) return;
        started = false;
        Application.logMessageReceived -= onError;
    }

    private void showErrorWindow() {
        var classname = extractFullClassnameFromStacktrace(lastStacktrace);
        // A mod counts as related when its assembly declares a type whose full name equals the
        // class taken from the stack trace.
        var modsRelatedToException = ModManager.Instance.getModEntries().Where(e => {
            return e.mod.GetType().Assembly.GetTypes().Any(t => t.FullName == classname);
        }).Distinct().ToList();

        activeWindow = modsRelatedToException.Any() ? showModErrorWindow(modsRelatedToException) : showNonModErrorWindow();
        
        // The close handler clears showingErrorWindow so later errors can open a window again.
        activeWindow.windowFrame.OnClose += onErrorWindowClose;
    }

    private Parkitect.UI.PerformanceIssuesWindow showModErrorWindow(List<ModManager.ModEntry> mods) {
        StringBuilder modsString = new StringBuilder();
        int limit = 0;
        foreach (var entry in mods) {
            modsString.AppendLine(entry.mod.getName() + " (" + entry.mod.getIdentifier() + ")");
            limit++;
            if (limit >= 10) {
                break;
            }
        }

        // With 13 mods, ten are listed by name and a final line reports the remaining 3.
        if (mods.Count > 10) {
            modsString.AppendLine(I18N.GetPluralString("{0} more", "{0} more", mods.Count - 10));
        }

        return Parkitect.UI.PerformanceIssuesWindow.launch(
            I18N.GetString("There has been an error that may be caused by mods." + Environment.NewLine +
                           "Please contact the <b>mod's author</b>." + Environment.NewLine +
                           Environment.NewLine + "These mods seem to be broken (there might be more):" +
                           Environment.NewLine +
                           "{0}",
                modsString),
            lastError + Environment.NewLine + lastStacktrace);
    }

    private Parkitect.UI.PerformanceIssuesWindow showNonModErrorWindow() {
        return Parkitect.UI.PerformanceIssuesWindow.launch(
            I18N.GetString("There has been an error." + Environment.NewLine +
             "Please contact us at {0} with the following error message.",
                "contact@studio.example"), 
            lastError + Environment.NewLine + lastStacktrace);
    }

    private void onErrorWindowClose(UIWindowFrame windowFrame) {
        showingErrorWindow = false;

        // don't show this error again
        if (activeWindow.hideErrorSessionToggle.isOn) {
            hiddenErrors.Add(lastHash, true);
        }
    }

    private string extractFullClassnameFromStacktrace(string stacktrace) {
        // Takes the first space-separated token and drops its last dot-separated segment, so a
        // first token A.B.C yields A.B.
        List<string> callPath = stacktrace.Split(' ')[0].Split('.').ToList();
        callPath.RemoveAt(callPath.Count - 1);
        return String.Join(".", callPath.ToArray());
    }

    private string createHashOfError(string error) {
        MD5 md5 = MD5.Create();
        // The 16-byte MD5 digest becomes 32 uppercase hex characters, used only as a dictionary
        // key.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(error);
        byte[] hash = md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++) {
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString();
    }

    private void onError(string error, string stackTrace, LogType type) {
        if (type == LogType.Exception || type == LogType.Assert) {
            // doesn't affect anything, not needeed to report this
            if (error.StartsWith("Desired shader compiler platform")) {
                // e.g. "compiler platform 'd3d11' instead. use #pragma target 5.0 to explicitly compile for this platform"
                return;
            }

            // The stack trace is part of the hash, so the same message thrown from different
            // places is counted separately.
            var hash = createHashOfError(error + stackTrace);

            // add error count to dict if it's not existing yet
            if (!errorCounts.ContainsKey(hash)) {
                errorCounts.Add(hash, 0);
            }

            errorCounts[hash]++;

            // The window opens on the 51st occurrence. While a window is open or the error is
            // hidden, the count keeps rising past 50, so the first repeat after the window closes
            // opens it again at once.
            if (errorCounts[hash] > 50) {
                // don't bother the player of the error
                if (hiddenErrors.ContainsKey(hash) && hiddenErrors[hash]) {
                    return;
                }

                if (showingErrorWindow) {
                    return;
                }

                // Stored before showErrorWindow because the window text and the close handler read
                // these fields.
                lastHash = hash;
                lastError = error;
                lastStacktrace = stackTrace;
                showErrorWindow();
                showingErrorWindow = true;

                // After the reset, the same error must repeat another 51 times before it opens a
                // new window.
                errorCounts[hash] = 0;
            }
        }
    }
}
