// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers): real HTTP through the shared HttpClient, done on a later frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST", kHttpVerbHEAD = "HEAD";

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        HttpContent content;
        Http.Outcome outcome;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null) { content = formData.ToContent() };
            r.uploadHandler = new UploadHandlerRaw(r.content.ReadAsByteArrayAsync().Result) { contentType = r.content.Headers.ContentType?.ToString() };
            return r;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public bool isDone => outcome != null;
        public bool isNetworkError => outcome?.networkError != null;
        /// <summary>The old name of isNetworkError.</summary>
        public bool isError => isNetworkError;
        public long responseCode => outcome?.code ?? -1;
        public string error => outcome == null ? null : outcome.networkError ?? (outcome.code >= 400 ? "HTTP/1.1 " + outcome.code + " " + outcome.reason : null);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Starts the request; the operation is done on the frame after the reply arrived.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call hands back the first operation and starts no new request, whereas
            // Unity throws an InvalidOperationException when a request is sent twice.
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation(this);
            HttpContent body = content;
            if (body == null && uploadHandler != null)
            {
                body = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                if (uploadHandler.contentType != null) body.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            Http.Send(url, method, body, headers, timeout, o =>
            {
                outcome = o;
                if (downloadHandler is DownloadHandlerBuffer b) b.data = o.body;
            });
            return operation;
        }
        public AsyncOperation Send() => SendWebRequest();

        /// <summary>
        /// Does nothing in this stub, while Unity's Dispose frees the request's native resources
        /// and by default disposes its download and upload handlers too.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(op => request.isDone) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(data ?? new byte[0]);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
