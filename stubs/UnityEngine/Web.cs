// Stand-in for Unity's web requests (UnityWebRequest, WWW, WWWForm): real requests through .NET's own web
// stack, so the http_proxy setting applies.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder body = new StringBuilder();
        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        internal byte[] data => Encoding.UTF8.GetBytes(body.ToString());
    }

    /// <summary>Loads file:// and http:// addresses in the background.</summary>
    public class WWW : IDisposable
    {
        volatile bool done;
        byte[] bytes;
        public WWW(string url)
        {
            Task.Run(() =>
            {
                try
                {
                    if (url.StartsWith("file://")) bytes = File.ReadAllBytes(url.Substring(7));
                    else using (var c = new WebClient()) bytes = c.DownloadData(url);
                }
                catch (Exception e) { error = e.Message; }
                done = true;
            });
        }
        public bool isDone => done;
        public string error { get; private set; }
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                t.LoadImage(bytes);
                return t;
            }
        }
        public void Dispose() => bytes = null;
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        readonly string url, method;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int redirectLimit { get; set; } = 32;
        /// <summary>Seconds; 0 waits as long as the web stack does.</summary>
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, "POST")
        {
            uploadHandler = new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" },
            downloadHandler = new DownloadHandlerBuffer()
        };

        /// <summary>
        /// Unlike Unity, which throws on a second call, each call sends the request again and
        /// overwrites the result fields.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(() =>
            {
                try
                {
                    var r = (HttpWebRequest)WebRequest.Create(url);
                    r.Method = method;
                    r.AllowAutoRedirect = redirectLimit > 0;
                    if (redirectLimit > 0) r.MaximumAutomaticRedirections = redirectLimit;
                    if (timeout > 0) r.Timeout = r.ReadWriteTimeout = timeout * 1000;
                    if (uploadHandler != null)
                    {
                        r.ContentType = uploadHandler.contentType;
                        using (var s = r.GetRequestStream()) s.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                    }
                    HttpWebResponse resp;
                    try { resp = (HttpWebResponse)r.GetResponse(); }
                    catch (WebException e) when (e.Response is HttpWebResponse) { resp = (HttpWebResponse)e.Response; error = e.Message; }
                    using (resp)
                    using (var ms = new MemoryStream())
                    {
                        resp.GetResponseStream().CopyTo(ms);
                        responseCode = (long)resp.StatusCode;
                        if (downloadHandler != null) downloadHandler.bytes = ms.ToArray();
                    }
                }
                catch (Exception e)
                {
                    responseCode = 0;
                    isNetworkError = true;
                    error = e.Message;
                }
                op.done = true;
            });
            return op;
        }

        public override string ToString() => method + " " + url + " " + responseCode + " " + error;
        /// <summary>
        /// Does nothing here; Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
