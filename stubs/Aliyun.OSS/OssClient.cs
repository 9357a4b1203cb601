// Replacement for the OSS client SDK: a resumable, ranged download of http://<bucket>.<endpoint host>/<object>
// with a checkpoint file and progress events. Written from usOssClient's calls only.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    public class ClientConfiguration
    {
        public int MaxErrorRetry { get; set; } = 3;
        /// <summary>Milliseconds.</summary>
        public int ConnectionTimeout { get; set; } = -1;
    }

    public class OssException : Exception
    {
        public OssException(string message, string errorCode, string requestId, string hostId) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = requestId;
            HostId = hostId;
        }
        public string ErrorCode { get; }
        public string RequestId { get; }
        public string HostId { get; }
    }
}

namespace Aliyun.OSS
{
    public class StreamTransferProgressArgs : EventArgs
    {
        public StreamTransferProgressArgs(long incrementTransferred, long transferred, long total)
        {
            IncrementTransferred = incrementTransferred;
            TransferredBytes = transferred;
            TotalBytes = total;
        }
        public long IncrementTransferred { get; }
        public long TransferredBytes { get; }
        public long TotalBytes { get; }
    }

    public class DownloadObjectRequest
    {
        public DownloadObjectRequest(string bucketName, string key, string downloadFile)
        {
            BucketName = bucketName;
            Key = key;
            DownloadFile = downloadFile;
        }
        public string BucketName { get; }
        public string Key { get; }
        public string DownloadFile { get; }
        public long PartSize { get; set; } = 8 * 1024 * 1024;
        /// <summary>
        /// Ignored by this stub, which fetches parts one after another; the real client downloads
        /// parts on that many threads.
        /// </summary>
        public int ParallelThreadCount { get; set; } = 1;
        public string CheckpointDir { get; set; }
        public event EventHandler<StreamTransferProgressArgs> StreamTransferProgress;
        internal void Progress(object sender, StreamTransferProgressArgs e) => StreamTransferProgress?.Invoke(sender, e);
    }

    public class OssClient
    {
        readonly Uri endpoint;
        readonly ClientConfiguration config;

        /// <summary>
        /// The keys are ignored and requests go unsigned here, whereas the real OssClient signs
        /// every request with them.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, ClientConfiguration configuration)
        {
            this.endpoint = new Uri(endpoint);
            config = configuration ?? new ClientConfiguration();
        }

        /// <summary>
        /// Fetches the object in PartSize ranges into a temporary file. Finished parts are listed in a
        /// checkpoint file in CheckpointDir, so a later call resumes where this one stopped.
        /// </summary>
        public void ResumableDownloadObject(DownloadObjectRequest request)
        {
            var url = endpoint.Scheme + "://" + request.BucketName + "." + endpoint.Authority + "/" + request.Key;
            long total = long.Parse(Send(url, "HEAD", -1, -1).Headers[HttpResponseHeader.ContentLength]);
            string temp = request.DownloadFile + ".tmp";
            string checkpoint = Path.Combine(request.CheckpointDir ?? Path.GetDirectoryName(request.DownloadFile),
                request.BucketName + "_" + request.Key.Replace('/', '_') + ".dcp");
            var done = File.Exists(checkpoint) && File.Exists(temp) && File.ReadAllLines(checkpoint).FirstOrDefault() == total + " " + request.PartSize
                ? File.ReadAllLines(checkpoint).Skip(1).Select(long.Parse).ToList()
                : new System.Collections.Generic.List<long>();
            if (done.Count == 0) File.WriteAllText(checkpoint, total + " " + request.PartSize + "\n");
            long transferred = done.Sum(p => Math.Min(request.PartSize, total - p * request.PartSize));
            using (var file = new FileStream(temp, FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.SetLength(total);
                for (long part = 0; part * request.PartSize < total; part++)
                {
                    if (done.Contains(part)) continue;
                    long from = part * request.PartSize, to = Math.Min(total, from + request.PartSize) - 1;
                    using (var resp = Send(url, "GET", from, to))
                    using (var body = resp.GetResponseStream())
                    {
                        file.Position = from;
                        body.CopyTo(file);
                    }
                    file.Flush();
                    File.AppendAllText(checkpoint, part + "\n");
                    transferred += to - from + 1;
                    request.Progress(this, new StreamTransferProgressArgs(to - from + 1, transferred, total));
                }
            }
            if (File.Exists(request.DownloadFile)) File.Delete(request.DownloadFile);
            File.Move(temp, request.DownloadFile);
            File.Delete(checkpoint);
        }

        HttpWebResponse Send(string url, string method, long from, long to)
        {
            for (int attempt = 0; ; attempt++)
            {
                var r = (HttpWebRequest)WebRequest.Create(url);
                r.Method = method;
                if (config.ConnectionTimeout > 0) r.Timeout = config.ConnectionTimeout;
                if (from >= 0) r.AddRange(from, to);
                try { return (HttpWebResponse)r.GetResponse(); }
                catch (WebException e) when (e.Response is HttpWebResponse error)
                {
                    throw Error(error);
                }
                catch (WebException) when (attempt < config.MaxErrorRetry) { }
            }
        }

        // An OSS error answer: <Error><Code/><Message/><RequestId/><HostId/></Error> (HEAD has no body).
        static OssException Error(HttpWebResponse response)
        {
            XElement x = null;
            try { using (var s = response.GetResponseStream()) x = XElement.Load(s); } catch (Exception) { }
            string Get(string n) => x?.Element(n)?.Value;
            return new OssException(Get("Message") ?? response.StatusDescription, Get("Code") ?? response.StatusCode.ToString(),
                Get("RequestId") ?? response.Headers["x-oss-request-id"], Get("HostId") ?? response.ResponseUri.Host);
        }
    }
}
