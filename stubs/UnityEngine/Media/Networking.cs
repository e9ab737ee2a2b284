// Stand-in for the Unity engine (UnityEngine.Networking, WWW, audio): web requests handed on to HttpClient and, for file:// urls, to files; only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public partial class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private long _downloadedBytes;
        private long _expectedBytes = -1;
        private volatile UnityWebRequestAsyncOperation _operation;

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref _downloadedBytes);

        public float downloadProgress
        {
            get
            {
                if (_operation == null)
                {
                    return -1f;
                }
                if (_operation.isDone)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref _expectedBytes);
                return expected > 0 ? Math.Min(1f, (float)downloadedBytes / expected) : 0f;
            }
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public string GetResponseHeader(string name) => _responseHeaders.TryGetValue(name, out var value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its original operation remains the one to yield on.");
            }
            _operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(RunAsync);
            return _operation;
        }

        public void Abort() => _cancel.Cancel();

        public void Dispose()
        {
            _cancel.Cancel();
            downloadHandler?.Dispose();
        }

        private async Task RunAsync()
        {
            var token = _cancel.Token;
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    await ReadFileAsync(uri.LocalPath, token);
                }
                else
                {
                    await ReadHttpAsync(token);
                }
                if (result == Result.InProgress)
                {
                    string failure = downloadHandler?.Complete();
                    result = failure == null ? Result.Success : Result.DataProcessingError;
                    error = failure;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request aborted";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException || e is IOException || e is UriFormatException || e is UnauthorizedAccessException
                    ? e.Message
                    : e.GetType().Name + ": " + e.Message;
            }
            finally
            {
                downloadHandler?.CloseOutput();
                _operation.SetProgress(1f);
                _operation.MarkDone();
            }
        }

        private async Task ReadFileAsync(string path, CancellationToken token)
        {
            var info = new FileInfo(path);
            if (!info.Exists)
            {
                throw new FileNotFoundException("Cannot open file: " + path, path);
            }
            _responseHeaders["Content-Length"] = info.Length.ToString();
            Interlocked.Exchange(ref _expectedBytes, info.Length);
            if (method == "HEAD")
            {
                return;
            }
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 81920, true);
            await CopyToHandlerAsync(stream, token);
        }

        private async Task ReadHttpAsync(CancellationToken token)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), url);
            using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
            foreach (var header in response.Headers)
            {
                _responseHeaders[header.Key] = string.Join(", ", header.Value);
            }
            foreach (var header in response.Content.Headers)
            {
                _responseHeaders[header.Key] = string.Join(", ", header.Value);
            }
            if (response.Content.Headers.ContentLength is long length)
            {
                Interlocked.Exchange(ref _expectedBytes, length);
            }
            using var stream = await response.Content.ReadAsStreamAsync(token);
            await CopyToHandlerAsync(stream, token);
            if (!response.IsSuccessStatusCode)
            {
                result = Result.ProtocolError;
                error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }

        private async Task CopyToHandlerAsync(Stream stream, CancellationToken token)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                downloadHandler?.ReceiveData(buffer, read);
                Interlocked.Add(ref _downloadedBytes, read);
            }
        }
    }

    public abstract partial class DownloadHandler : IDisposable
    {
        internal readonly MemoryStream Received = new MemoryStream();

        public byte[] data
        {
            get
            {
                lock (Received)
                {
                    return Received.ToArray();
                }
            }
        }

        /// <summary>
        /// Always decoded as UTF-8, whereas Unity uses a charset named in the Content-Type header.
        /// </summary>
        public string text => Encoding.UTF8.GetString(data);

        internal virtual void ReceiveData(byte[] buffer, int count)
        {
            lock (Received)
            {
                Received.Write(buffer, 0, count);
            }
        }

        // Called when the whole body arrived; returns an error text when the data can't be used.
        internal virtual string Complete() => null;

        internal virtual void CloseOutput()
        {
        }

        public virtual void Dispose() => CloseOutput();
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    // Writes the body to a file as it arrives.
    public partial class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _file;
        private bool _closed;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        internal override void ReceiveData(byte[] buffer, int count)
        {
            lock (this)
            {
                if (_closed)
                {
                    return;
                }
                if (_file == null)
                {
                    var folder = Path.GetDirectoryName(Path.GetFullPath(_path));
                    Directory.CreateDirectory(folder);
                    _file = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                _file.Write(buffer, 0, count);
            }
        }

        internal override string Complete()
        {
            lock (this)
            {
                if (_file == null && !_closed)
                {
                    File.WriteAllBytes(_path, Array.Empty<byte>());
                }
            }
            return null;
        }

        internal override void CloseOutput()
        {
            lock (this)
            {
                _file?.Dispose();
                _file = null;
                _closed = true;
            }
        }
    }

    public partial class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;

        public Texture2D texture => _texture;

        internal override string Complete()
        {
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(data))
            {
                return "Failed to decode the texture data";
            }
            _texture = texture;
            return null;
        }

        /// <summary>
        /// A request with no download handler, or one of another type, gives null here, where Unity
        /// throws an exception instead.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    // The clip keeps the encoded bytes; nothing is decoded or played.
    public partial class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string _url;
        private readonly AudioType _audioType;
        private AudioClip _clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            _url = url;
            _audioType = audioType;
        }

        public AudioClip audioClip => _clip;

        internal override string Complete()
        {
            _clip = new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(_url).LocalPath), Data = data, Type = _audioType };
            return null;
        }

        /// <summary>
        /// As with textures, a missing handler or one of another type gives null here, where Unity
        /// throws.
        /// </summary>
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public static partial class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
    }

    public partial class AudioClip : Object
    {
        internal byte[] Data;
        internal AudioType Type;
    }

    // Keeps the clip; no sound is made.
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play()
        {
        }
    }

    // The old loader: a GET request the coroutine can yield on.
    public partial class WWW : CustomYieldInstruction
    {
        private readonly Networking.UnityWebRequest _request;
        private readonly AsyncOperation _operation;
        private Texture2D _texture;

        public WWW(string url)
        {
            _request = Networking.UnityWebRequest.Get(url);
            _operation = _request.SendWebRequest();
        }

        public override bool keepWaiting => !_operation.isDone;

        public string text => _operation.isDone ? _request.downloadHandler.text : "";

        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    _texture = new Texture2D(2, 2);
                    if (_operation.isDone)
                    {
                        _texture.LoadImage(_request.downloadHandler.data);
                    }
                }
                return _texture;
            }
        }
    }
}
