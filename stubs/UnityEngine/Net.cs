// Stand-in for the Unity engine's networking (stubs/UnityEngine): UnityWebRequest, WWW, download/upload handlers and multipart form sections, doing real HTTP with HttpClient and completing on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    // One request on a worker; the result is handed to the main thread through FrameDriver.Post.
    sealed class HttpJob
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        internal volatile float progress;
        internal bool done, networkError;
        internal long status;
        internal byte[] data = Array.Empty<byte>();
        internal string error;

        // UNITY_NET_REDIRECT sends every request for a non-loopback host to that base URL with the same path and query.
        internal static Uri Target(string url)
        {
            var uri = new Uri(url);
            string redirect = Environment.GetEnvironmentVariable("UNITY_NET_REDIRECT");
            if (string.IsNullOrEmpty(redirect) || uri.IsFile || uri.IsLoopback)
            {
                return uri;
            }
            return new Uri(redirect.TrimEnd('/') + uri.PathAndQuery);
        }

        internal static HttpJob Start(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int timeout, Action<HttpJob> onMain)
        {
            var job = new HttpJob();
            Uri uri;
            try
            {
                uri = Target(url);
            }
            catch (UriFormatException)
            {
                job.Fail("<url> malformed");
                FrameDriver.Post(() => job.Finish(onMain));
                return job;
            }
            if (uri.IsFile)
            {
                FrameDriver.Post(() =>
                {
                    if (File.Exists(uri.LocalPath))
                    {
                        job.data = File.ReadAllBytes(uri.LocalPath);
                        job.status = 200;
                    }
                    else
                    {
                        job.Fail("Cannot connect to destination host");
                    }
                    job.Finish(onMain);
                });
                return job;
            }
            if (timeout > 0)
            {
                job.cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            Task.Run(async () =>
            {
                try
                {
                    using var req = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri);
                    if (body != null)
                    {
                        req.Content = new ByteArrayContent(body);
                    }
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            contentType = h.Value;
                        }
                        else
                        {
                            req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (req.Content != null && contentType != null)
                    {
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, job.cts.Token);
                    job.status = (long)resp.StatusCode;
                    long total = resp.Content.Headers.ContentLength ?? -1;
                    using Stream s = await resp.Content.ReadAsStreamAsync(job.cts.Token);
                    var ms = new MemoryStream();
                    byte[] buf = new byte[81920];
                    int n;
                    while ((n = await s.ReadAsync(buf, job.cts.Token)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        job.progress = total > 0 ? Math.Min(0.99f, ms.Length / (float)total) : 0.5f;
                    }
                    job.data = ms.ToArray();
                    if (job.status >= 400)
                    {
                        job.error = "HTTP/1.1 " + job.status + " " + resp.ReasonPhrase;
                    }
                }
                catch (OperationCanceledException)
                {
                    job.Fail("Request timeout");
                }
                catch (Exception)
                {
                    job.Fail("Cannot connect to destination host");
                }
                FrameDriver.Post(() => job.Finish(onMain));
            });
            return job;
        }

        void Fail(string message)
        {
            networkError = true;
            error = message;
            data = Array.Empty<byte>();
        }

        void Finish(Action<HttpJob> onMain)
        {
            done = true;
            progress = 1;
            onMain(this);
        }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        HttpJob job;
        UnityWebRequestAsyncOperation op;

        public UnityWebRequest() { method = "GET"; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone => job != null && job.done;
        public bool isNetworkError => isDone && job.networkError;
        public bool isHttpError => isDone && !job.networkError && job.status >= 400;
        public long responseCode => isDone && !job.networkError ? job.status : 0;
        public string error => isDone ? job.error : null;
        public float downloadProgress => job == null ? -1 : job.progress;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        // A multipart/form-data body.
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string b = Guid.NewGuid().ToString("N");
            var ms = new MemoryStream();
            void W(string s) => ms.Write(Encoding.UTF8.GetBytes(s));
            foreach (IMultipartFormSection s in multipartFormSections)
            {
                W("--" + b + "\r\nContent-Disposition: form-data; name=\"" + s.sectionName + "\"");
                if (!string.IsNullOrEmpty(s.fileName))
                {
                    W("; filename=\"" + s.fileName + "\"");
                }
                W("\r\n");
                if (!string.IsNullOrEmpty(s.contentType))
                {
                    W("Content-Type: " + s.contentType + "\r\n");
                }
                W("\r\n");
                ms.Write(s.sectionData ?? Array.Empty<byte>());
                W("\r\n");
            }
            W("--" + b + "--\r\n");
            var up = new UploadHandlerRaw(ms.ToArray()) { contentType = "multipart/form-data; boundary=" + b };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), up);
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value ?? "";

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be modified");
            }
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            job = HttpJob.Start(url, method, uploadHandler?.data, uploadHandler?.contentType, headers, timeout, j =>
            {
                downloadHandler?.Receive(j.data, j.networkError);
                op.Complete();
            });
            return op;
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose releases the resources held by
        /// the request.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress => webRequest.downloadProgress < 0 ? 0 : webRequest.downloadProgress;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
    }

    public class DownloadHandler
    {
        protected byte[] received;
        public bool isDone { get; private set; }
        public virtual byte[] data => received;
        public virtual string text => received == null ? null : Encoding.UTF8.GetString(received);

        internal void Receive(byte[] bytes, bool failed)
        {
            received = bytes;
            isDone = true;
            OnReceived(failed);
        }
        protected virtual void OnReceived(bool failed) { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        public override byte[] data => null;
        public override string text => null;
        protected override void OnReceived(bool failed)
        {
            if (!failed)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllBytes(path, received);
            }
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        /// <summary>
        /// The readable flag is ignored here; in Unity it decides whether the texture's pixel data
        /// stays readable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (tex == null && received != null)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(received);
                }
                return tex;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        AudioClip clip;
        /// <summary>
        /// The audio type is ignored, unlike Unity, which uses it to decode the downloaded bytes.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; }
        /// <summary>
        /// The clip is only an empty AudioClip named after the URL's file name (".../sfx/beep.ogg"
        /// gives "beep"); the bytes are never decoded, unlike Unity, which returns a clip holding
        /// the decoded audio.
        /// </summary>
        public AudioClip audioClip => clip ??= received == null ? null : new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath) };
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public class UploadHandler
    {
        protected byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.contentType = contentType;
        }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(string name, string data) : this(name, Encoding.UTF8.GetBytes(data), "text/plain; encoding=utf-8") { }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType { get; }
    }
}

namespace UnityEngine
{
    // The old request class: a yield instruction that completes on the main thread.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpJob job;

        public WWW(string url)
        {
            this.url = url;
            job = HttpJob.Start(url, "GET", null, null, new Dictionary<string, string>(), 0, _ => { });
        }

        public string url { get; }
        public bool isDone => job.done;
        public float progress => job.progress;
        public override bool keepWaiting => !job.done;
        public string error => !job.done ? null : job.networkError ? job.error : job.status >= 400 ? job.status + " " + (HttpStatusCode)job.status : null;
        public byte[] bytes => job.done ? job.data : Array.Empty<byte>();
        public string text => job.done ? Encoding.UTF8.GetString(job.data) : "";
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Dispose releases the resources held by
        /// the request.
        /// </summary>
        public void Dispose() { }
    }
}
