using System;
using System.IO;

/// <summary>
/// Appends lines to small log files in the Logs folder beside the saves. A file past its size
/// limit is moved aside as ".old" (replacing the previous one) and a new file is started, so at
/// most two files per log are kept.
/// </summary>
public static class RollingLogger
{
    public enum LogFile
    {
        SAVE
    }

    private const long maxFileSize = 1024 * 1024;

    private static readonly object fileLock = new object();

    public static void LogMessage(LogFile logFile, string message)
    {
        // Saves may run on other threads, so writers are serialised.
        lock (fileLock)
        {
            string path = FilePaths.getFolderPath(System.IO.Path.Combine("Logs", logFile.ToString().ToLowerInvariant() + ".log"));
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));

            if (File.Exists(path) && new FileInfo(path).Length > maxFileSize)
            {
                File.Move(path, path + ".old", true);
            }

            File.AppendAllText(path, message + Environment.NewLine);
        }
    }
}
