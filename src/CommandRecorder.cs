/*
 * Writes a replay file of length-prefixed ProtoBuf records. A header record follows a leading byte
 * 2, and each captured network message then becomes one record holding its connection ID, raw
 * bytes and unscaled time.
 */
using System;
using System.IO;
using ProtoBuf;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class CommandRecorder
{
    public int capturedCommands { get; private set; }

    private DesyncHelperLogger fileWriter;
    private MemoryStream serializedDataStream;
    private bool headerWritten;

    public CommandRecorder(string replayFilePath)
    {
        fileWriter = new DesyncHelperLogger(replayFilePath);
        fileWriter.checkMaxFileSize = false;
        
        serializedDataStream = new MemoryStream();
    }

    public void writeHeader(ReplayCommands.Header header)
    {
        headerWritten = true;
        
        // For example, a header that serializes to 12 bytes adds 1 + 4 + 12 = 17 bytes: the marker
        // byte, the length as a 4-byte int in the machine's byte order, then the data.
        fileWriter.addBytes(new byte[] { 2 });
        
        ProtoBuf.Serializer.Serialize(serializedDataStream, header);
        fileWriter.addBytes(BitConverter.GetBytes((int)serializedDataStream.Length));
        fileWriter.addBytes(serializedDataStream.ToArray());
        // The stream is reused for every record, so it must be cleared here; otherwise the next
        // length and data would include this record too.
        serializedDataStream.SetLength(0);
    }

    public void captureCommand(int connectionId, byte[] data, float unscaledTime)
    {
        capturedCommands++;
        var networkMessage = new ReplayCommands.NetworkMessage
        {
            connectionId = connectionId, message = data, unscaledTime = unscaledTime
        };

        ProtoBuf.Serializer.Serialize(serializedDataStream, networkMessage);
        fileWriter.addBytes(BitConverter.GetBytes((int)serializedDataStream.Length));
        fileWriter.addBytes(serializedDataStream.ToArray());
        serializedDataStream.SetLength(0);
    }

    public void flush()
    {
        fileWriter.flush();
    }

    public void reopenAppend()
    {
        fileWriter?.flush();
        
        fileWriter.reopenAppend();
    }
}
