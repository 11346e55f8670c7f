// Tient lieu de UnityWebRequest d'Unity, au-dessus de HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => Encoding.UTF8.GetString(data ?? Array.Empty<byte>());
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> requestHeaders = new();
        private readonly Dictionary<string, string> responseHeaders = new(StringComparer.OrdinalIgnoreCase);
        private readonly string url, method;
        private long received;

        public int timeout;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string url) => new(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public string GetResponseHeader(string name)
        {
            lock (responseHeaders)
                return responseHeaders.GetValueOrDefault(name);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                await Send();
                operation.isDone = true;
            });
            return operation;
        }

        private async Task Send()
        {
            using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                    request.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var (name, value) in requestHeaders)
                    if (!request.Headers.TryAddWithoutValidation(name, value))
                        request.Content?.Headers.TryAddWithoutValidation(name, value);
                using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)response.StatusCode;
                lock (responseHeaders)
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                var body = new MemoryStream();
                await using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buffer = new byte[81920];
                    int count;
                    while ((count = await stream.ReadAsync(buffer, cancel.Token)) > 0)
                    {
                        body.Write(buffer, 0, count);
                        Interlocked.Add(ref received, count);
                    }
                }
                if (downloadHandler != null)
                    downloadHandler.data = body.ToArray();
                result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
                if (responseCode >= 400)
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception)
            {
                // Every failure other than the timeout gets this one message, while Unity reports
                // distinct errors for cases such as a host name that cannot be resolved.
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// Dispose does nothing here, while in Unity it releases the resources the request holds.
        /// </summary>
        public void Dispose() { }
    }
}
