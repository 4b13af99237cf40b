/*
 * Appends one line per save-file write or delete to the save rolling log, noting who initiated it
 * and whether the file exists at that moment; any exception is logged and swallowed, so logging
 * never stops the caller.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveLog
{
	public enum Action
	{
		WRITE,
		DELETE
	}

	public enum Initiator
	{
		MANUAL,
		STEAM
	}

	public static void Write(Initiator initiator, Action action, string filename)
	{
		try
		{
			bool fileExists = File.Exists(filename);
			string timestamp = DateTime.UtcNow.ToString();
			RollingLogger.LogMessage(RollingLogger.LogFile.SAVE, string.Format("{0}: {1} {2} of file {3}. File exists = {4}", new object[5]
			{
				timestamp,
				initiator,
				action,
				filename,
				fileExists
			}));
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}
}
