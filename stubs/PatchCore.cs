// Stand-in for the core of the patch library (CalviTor.Patch.Core): the types that the launcher's
// scripts use. Serializing hands the work to Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CalviTor.Patch.Core.Serializing
{
    public interface IJsonSerializable { }

    public interface ISerializer
    {
        string Serialize<TObject>(TObject obj) where TObject : IJsonSerializable;
        TObject Deserialize<TObject>(string data) where TObject : IJsonSerializable;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Converters = { new VersionConverter() } };

        public static string ToJson<TObject>(TObject obj) => JsonConvert.SerializeObject(obj, Settings);

        /// <summary>Fills the existing object from the JSON text.</summary>
        public static void Parse<TObject>(TObject obj, string json) => JsonConvert.PopulateObject(json, obj, Settings);
    }
}

namespace CalviTor.Patch.Core.Client.IO
{
    public interface IDownloader
    {
        DownloadSpeedMeter DownloadSpeedMeter { get; }
        bool IsPaused { get; }

        /// <summary>Downloads the file at the URL into the folder, under the URL's file name.</summary>
        void Download(string url, string dirPath);
        void Pause();
        void Resume();
        void Cancel();
    }

    /// <summary>Bytes counted by the downloader; each Tick turns those since the last Tick into a speed.</summary>
    public class DownloadSpeedMeter
    {
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private long bytes;

        public long DownloadSpeed { get; private set; }
        public string FormattedDownloadSpeed => FormatSize(DownloadSpeed) + "/s";

        public void AddBytes(long count) => System.Threading.Interlocked.Add(ref bytes, count);

        public void Tick()
        {
            var seconds = clock.Elapsed.TotalSeconds;
            clock.Restart();
            var count = System.Threading.Interlocked.Exchange(ref bytes, 0);
            DownloadSpeed = seconds > 0 ? (long)(count / seconds) : 0;
        }

        /// <summary>Sizes as "512B", "1.5KB", "1.2MB", "2.3GB".</summary>
        public static string FormatSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            var unit = 0;
            for (; value >= 1024 && unit < units.Length - 1; unit++) value /= 1024;
            return unit == 0 ? size + "B" : value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + units[unit];
        }
    }
}

namespace CalviTor.Patch.Core.Client.Progresses
{
    /// <summary>The figures an update step reports: the item it is at out of how many, the bytes
    /// done out of how many, and what it is doing.</summary>
    public class UpdateProgress
    {
        public int CurrentItem;
        public int TotalItems;
        public long ProcessedBytes;
        public long TotalBytes;
        public string Message;
    }
}

namespace CalviTor.Patch.Core.IO
{
    public interface IFileSystem
    {
        bool FileExists(string path);
    }

    public class FileSystem : IFileSystem
    {
        public bool FileExists(string path) => System.IO.File.Exists(path);
    }

    public static class FilesManager
    {
        /// <summary>The path with '/' as its separator and no trailing separator.</summary>
        public static string SanitizePath(string path) => path.Replace('\\', '/').TrimEnd('/');
    }
}

namespace CalviTor.Patch.Core.Utilities
{
    public static class VersionExtensions
    {
        public static bool IsLower(this Version version, Version other) => version < other;
    }
}
