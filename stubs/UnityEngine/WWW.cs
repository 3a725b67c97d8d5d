// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient (file:// read from disk), run off the frame loop, done on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
            => files.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        /// <summary>multipart/form-data when a file is attached, else url-encoded, as Unity sends them.</summary>
        internal HttpContent ToContent()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields);
            var m = new MultipartFormDataContent();
            foreach (var f in fields) m.Add(new StringContent(f.Value), f.Key);
            foreach (var f in files)
            {
                var c = new ByteArrayContent(f.data);
                c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mimeType);
                m.Add(c, f.name, f.fileName);
            }
            return m;
        }
    }

    /// <summary>Shared transport of WWW and UnityWebRequest: one request on the thread pool, its outcome handed to the frame loop.</summary>
    internal static class Http
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        internal sealed class Outcome { public long code; public byte[] body = new byte[0]; public string networkError; public string reason; public Dictionary<string, string> headers = new Dictionary<string, string>(); }

        /// <summary>The disk path of a file: URL, however many slashes follow the scheme (Unity accepts "file:///" + an absolute path).</summary>
        internal static string FilePath(string url)
        {
            string p = Uri.UnescapeDataString(url.Substring(5)).TrimStart('/');
            return Path.IsPathRooted(p) ? p : "/" + p;
        }

        internal static void Send(string url, string method, HttpContent content, IDictionary<string, string> headers, int timeoutSeconds, Action<Outcome> done)
        {
            Task.Run(async () =>
            {
                var o = new Outcome();
                try
                {
                    if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    {
                        o.body = File.ReadAllBytes(FilePath(url));
                        o.code = 200;
                    }
                    else
                    {
                        var req = new HttpRequestMessage(new HttpMethod(method), new Uri(url)) { Content = content };
                        if (headers != null)
                            foreach (var h in headers)
                                if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                                    req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        using (var cts = new System.Threading.CancellationTokenSource())
                        {
                            if (timeoutSeconds > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                            using (var resp = await Client.SendAsync(req, cts.Token).ConfigureAwait(false))
                            {
                                o.code = (long)resp.StatusCode;
                                o.reason = resp.ReasonPhrase;
                                o.body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                                foreach (var h in resp.Headers) o.headers[h.Key] = string.Join(", ", h.Value);
                                foreach (var h in resp.Content.Headers) o.headers[h.Key] = string.Join(", ", h.Value);
                            }
                        }
                    }
                }
                catch (TaskCanceledException) { o.networkError = "Request timeout"; }
                catch (Exception e) { o.networkError = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot open file" : "Cannot connect to destination host"; }
                StandIn.Post(() => done(o));
            });
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        Http.Outcome outcome;
        Texture2D tex;

        public WWW(string url) : this(url, null, null, "GET") { }
        WWW(string url, HttpContent content, Dictionary<string, string> headers, string method)
        {
            this.url = url;
            Http.Send(url, method, content, headers, 0, o => outcome = o);
        }

        public string url { get; }
        public bool isDone => outcome != null;
        public override bool keepWaiting => !isDone;

        /// <summary>Null when the request worked; the status line for an HTTP error, as Unity's WWW gives it.</summary>
        public string error => outcome == null ? null : outcome.networkError ?? (outcome.code >= 400 ? outcome.code + " " + outcome.reason : null);
        public byte[] bytes => outcome?.body ?? new byte[0];

        /// <summary>The body decoded as PNG/JPG; null when it isn't one.</summary>
        public Texture2D texture
        {
            get
            {
                if (tex != null || !isDone) return tex;
                var t = new Texture2D(2, 2);
                if (t.LoadImage(bytes)) tex = t;
                return tex;
            }
        }

        /// <summary>A silent clip named after the URL when the body reads as audio (a WAV, OGG or MP3 header), else null: the stand-in decodes no audio.</summary>
        public AudioClip GetAudioClip() => IsAudio(bytes) ? AudioClip.Placeholder(Path.GetFileNameWithoutExtension(url.Split('?')[0])) : null;
        static bool IsAudio(byte[] b) => b.Length >= 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE"
            || b.Length >= 4 && Encoding.ASCII.GetString(b, 0, 4) == "OggS"
            || b.Length >= 3 && (Encoding.ASCII.GetString(b, 0, 3) == "ID3" || b[0] == 0xFF && (b[1] & 0xE0) == 0xE0);

        public void Dispose() { }
    }
}
