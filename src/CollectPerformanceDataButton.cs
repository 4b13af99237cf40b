/*
 * Debug-build button that records five seconds of Unity profiler data to a binary log. It shows a
 * countdown on its own caption while recording. It then packs the log into a zip file in the same
 * folder and deletes the raw log. The button stays non-interactable for the whole coroutine, so
 * only one capture runs at a time.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
using System.Collections;
using NiceIO;
using TMPro;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

public class CollectPerformanceDataButton : MonoBehaviour
{
    private Button button;
    private TextMeshProUGUI buttonText;
    private string defaultCaption;

    void Awake()
    {
        button = GetComponent<Button>();
        buttonText = GetComponentInChildren<TextMeshProUGUI>();
        defaultCaption = buttonText.text;
        
        // Outside debug builds the button is hidden.
        gameObject.SetActive(Debug.isDebugBuild);
    }

    public void onCollectData()
    {
        StartCoroutine(collectData());
    }

    private IEnumerator collectData()
    {
        button.interactable = false;
        
        NPath logFilePath = new NPath(FilePaths.getFolderPath("performanceData.raw"));
        // The log path must be set before binary logging and the profiler are enabled, so that
        // capture goes to this file.
        Profiler.logFile = logFilePath;
        Profiler.enableBinaryLog = true;
        Profiler.enabled = true;

        float t = 5f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            // The caption shows whole seconds left, rounded up: with t = 4.2 it shows "5".
            buttonText.text = Mathf.CeilToInt(t).ToString();

            yield return null;
        }

        Profiler.enableBinaryLog = false;
        Profiler.enabled = false;
        Profiler.logFile = null;

        NPath zipFile = new NPath(FilePaths.getFolderPath("performanceData.zip"));
        if (zipFile.FileExists())
        {
            zipFile.Delete();
        }

        var zipStream = new ZipOutputStream(File.Create(zipFile.ToString()));
        // SharpZipLib compression levels run from 0 to 9; level 3 uses light compression.
        zipStream.SetLevel(3);
        
        FileInfo fileInfo = new FileInfo(logFilePath);

        string entryName = ZipEntry.CleanName("performanceData.raw");
        // Entry names are encoded as UTF-8.
        ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;

        ZipEntry fileEntry = new ZipEntry(entryName);
        fileEntry.DateTime = fileInfo.LastWriteTime;
        fileEntry.Size = fileInfo.Length;
        zipStream.PutNextEntry(fileEntry);

        byte[] buffer = new byte[4096];
        using (FileStream streamReader = File.OpenRead(logFilePath))
        {
            StreamUtils.Copy(streamReader, zipStream, buffer);
        }

        zipStream.CloseEntry();

        // With IsStreamOwner set, closing the zip stream also closes the underlying file stream
        // opened by File.Create.
        zipStream.IsStreamOwner = true;
        zipStream.Close();

        // Only the zip is kept; the raw profiler log is removed after it has been copied in.
        if (logFilePath.FileExists())
        {
            logFilePath.Delete();
        }

        button.interactable = true;
        buttonText.text = defaultCaption;
    }
}
