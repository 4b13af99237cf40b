/*
 * Wraps an MP3 file path with metadata and audio that are loaded on demand. loadMetadata reads the
 * size and duration with TagLib on a worker thread when no data was passed in. load fetches the
 * file through a Unity web request as an MPEG clip. getClip returns the clip only once metadata
 * exists.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using TagLib;
using UnityEngine;
using UnityEngine.Networking;

public class MP3AudioClip
{
	private float[] samples;

	private AudioClip audioClip;

	public string path { get; }

	public string name { get; private set; }

	public MP3AudioClipData data { get; private set; }

	public MP3AudioClip(string path, MP3AudioClipData data = null)
	{
		this.path = path;
		this.data = data;
		name = System.IO.Path.GetFileNameWithoutExtension(path);
	}

	public AudioClip getClip()
	{
		// A file size of 0 counts as missing metadata; the clip can still be null here if load has
		// not finished.
		if (data == null || data.fileSize == 0)
		{
			Debug.LogError("Getting clip before calling countSamples!");
			return null;
		}
		hasBeenLoaded();
		return audioClip;
	}

	public bool hasBeenLoaded()
	{
		return audioClip != null;
	}

	public IEnumerator load()
	{
		if (hasBeenLoaded())
		{
			yield break;
		}
		// The path becomes an absolute file URI for the request; on error it is logged and the
		// clip stays unset, so load can run again.
		UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri, AudioType.MPEG);
		UnityWebRequestAsyncOperation result = www.SendWebRequest();
		yield return result;
		if (www.isHttpError || www.isNetworkError)
		{
			Debug.LogError(www.error);
		}
		else
		{
			audioClip = DownloadHandlerAudioClip.GetContent(www);
		}
	}

	public async Task loadMetadata()
	{
		if (data == null)
		{
			await Task.Run(delegate
			{
				using (TagLib.File file = TagLib.File.Create(path))
				{
					data = new MP3AudioClipData
					{
						fileSize = new FileInfo(path).Length,
						duration = (float)file.Properties.Duration.TotalSeconds
					};
				}
			});
		}
	}
}
