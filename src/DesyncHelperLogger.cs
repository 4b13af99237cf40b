/*
 * Writes UTF-8 text lines and raw bytes to a log file, rotating the file into numbered parts as it
 * grows. The constructor renames any earlier log and its numbered parts to _prev names, then
 * creates a fresh file. Each write first checks the running byte count. flush closes the stream,
 * and writes are then dropped until reopenAppend opens the file again.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;

public class DesyncHelperLogger {
  private const int MAX_FILE_SIZE = 50 * (1 << 20); // 50MB
  private int currentSize = 0;
  private string logFilePath;

  private FileStream fileStream;
  private string dataPath = null;
  private int logIteration;

  public bool checkMaxFileSize = true;

  public DesyncHelperLogger(string logFilePath)
  {
    this.logFilePath = logFilePath;
    this.dataPath = Application.dataPath;

    if (File.Exists(logFilePath))
    {
      string prevFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(logFilePath), System.IO.Path.GetFileNameWithoutExtension(logFilePath) + "_prev" + System.IO.Path.GetExtension(logFilePath));
      if (File.Exists(prevFilePath))
      {
        File.Delete(prevFilePath);
      }
      File.Move(logFilePath, prevFilePath);
    }

    // Only numbered parts 1 to 100 are renamed, so a part numbered above 100 from an earlier run
    // stays as it is.
    for (int i = 1; i <= 100; i++)
    {
      string extraFilePath = getIterationFilePath(i);
      string extraPrevFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(logFilePath), System.IO.Path.GetFileNameWithoutExtension(extraFilePath) + "_prev" + System.IO.Path.GetExtension(extraFilePath));
      if (File.Exists(extraPrevFilePath))
      {
        File.Delete(extraPrevFilePath);
      }
      if (File.Exists(extraFilePath))
      {
        File.Move(extraFilePath, extraPrevFilePath);
      }
    }
    this.fileStream = File.Create(logFilePath);
  }

  public void reopenAppend()
    {
      if (File.Exists(this.logFilePath))
      {
        this.fileStream = File.Open(this.logFilePath, FileMode.Append);
      }
      else {
        this.fileStream = File.Create(this.logFilePath);
      }
    }

  private string getIterationFilePath(int iteration)
  {
    return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.logFilePath), System.IO.Path.GetFileNameWithoutExtension(this.logFilePath) + "." + iteration.ToString() + System.IO.Path.GetExtension(this.logFilePath));
  }

  private void checkStreamSize()
  {
    if (!checkMaxFileSize)
    {
      return;
    }
    if (this.currentSize >= MAX_FILE_SIZE)
    {
      bool wasOpen = this.fileStream != null;
      this.flush();

      // logIteration starts at 0, so the first rotation moves game.txt to game.1.txt, and any
      // existing file of that name is replaced.
      string newFileName = getIterationFilePath(++this.logIteration);
      if (File.Exists(newFileName))
      {
        File.Delete(newFileName);
      }
      File.Move(this.logFilePath, newFileName);
      if (wasOpen)
      {
        this.fileStream = File.Create(this.logFilePath);
      }
      this.currentSize = 0;
    }
  }

  public void addMessage(string message)
  {
    this.checkStreamSize();

    // dataPath is replaced in both slash styles, so a path written with either separator becomes
    // APP; with dataPath C:/G/Data, C:\G\Data\x becomes APP\x.
    string line = message.Replace(this.dataPath.Replace("/", "\\"), "APP");
    line = line.Replace(this.dataPath.Replace("\\", "/"), "APP");

    byte[] data = Encoding.UTF8.GetBytes(line + "\r\n");
    this.fileStream?.Write(data, 0, data.Length);
    // The count grows even when the stream is closed and nothing is written.
    this.currentSize += data.Length;
  }

  public void addBytes(byte[] data)
  {
    this.checkStreamSize();

    this.fileStream?.Write(data, 0, data.Length);
    this.currentSize += data.Length;
  }

  public void flush()
  {
    this.fileStream?.Flush();
    this.fileStream?.Dispose();
    this.fileStream = null;
  }
}
