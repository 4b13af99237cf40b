// Stand-in for the engine's web requests: a file:// address reads that file from the disk, and the game's savegame
// server has its in-process stand-in (stubs/SavegameServer); there is no network, so every other request finishes
// (one frame later) with a network error and no data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] received;

        public byte[] data => received;
        public string text => received == null ? null : Encoding.UTF8.GetString(received);
        public bool isDone { get; internal set; }
        public void Dispose() { }

        // What a request received; path is the local file it was read from, if it was.
        internal virtual void Receive(byte[] bytes, string path) => received = bytes;
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;

        // The clip takes the file's sample rate, channels and length from its own headers; it plays silently.
        internal override void Receive(byte[] bytes, string path)
        {
            base.Receive(bytes, path);
            if (path == null) return;
            using (TagLib.File file = TagLib.File.Create(path))
            {
                clip = new AudioClip { frequency = file.Properties.AudioSampleRate, channels = file.Properties.AudioChannels };
                clip.samples = (int)(file.Properties.Duration.TotalSeconds * clip.frequency);
            }
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Uri.TryCreate(url, UriKind.Absolute, out Uri uri);
            if (uri != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && File.Exists(uri.LocalPath))
            {
                downloadHandler?.Receive(File.ReadAllBytes(uri.LocalPath), uri.LocalPath);
            }
            else if (uri != null && StandIn.SavegameServer.Serves(uri))
            {
                // Any answer code of 400 or more gets this same 404 error text, and no body
                // reaches the download handler. Unity reports the status the server actually sent
                // and still fills the handler with the error body.
                responseCode = StandIn.SavegameServer.Answer(method, uri, uploadHandler?.data, out byte[] body);
                if (isHttpError) error = "HTTP/1.1 404 Not Found";
                else downloadHandler?.Receive(body, null);
            }
            else
            {
                error = "Cannot connect to destination host";
                isNetworkError = true;
            }
            // The request is already finished when SendWebRequest returns, with isDone and the
            // handler's isDone both set. In Unity the request completes asynchronously on later
            // frames.
            isDone = true;
            if (downloadHandler != null) downloadHandler.isDone = true;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }
        public AsyncOperation Send() => SendWebRequest();
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
    }
}

namespace UnityEngine
{
    // The old form of a web request: fails the same way.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) { }
        public string error => "Cannot connect to destination host";
        public string text => "";
        public override bool keepWaiting => false;
        public void Dispose() { }
    }
}
