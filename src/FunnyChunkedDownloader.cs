/*
 * Fetches one remote file into the given folder as a chain of Range requests, each starting at the
 * current length of a ".part" file, and moves that file over the target once the total size
 * learned from the answers is reached. Each chunk's bytes go to its own speed meter and to the
 * shared context's Progress, which is reported after each chunk. The moved file is then recorded
 * with the context as replaced. Pause and Cancel both act through one event that the loop waits on
 * before each request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using CalviTor.Patch.Core.Client.IO;

/// <summary>
/// Downloads a file in Range requests of ChunkSize bytes into a temporary file, then puts it in
/// place. Pause holds the download before its next chunk until Resume; Cancel stops it.
/// </summary>
public class FunnyChunkedDownloader : IDownloader
{
    /// <summary>
    /// With 256 KiB per request, a 614400-byte file takes three requests: 0-262143, 262144-524287,
    /// then 524288-786431, which the server answers with the last 90112 bytes.
    /// </summary>
    private const long ChunkSize = 256 * 1024;

    private readonly FunnyUpdatingContext context;
    /// <summary>
    /// Set means running; Pause resets it so the loop blocks at Wait before its next request.
    /// </summary>
    private readonly ManualResetEventSlim running = new ManualResetEventSlim(true);
    private volatile bool cancelled;

    public FunnyChunkedDownloader(FunnyUpdatingContext context)
    {
        this.context = context;
    }

    public DownloadSpeedMeter DownloadSpeedMeter { get; } = new DownloadSpeedMeter();

    public bool IsPaused
    {
        get { return !running.IsSet; }
    }

    public void Pause()
    {
        running.Reset();
    }

    public void Resume()
    {
        running.Set();
    }

    public void Cancel()
    {
        cancelled = true;
        // Setting the event wakes a paused loop so it can see the flag and stop.
        running.Set();
    }

    public void Download(string url, string dirPath)
    {
        var target = Path.Combine(dirPath, Path.GetFileName(new Uri(url).LocalPath));
        var temp = target + ".part";
        Directory.CreateDirectory(dirPath);
        using (var file = File.Create(temp))
        {
            var buffer = new byte[64 * 1024];
            // A length of -1 means the total is not known yet, so the first request always runs.
            for (long length = -1; length < 0 || file.Length < length;)
            {
                running.Wait();
                if (cancelled)
                {
                    throw new OperationCanceledException("Download cancelled: " + url);
                }
                using (var response = FunnyDownloaderHelper.GetResponse(FunnyDownloaderHelper.GetRequest(url, file.Length, file.Length + ChunkSize - 1)))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // A 200 answer carries the whole file without honouring the range, so
                        // bytes written earlier are dropped to avoid writing them twice.
                        file.SetLength(0);
                        length = response.ContentLength;
                    }
                    else if (response.StatusCode == HttpStatusCode.PartialContent)
                    {
                        var range = response.Headers["Content-Range"];
                        // The total size is the part after '/', so "bytes 0-262143/614400" gives
                        // 614400.
                        length = long.Parse(range.Substring(range.IndexOf('/') + 1));
                    }
                    else
                    {
                        throw new IOException(string.Format("{0} answered {1}", url, response.StatusCode));
                    }
                    var stream = response.GetResponseStream();
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, read);
                        DownloadSpeedMeter.AddBytes(read);
                        context.Progress.ProcessedBytes += read;
                    }
                }
                context.ReportProgress();
            }
        }
        // Any existing file at the target is overwritten.
        File.Move(temp, target, true);
        context.FileReplaced(target);
    }
}
