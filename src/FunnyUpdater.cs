using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Applies the patches of the shortest path in turn: downloads each zip, unpacks it over RootPath,
/// deletes the files it removes and writes its version to the version file.
/// </summary>
public class FunnyUpdater : IFunnyUpdateStep
{
    private readonly FunnyUpdatingContext context;

    public FunnyUpdater(FunnyUpdatingContext context)
    {
        this.context = context;
    }

    public void Run()
    {
        var patches = context.PatchesPath;
        if (null == patches || patches.Count == 0)
        {
            return;
        }
        context.StartStep(LauncherStepType.GameUpdaterDownload);
        context.Progress.ProcessedBytes = 0;
        context.Progress.TotalBytes = 0;
        foreach (var patch in patches)
        {
            // Only the length is read; the body is left unread.
            var request = FunnyDownloaderHelper.GetRequest(context.Settings.GetRemotePatchUrl(patch), null, null);
            using (var response = FunnyDownloaderHelper.GetResponse(request))
            {
                context.Progress.TotalBytes += Math.Max(0, response.ContentLength);
                request.Abort();
            }
        }
        for (var i = 0; i < patches.Count; i++)
        {
            var url = context.Settings.GetRemotePatchUrl(patches[i]);
            context.ReportProgress("Download " + url, i + 1, patches.Count);
            context.Downloader.Download(url, context.TempWorkspace);
        }

        context.StartStep(LauncherStepType.GameUpdaterInstall);
        for (var i = 0; i < patches.Count; i++)
        {
            var patch = patches[i];
            var zipPath = Path.Combine(context.TempWorkspace, Path.GetFileName(context.Settings.GetRemotePatchUrl(patch)));
            context.ReportProgress("Install " + zipPath, i + 1, patches.Count);
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.Combine(context.Settings.RootPath, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    context.FileReplaced(target);
                }
            }
            foreach (var deleted in patch.Deleted)
            {
                File.Delete(Path.Combine(context.Settings.RootPath, deleted));
            }
            context.WriteLocalVersion(patch.To);
        }
    }
}
