/*
 * Compares every entry of a definition with the local file list and downloads again each file that
 * is missing or differs, announcing a check stage and then a download stage. The base Run uses the
 * build definition and afterwards writes its version; a subclass calls Repair with another
 * definition and its own URL mapping. Context.LocalFiles must be filled beforehand, for example by
 * GetLocalFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Brings the files under RootPath to the build definition: each file whose size or hash differs is
/// downloaded again, then the version file names the definition's version.
/// </summary>
public class FunnyRepairer : IFunnyUpdateStep
{
    protected readonly FunnyUpdatingContext Context;

    public FunnyRepairer(FunnyUpdatingContext context)
    {
        Context = context;
    }

    public virtual void Run()
    {
        var definition = Context.BuildDefinition;
        if (null == definition)
        {
            throw new InvalidOperationException("The build definition is not loaded.");
        }
        Repair(definition, path => Context.Settings.GetRemoteBuildFileUrl(definition.Version, path));
        // The version is written only after every download has succeeded, because a failed
        // download throws out of Repair first.
        Context.WriteLocalVersion(definition.Version);
    }

    protected void Repair(FunnyBuildDefinition definition, Func<string, string> remoteFileUrl)
    {
        Context.StartStep(LauncherStepType.GameRepairer);
        // Both counters are cleared, so the check stage shows no size progress.
        Context.Progress.ProcessedBytes = Context.Progress.TotalBytes = 0;
        var differing = new List<FunnyFileEntry>();
        for (var i = 0; i < definition.Entries.Count; i++)
        {
            var entry = definition.Entries[i];
            Context.ReportProgress("Check " + entry.RelativePath, i + 1, definition.Entries.Count);
            long size;
            // Because || short-circuits, the hash is computed only for a file that is listed with
            // the right size, so a missing file is never opened. LocalFiles keys use '/', so an
            // entry path must be written the same way to match.
            if (!Context.LocalFiles.TryGetValue(entry.RelativePath, out size) || size != entry.Size
                || FunnyUpdatingContext.GetFileHash(Path.Combine(Context.Settings.RootPath, entry.RelativePath)) != entry.Hash)
            {
                differing.Add(entry);
            }
        }

        Context.StartStep(LauncherStepType.GameRepairerDownload);
        // The total is the sum of the differing entries' sizes, while the downloader adds each
        // byte it receives to ProcessedBytes.
        Context.Progress.TotalBytes = differing.Sum(entry => entry.Size);
        for (var i = 0; i < differing.Count; i++)
        {
            var path = differing[i].RelativePath;
            Context.ReportProgress("Download " + path, i + 1, differing.Count);
            // The target folder is the entry's folder under RootPath; the downloader takes the
            // file name from the last segment of the URL.
            Context.Downloader.Download(remoteFileUrl(path), Path.GetDirectoryName(Path.Combine(Context.Settings.RootPath, path)));
        }
    }
}
