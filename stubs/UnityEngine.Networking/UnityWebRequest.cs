// Stand-in for Unity's UnityWebRequest: real HTTP through HttpClient on a task; the main thread sees completion by polling isDone.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public bool isDone { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly System.Collections.Generic.List<(string, string)> headers = new System.Collections.Generic.List<(string, string)>();
        private CancellationTokenSource cts;
        private volatile bool done, aborted;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => done;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers.Add((name, value));

        /// <summary>
        /// This stub starts a new send on every call; Unity throws an InvalidOperationException
        /// when a request that has already been sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        private async Task Run()
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                string contentType = uploadHandler?.contentType;
                foreach (var (name, value) in headers)
                {
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
                    else msg.Headers.TryAddWithoutValidation(name, value);
                }
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using var resp = await client.SendAsync(msg, cts.Token);
                byte[] body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                responseCode = (long)resp.StatusCode;
                if (downloadHandler != null) { downloadHandler.data = body; downloadHandler.isDone = true; }
                if (resp.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}"; }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = !aborted ? "Request timeout" : "Request aborted";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            done = true;
        }

        /// <summary>
        /// Unlike Unity, which by default also disposes the upload and download handlers, this stub
        /// only cancels a request that has not finished and leaves the handlers and their data in
        /// place.
        /// </summary>
        public void Dispose()
        {
            if (!done) { aborted = true; cts?.Cancel(); }
        }
    }
}
