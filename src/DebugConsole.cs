/*
 * On-screen log viewer. A lazily created instance that survives scene loads subscribes to Unity's
 * threaded log callback while enabled, keeps the latest 100 entries, and draws them in a scroll
 * view across the left third of the screen.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
    private static DebugConsole __instance;
    private const int maxLines = 100;
    private Queue<string> logQueue = new Queue<string>();
    private string logText = string.Empty;
    private bool isVisible = false;
    private Vector2 scrollPosition;

    public static DebugConsole Instance
    {
        get {
            // Unity's boolean check also treats a destroyed instance as missing, so a new one is
            // created.
            if (!__instance)
            {
                var consoleObject = new GameObject("DebugConsole");
                __instance = consoleObject.AddComponent<DebugConsole>();
                DontDestroyOnLoad(__instance);
            }
            return __instance;
        }
    }
            
    public void toggleVisibility()
    {
        isVisible = !isVisible;
        // Visibility drives enabled, so hiding also unsubscribes through OnDisable and logs sent
        // while hidden are not collected.
        enabled = isVisible;
    }

    void OnEnable()
    {
        // The threaded callback can fire from threads other than the main one.
        Application.logMessageReceivedThreaded += handleLogMessage;
    }

    void OnDisable()
    {
        Application.logMessageReceivedThreaded -= handleLogMessage;
    }

    void handleLogMessage(string logString, string stackTrace, LogType type)
    {
        logQueue.Enqueue("[" + type.ToString() + "]: " + logString);
        if (type != LogType.Log)
        {
            // A stack trace counts as its own entry, so the limit counts entries, not text lines.
            // With 100 entries, one warning adds two and drops the two oldest.
            logQueue.Enqueue(stackTrace);
        }
        while (logQueue.Count > maxLines)
        {
            logQueue.Dequeue();
        }

        var builder = new StringBuilder();
        foreach (string s in logQueue)
        {
            builder.AppendLine(s);
        }

        logText = builder.ToString();
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width / 3.0f, Screen.height));

        scrollPosition = GUILayout.BeginScrollView(scrollPosition);

        GUILayout.TextArea(logText);

        GUILayout.EndScrollView();

        GUILayout.EndArea();
    }
}
