// Stand-in for the engine's web requests: there is no network, so every request finishes (one frame later)
// with a network error and no data.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data => null;
        public string text => null;
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        public static AudioClip GetContent(UnityWebRequest www) => null;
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
        public bool isHttpError => false;
        public bool isDone { get; private set; }
        public long responseCode => 0;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            error = "Cannot connect to destination host";
            isNetworkError = true;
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
