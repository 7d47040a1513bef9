// Stand-in for the Unity engine's networking, over System.Net.Http. A request runs off the main thread;
// a coroutine that yields its SendWebRequest goes on in the frame after it has answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPUT = "PUT";

        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private Task sending;

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>
        /// Seconds for the whole transfer; 0 waits as long as it takes.
        /// </summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public Result result { get; private set; }

        public bool isDone => sending != null && sending.IsCompleted;

        public bool isNetworkError => result == Result.ConnectionError;

        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>
        /// A POST whose body is the sections as multipart/form-data.
        /// </summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                ByteArrayContent part = new ByteArrayContent(section.sectionData);
                if (section.contentType != null)
                {
                    part.Headers.ContentType = MediaTypeHeaderValue.Parse(section.contentType);
                }

                if (section.fileName == null)
                {
                    form.Add(part, section.sectionName);
                }
                else
                {
                    form.Add(part, section.sectionName, section.fileName);
                }
            }

            return new UnityWebRequest(uri, "POST")
            {
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(form.ReadAsByteArrayAsync().Result)
                {
                    contentType = form.Headers.ContentType.ToString()
                }
            };
        }

        /// <summary>
        /// In this stub, each call starts a new send, whereas Unity throws
        /// InvalidOperationException when a request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sending = Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            try
            {
                using CancellationTokenSource cancel = new CancellationTokenSource();
                if (timeout > 0)
                {
                    cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                }

                using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                    if (!string.IsNullOrEmpty(uploadHandler.contentType))
                    {
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                    }
                }

                using HttpResponseMessage response = await client.SendAsync(request, cancel.Token);
                byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                result = (int)response.StatusCode >= 400 ? Result.ProtocolError : Result.Success;
                if (downloadHandler != null && !downloadHandler.Take(body) && result == Result.Success)
                {
                    result = Result.DataProcessingError;
                }
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }

        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        private byte[] data;

        public string text => data == null ? "" : Encoding.UTF8.GetString(data);

        /// <summary>
        /// Takes the response body; false when it can't be processed.
        /// </summary>
        internal bool Take(byte[] body)
        {
            data = body;
            try
            {
                Process(body);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected virtual void Process(byte[] body)
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>
    /// Decodes a PNG or JPEG body.
    /// </summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// readable is ignored, so the decoded pixels are always kept and EncodeToPNG works. In
        /// Unity, a texture loaded with readable false cannot be encoded from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture { get; private set; }

        protected override void Process(byte[] body)
        {
            texture = new Texture2D(body);
        }
    }

    /// <summary>
    /// Writes the body to its path.
    /// </summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The flag is only stored, and nothing here deletes the file. Unity deletes the partly
        /// written file when the request is aborted.
        /// </summary>
        public bool removeFileOnAbort { get; set; }

        protected override void Process(byte[] body)
        {
            File.WriteAllBytes(path, body);
        }
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        /// <summary>
        /// The crc is ignored, and any body becomes a bundle. Unity fails the request when a
        /// nonzero crc does not match or the data is not an asset bundle.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc)
        {
        }

        public AssetBundle assetBundle { get; private set; }

        protected override void Process(byte[] body)
        {
            assetBundle = new AssetBundle(body);
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
        }

        public AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }

        protected override void Process(byte[] body)
        {
            audioClip = new AudioClip(body);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }

        byte[] sectionData { get; }

        string fileName { get; }

        string contentType { get; }
    }

    /// <summary>
    /// A plain form field.
    /// </summary>
    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data);
        }

        public string sectionName { get; }

        public byte[] sectionData { get; }

        public string fileName => null;

        public string contentType => null;
    }
}
