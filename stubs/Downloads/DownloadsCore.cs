// Stand-in for the Ralrilor.Network.Downloads.Core downloader library (a segmented HTTP/FTP
// download manager with extensions) that DownLoadsManager is written on; it can't be had.
// Only the members DownLoadsManager calls: each download runs on its own thread over .NET's own
// WebRequest (http, https, ftp, bound by HttpFtpProtocolExtension) into its local file, with
// progress, an error event and an end event when no download is left.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;

namespace Ralrilor.Network.Downloads.Core
{
    public interface IExtension
    {
    }

    public class ResourceLocation
    {
        internal static readonly Dictionary<string, Type> ProtocolProviders = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        private readonly Uri _url;
        private Type _protocolProviderType;

        private ResourceLocation(Uri url)
        {
            _url = url;
        }

        public Uri URL
        {
            get { return _url; }
        }

        public Type ProtocolProviderType
        {
            get { return _protocolProviderType; }
        }

        public static bool IsURL(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri);
        }

        public static ResourceLocation FromURL(string url)
        {
            return new ResourceLocation(new Uri(url));
        }

        public void BindProtocolProviderType()
        {
            lock (ProtocolProviders)
            {
                ProtocolProviders.TryGetValue(_url.Scheme, out _protocolProviderType);
            }
        }
    }

    public class DownloaderEventArgs : EventArgs
    {
        private readonly Downloader _downloader;

        public DownloaderEventArgs(Downloader downloader)
        {
            _downloader = downloader;
        }

        public Downloader Downloader
        {
            get { return _downloader; }
        }
    }

    public class Downloader
    {
        private readonly ResourceLocation _location;
        private readonly string _localFile;
        private long _fileSize = -1;
        private long _transferred;
        private volatile bool _cancelled;
        private Exception _lastError;

        public Downloader(ResourceLocation location, ResourceLocation[] mirrors, string localFile, int segmentCount)
        {
            _location = location;
            _localFile = localFile;
        }

        public string LocalFile
        {
            get { return _localFile; }
        }

        public Exception LastError
        {
            get { return _lastError; }
        }

        /// <summary>Done part in percents, 0 while the size is unknown.</summary>
        public double Progress
        {
            get { return _fileSize > 0 ? Interlocked.Read(ref _transferred) * 100.0 / _fileSize : 0; }
        }

        internal bool Cancelled
        {
            get { return _cancelled; }
        }

        internal void Start()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        internal void Cancel()
        {
            _cancelled = true;
        }

        private void Run()
        {
            try
            {
                WebRequest request = WebRequest.Create(_location.URL);
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                {
                    _fileSize = response.ContentLength;
                    string dir = Path.GetDirectoryName(Path.GetFullPath(_localFile));
                    Directory.CreateDirectory(dir);
                    using (FileStream output = new FileStream(_localFile, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        while (!_cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            Interlocked.Add(ref _transferred, read);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _lastError = e;
            }
            DownloadManager.Instance.OnDownloadFinished(this);
        }
    }

    public class DownloadManager
    {
        private static readonly DownloadManager _instance = new DownloadManager();
        private readonly List<Downloader> _downloads = new List<Downloader>();

        public event EventHandler<DownloaderEventArgs> DownloadError;
        public event EventHandler DownloadsEnded;

        public static DownloadManager Instance
        {
            get { return _instance; }
        }

        public ReadOnlyCollection<Downloader> Downloads
        {
            get
            {
                lock (_downloads)
                {
                    return new List<Downloader>(_downloads).AsReadOnly();
                }
            }
        }

        /// <summary>Done part of all current downloads in percents.</summary>
        public ushort TotalProgress
        {
            get
            {
                double sum = 0;
                ReadOnlyCollection<Downloader> downloads = Downloads;
                foreach (Downloader d in downloads)
                {
                    sum += d.Progress;
                }
                return downloads.Count == 0 ? (ushort)0 : (ushort)(sum / downloads.Count);
            }
        }

        public void Add(Downloader downloader, bool autoStart)
        {
            lock (_downloads)
            {
                _downloads.Add(downloader);
            }
            if (autoStart)
            {
                downloader.Start();
            }
        }

        public void RemoveAllDownload()
        {
            lock (_downloads)
            {
                foreach (Downloader d in _downloads)
                {
                    d.Cancel();
                }
                _downloads.Clear();
            }
        }

        internal void OnDownloadFinished(Downloader downloader)
        {
            bool left;
            lock (_downloads)
            {
                if (!_downloads.Remove(downloader))
                {
                    return;
                }
                left = _downloads.Count > 0;
            }
            if (downloader.LastError != null && DownloadError != null)
            {
                DownloadError(this, new DownloaderEventArgs(downloader));
            }
            if (!left && DownloadsEnded != null)
            {
                DownloadsEnded(this, EventArgs.Empty);
            }
        }
    }
}

namespace Ralrilor.Network.Downloads.Core.Extension.Protocols
{
    /// <summary>Binds the http, https and ftp schemes, which WebRequest serves.</summary>
    public class HttpFtpProtocolExtension : IExtension
    {
        public HttpFtpProtocolExtension()
        {
            lock (ResourceLocation.ProtocolProviders)
            {
                foreach (string scheme in new string[] { "http", "https", "ftp" })
                {
                    ResourceLocation.ProtocolProviders[scheme] = typeof(HttpFtpProtocolExtension);
                }
            }
        }
    }
}

namespace Ralrilor.Network.Downloads.Core.Extensions
{
    public class CoreExtention : IExtension
    {
    }
}

namespace Ralrilor.Network.Downloads.Core.Extension.SpeedLimit
{
    public class SpeedLimitExtension : IExtension
    {
    }
}

namespace Ralrilor.Network.Downloads.Core.Extension.PersistedList
{
    public class PersistedListExtension : IExtension
    {
    }
}

namespace Ralrilor.Network.Downloads.Core.Extension.AutoDownloads
{
    public class AutoDownloadsExtension : IExtension
    {
    }
}

namespace Ralrilor.Network.Downloads.Core.UI
{
}
