// Stand-in for Unity's UnityWebRequest: real HTTP through HttpClient on a worker thread; results are applied on the frame that sees it finish.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; } = "GET";

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        /// <summary>Seconds before the request is abandoned; 0 waits as long as it takes.</summary>
        public int timeout { get; set; }

        public long responseCode { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData)) { contentType = "application/octet-stream" };
            return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), upload);
        }

        /// <summary>Sends the string URL-escaped as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>Starts the request on a worker thread; the returned operation is done on the first frame after the answer came.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // There is no check that the request was already sent, so a second call starts another
            // fetch; Unity throws InvalidOperationException when SendWebRequest is called again on
            // the same request.
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            string contentType = uploadHandler?.contentType;
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value;
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                if (contentType != null)
                {
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                }
            }
            var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            pending = Task.Run(() => Fetch(message, cancel.Token));
            return new UnityWebRequestAsyncOperation(this);
        }

        Task<Answer> pending;

        internal bool Answered => pending.IsCompleted;

        sealed class Answer
        {
            internal long code;
            internal string reason;
            internal byte[] body;
            internal string failure;
        }

        static async Task<Answer> Fetch(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(message, token))
                {
                    return new Answer
                    {
                        code = (long)response.StatusCode,
                        reason = response.ReasonPhrase,
                        body = await response.Content.ReadAsByteArrayAsync(token)
                    };
                }
            }
            catch (OperationCanceledException)
            {
                return new Answer { failure = "Request timeout" };
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException)
            {
                return new Answer { failure = "Cannot connect to destination host" };
            }
        }

        /// <summary>Applied on the main thread: response code, result, error text and the downloaded bytes.</summary>
        internal void Finish()
        {
            Answer answer = pending.Result;
            if (answer.failure != null)
            {
                result = Result.ConnectionError;
                error = answer.failure;
            }
            else
            {
                responseCode = answer.code;
                downloadHandler?.ReceiveData(answer.body);
                if (answer.code >= 400)
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + answer.code + " " + answer.reason;
                }
                else
                {
                    result = Result.Success;
                }
            }
            isDone = true;
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        internal override bool Tick()
        {
            if (!webRequest.Answered)
            {
                return false;
            }
            webRequest.Finish();
            return true;
        }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] received;

        public byte[] data => received;

        public string text => received == null ? "" : Encoding.UTF8.GetString(received);

        internal virtual void ReceiveData(byte[] bytes) => received = bytes;

        /// <summary>
        /// Releases nothing in this stub, where the handler holds only a managed array; in Unity,
        /// disposing a download handler frees its native buffer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Keeps the downloaded bytes; the texture is a blank placeholder, as no image is decoded.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void ReceiveData(byte[] bytes)
        {
            base.ReceiveData(bytes);
            texture = new Texture2D(1, 1);
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        /// <summary>
        /// Releases nothing in this stub; in Unity, disposing an upload handler frees its native
        /// data.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
    }
}

namespace UnityEngine
{
    /// <summary>Form fields sent URL-encoded.</summary>
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }
}
