// Stand-in of the Unity engine: web requests. Real HTTP through HttpClient on a worker (its proxy
// from http_proxy); the handlers are called on the main thread during frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        public string text
        {
            get
            {
                byte[] data = GetData();
                return data == null ? null : Encoding.UTF8.GetString(data);
            }
        }

        protected internal virtual byte[] GetData()
        {
            return null;
        }

        protected internal virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        protected internal virtual void ReceiveContentLength(int contentLength)
        {
        }

        protected internal virtual void CompleteContent()
        {
        }

        protected virtual float GetProgress()
        {
            return 0;
        }

        /// <summary>
        /// Does nothing in this stub, while Unity's Dispose cleans up the resources the handler
        /// holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        MemoryStream buffer = new MemoryStream();

        protected internal override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        protected internal override byte[] GetData()
        {
            return buffer.ToArray();
        }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
    }

    public class UnityWebRequest : IDisposable
    {
        string url;
        string method;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
        bool aborted;

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public bool chunkedTransfer;
        public bool disposeDownloadHandlerOnDispose = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public bool isDone
        {
            get { return operation.isDone; }
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// No download handler is attached here, unlike Unity's UnityWebRequest.Get, which attaches
        /// a DownloadHandlerBuffer, so the caller must set downloadHandler to keep the body.
        /// </summary>
        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public void SetRequestHeader(string name, string value)
        {
            // Headers are stored without any check here, whereas Unity throws when a header is set
            // after the request was sent.
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call starts another request here, whereas Unity throws
            // InvalidOperationException when a request is sent twice.
            Task.Run(Work);
            return operation;
        }

        async Task Work()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                    {
                        long code = (long)response.StatusCode;
                        string httpError = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                        long? length = response.Content.Headers.ContentLength;
                        Post(() =>
                        {
                            responseCode = code;
                            if (length != null && downloadHandler != null)
                            {
                                downloadHandler.ReceiveContentLength((int)length);
                            }
                        });
                        Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                        byte[] buffer = new byte[16384];
                        int count;
                        while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            byte[] chunk = new byte[count];
                            Array.Copy(buffer, chunk, count);
                            Post(() => downloadHandler?.ReceiveData(chunk, chunk.Length));
                        }
                        Post(() =>
                        {
                            downloadHandler?.CompleteContent();
                            Finish(httpError);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Post(() => Finish(ErrorOf(ex)));
            }
        }

        static string ErrorOf(Exception ex)
        {
            HttpRequestException http = ex as HttpRequestException;
            if (http != null && http.HttpRequestError == HttpRequestError.NameResolutionError)
            {
                return "Cannot resolve destination host";
            }
            if (http != null && http.HttpRequestError == HttpRequestError.ConnectionError)
            {
                return "Cannot connect to destination host";
            }
            return "Generic/unknown HTTP error";
        }

        // Runs on the main thread during a frame, unless the request was aborted.
        void Post(Action action)
        {
            EngineLoop.mainThread.Enqueue(() =>
            {
                if (!aborted)
                {
                    action();
                }
            });
        }

        void Finish(string message)
        {
            error = message;
            operation.isDone = true;
        }

        public void Abort()
        {
            if (!operation.isDone)
            {
                aborted = true;
                cancel.Cancel();
                Finish("Request aborted");
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
        }
    }
}

namespace UnityEngine
{
    public class WWW
    {
        UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SendWebRequest();
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public string error
        {
            get { return request.error; }
        }

        public string text
        {
            get { return request.downloadHandler.text; }
        }

        public byte[] bytes
        {
            get { return request.downloadHandler.GetData(); }
        }

        public Texture2D texture
        {
            get { return Texture2D.FromImage(bytes); }
        }
    }
}
