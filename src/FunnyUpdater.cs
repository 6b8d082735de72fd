/*
 * Works on the PatchesPath that GetPatchesShortestPath found. It first sums the sizes of all zips,
 * then downloads them all into TempWorkspace before installing any of them. It then applies the
 * zips in path order, and each applied patch writes its To version. If a run stops partway, the
 * version file therefore names the last patch that was fully applied.
 */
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
            // An empty or missing path means the install is already current or no chain of patches
            // exists, so nothing is changed and the version file stays as it is.
            return;
        }
        // urls[i] belongs to patches[i], and the install loop relies on this order.
        var urls = patches.ConvertAll(context.Settings.GetRemotePatchUrl);
        context.StartStep(LauncherStepType.GameUpdaterDownload);
        context.Progress.ProcessedBytes = 0;
        context.Progress.TotalBytes = 0;
        foreach (var url in urls)
        {
            // Only the length is read; the body is left unread.
            var request = FunnyDownloaderHelper.GetRequest(url, null, null);
            using (var response = FunnyDownloaderHelper.GetResponse(request))
            {
                // ContentLength is -1 when the server does not send it, so Math.Max stops the
                // total from going down.
                context.Progress.TotalBytes += Math.Max(0, response.ContentLength);
                request.Abort();
            }
        }
        for (var i = 0; i < urls.Count; i++)
        {
            context.ReportProgress("Download " + urls[i], i + 1, urls.Count);
            context.Downloader.Download(urls[i], context.TempWorkspace);
        }

        context.StartStep(LauncherStepType.GameUpdaterInstall);
        for (var i = 0; i < patches.Count; i++)
        {
            var patch = patches[i];
            // The zip path is rebuilt from the URL's file name, the same way the downloader names
            // its target.
            var zipPath = Path.Combine(context.TempWorkspace, Path.GetFileName(urls[i]));
            context.ReportProgress("Install " + zipPath, i + 1, patches.Count);
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.Combine(context.Settings.RootPath, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Existing files are overwritten, and each one is recorded so that IsDirty can
                    // report it.
                    entry.ExtractToFile(target, true);
                    context.FileReplaced(target);
                }
            }
            foreach (var deleted in patch.Deleted)
            {
                // Deletions run after extraction, so a file that is both in the zip and in Deleted
                // ends up removed.
                File.Delete(Path.Combine(context.Settings.RootPath, deleted));
            }
            // Writing the version after each patch lets the version file follow the files step by
            // step.
            context.WriteLocalVersion(patch.To);
        }
    }
}
