// Stand-in for the livery server and the livery report server (HTTP on 127.0.0.1) that BussidAPI and LiveryReporterAPI call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.LocalServer;

namespace LiveryStandIn
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 that keeps liveries and reports in memory:
    /// POST /livery/upload (session, file: PNG or JPG) stores the image of the session's player;
    /// POST /livery/touch (session) marks it as still in use (404 when none is stored);
    /// POST /livery/delete (session) removes it; GET or HEAD /livery/get/&lt;playFabId&gt; returns it (404 when none);
    /// POST /livery/report (display_name, playfab_id, secret_key, timestamp, reason, file_name, reporter, file) records a report.
    /// Sessions are the PlayFab stand-in's session tickets; the report's secret key is title data reportInfos.secretKey.
    /// Nothing starts it: the host or a test calls Start. StandIn.Reset clears what it holds.
    /// </summary>
    public static class LiveryServer
    {
        public class StoredLivery
        {
            public string PlayFabId;
            public byte[] Image;
            public string ContentType;
            public DateTime Uploaded;
            public DateTime Touched;
        }

        public class LiveryReport
        {
            public string DisplayName;
            public string PlayFabId;
            public string Reporter;
            public string Reason;
            public string Timestamp;
            public string FileName;
            public byte[] File;
            public DateTime Received;
        }

        class Part
        {
            public byte[] Data;
            public string FileName;
            public string Text { get { return Encoding.UTF8.GetString(Data); } }
        }

        static readonly object gate = new object();
        static readonly Dictionary<string, StoredLivery> liveries = new Dictionary<string, StoredLivery>();
        static readonly List<LiveryReport> reports = new List<LiveryReport>();
        static HttpListener listener;

        static LiveryServer()
        {
            UnityEngine.StandIn.OnReset += Clear;
        }

        /// <summary>Starts listening on http://127.0.0.1:port/ (restarting if it already runs).</summary>
        public static void Start(int port = 8090)
        {
            Stop();
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            listener = l;
            var thread = new Thread(() =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext context;
                    try { context = l.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Stop()
        {
            if (listener == null) return;
            listener.Close();
            listener = null;
        }

        /// <summary>Forgets every livery and report.</summary>
        public static void Clear()
        {
            lock (gate)
            {
                liveries.Clear();
                reports.Clear();
            }
        }

        /// <summary>The stored livery of a player, or null.</summary>
        public static StoredLivery Livery(string playFabId)
        {
            lock (gate)
            {
                StoredLivery livery;
                return liveries.TryGetValue(playFabId, out livery) ? livery : null;
            }
        }

        /// <summary>The reports received so far, oldest first.</summary>
        public static List<LiveryReport> Reports
        {
            get { lock (gate) return reports.ToList(); }
        }

        static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath.TrimEnd('/');
                string method = request.HttpMethod;
                if (path.StartsWith("/livery/get/") && (method == "GET" || method == "HEAD"))
                {
                    Get(Uri.UnescapeDataString(path.Substring("/livery/get/".Length)), method == "HEAD", response);
                }
                else if (method != "POST")
                {
                    Reply(response, path.StartsWith("/livery/") ? 405 : 404, "error", "Not found");
                }
                else
                {
                    var form = ReadForm(request);
                    switch (path)
                    {
                        case "/livery/upload": Upload(form, response); break;
                        case "/livery/touch": Touch(form, response); break;
                        case "/livery/delete": Delete(form, response); break;
                        case "/livery/report": Report(form, response); break;
                        default: Reply(response, 404, "error", "Not found"); break;
                    }
                }
            }
            catch (Exception e)
            {
                try { Reply(response, 500, "error", e.Message); } catch (Exception) { }
            }
        }

        static void Get(string playFabId, bool headOnly, HttpListenerResponse response)
        {
            var livery = Livery(playFabId);
            if (livery == null)
            {
                Reply(response, 404, "error", "No livery for " + playFabId);
                return;
            }
            response.StatusCode = 200;
            response.ContentType = livery.ContentType;
            response.ContentLength64 = livery.Image.Length;
            if (!headOnly) response.OutputStream.Write(livery.Image, 0, livery.Image.Length);
            response.Close();
        }

        /// <summary>A bad file is a 200 whose status is error, as the client reads it; a bad session is 401.</summary>
        static void Upload(Dictionary<string, Part> form, HttpListenerResponse response)
        {
            string playFabId = PlayerOfSession(form);
            if (playFabId == null) { Reply(response, 401, "error", "Invalid session"); return; }
            Part file;
            string contentType = form.TryGetValue("file", out file) ? ImageType(file.Data) : null;
            if (contentType == null) { Reply(response, 200, "error", "The file is not a PNG or JPG image"); return; }
            var now = PlayFabServer.Now();
            lock (gate)
            {
                liveries[playFabId] = new StoredLivery { PlayFabId = playFabId, Image = file.Data, ContentType = contentType, Uploaded = now, Touched = now };
            }
            Reply(response, 200, "success", "Livery uploaded (" + file.Data.Length + " bytes)");
        }

        static void Touch(Dictionary<string, Part> form, HttpListenerResponse response)
        {
            string playFabId = PlayerOfSession(form);
            if (playFabId == null) { Reply(response, 401, "error", "Invalid session"); return; }
            lock (gate)
            {
                StoredLivery livery;
                if (!liveries.TryGetValue(playFabId, out livery)) { Reply(response, 404, "error", "No livery for " + playFabId); return; }
                livery.Touched = PlayFabServer.Now();
            }
            Reply(response, 200, "success", "Livery touched");
        }

        static void Delete(Dictionary<string, Part> form, HttpListenerResponse response)
        {
            string playFabId = PlayerOfSession(form);
            if (playFabId == null) { Reply(response, 401, "error", "Invalid session"); return; }
            bool removed;
            lock (gate) removed = liveries.Remove(playFabId);
            Reply(response, 200, "success", removed ? "Livery deleted" : "No livery to delete");
        }

        /// <summary>A wrong secret key is 403; a report without a player, a numeric timestamp or a file is 400.</summary>
        static void Report(Dictionary<string, Part> form, HttpListenerResponse response)
        {
            if (Field(form, "secret_key") != SecretKey()) { Reply(response, 403, "error", "Invalid secret key"); return; }
            long timestamp;
            Part file;
            if (string.IsNullOrEmpty(Field(form, "playfab_id")) || !long.TryParse(Field(form, "timestamp"), out timestamp) || !form.TryGetValue("file", out file))
            {
                Reply(response, 400, "error", "Incomplete report");
                return;
            }
            var report = new LiveryReport
            {
                DisplayName = Field(form, "display_name"),
                PlayFabId = Field(form, "playfab_id"),
                Reporter = Field(form, "reporter"),
                Reason = Field(form, "reason"),
                Timestamp = Field(form, "timestamp"),
                FileName = file.FileName ?? Field(form, "file_name"),
                File = file.Data,
                Received = PlayFabServer.Now(),
            };
            lock (gate) reports.Add(report);
            Reply(response, 200, "success", "Livery of " + report.DisplayName + " reported");
        }

        static string Field(Dictionary<string, Part> form, string name)
        {
            Part part;
            return form.TryGetValue(name, out part) ? part.Text : null;
        }

        static string PlayerOfSession(Dictionary<string, Part> form)
        {
            string session = Field(form, "session");
            if (string.IsNullOrEmpty(session)) return null;
            var account = PlayFabServer.Accounts.ToArray().FirstOrDefault(a => a != null && a.SessionTicket == session);
            return account == null ? null : account.PlayFabId;
        }

        static string SecretKey()
        {
            string reportInfos;
            if (!PlayFabServer.Data.TitleData.TryGetValue("reportInfos", out reportInfos)) return null;
            return (string)JObject.Parse(reportInfos)["secretKey"];
        }

        static string ImageType(byte[] data)
        {
            if (data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G') return "image/png";
            if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF) return "image/jpeg";
            return null;
        }

        static void Reply(HttpListenerResponse response, int code, string status, string msg)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status, msg }));
            response.StatusCode = code;
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>Reads a multipart/form-data or an application/x-www-form-urlencoded body.</summary>
        static Dictionary<string, Part> ReadForm(HttpListenerRequest request)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            var form = new Dictionary<string, Part>();
            var boundary = Regex.Match(request.ContentType ?? "", "multipart/form-data;.*boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (!boundary.Success)
            {
                foreach (string pair in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string name = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                    form[name] = new Part { Data = Encoding.UTF8.GetBytes(eq < 0 ? "" : Unescape(pair.Substring(eq + 1))) };
                }
                return form;
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value);
            byte[] blank = Encoding.ASCII.GetBytes("\r\n\r\n");
            int at = IndexOf(body, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                int headerEnd = IndexOf(body, blank, start);
                if (headerEnd < 0) break;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + blank.Length;
                int next = IndexOf(body, delimiter, dataStart);
                if (next < 0) break;
                int dataEnd = next >= dataStart + 2 && body[next - 2] == '\r' && body[next - 1] == '\n' ? next - 2 : next;
                var name = Regex.Match(headers, "[^e]name=\"?([^\";\r\n]*)");
                var fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
                if (name.Success)
                {
                    var data = new byte[dataEnd - dataStart];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    form[name.Groups[1].Value] = new Part { Data = data, FileName = fileName.Success ? fileName.Groups[1].Value : null };
                }
                at = next;
            }
            return form;
        }

        static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
