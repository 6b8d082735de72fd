/*
 * Holds the state that an update's steps share: settings, remote indexes and definitions, the
 * local version and file list, the patch path, one Progress object and the files replaced so far.
 * The Get methods that load or scan run on the thread pool and return tasks that never fault,
 * because Run logs any exception; a caller waits on the task and then checks the property. Order
 * matters: GetBuildDefinition reads LocalVersion, BuildsIndex and GameInfoVersion, and
 * GetPatchesShortestPath needs LocalVersion, GameInfoVersion and PatchesIndex. FileReplaced and
 * IsDirty pass replaced files from the steps to whoever asks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.Client.Progresses;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Core.Serializing;
using CalviTor.Patch.Utilities.Serializing;

/// <summary>
/// What an update works on: the settings, the files loaded from the update server, the local install
/// under Settings.RootPath and the steps to run. A load that fails is logged and leaves its value
/// unset; the caller's checks then find it missing.
/// </summary>
public class FunnyUpdatingContext
{
    /// <summary>
    /// Found directly under RootPath and holds the installed version as plain text.
    /// </summary>
    private const string VersionFileName = "version.txt";
    private const string TempWorkspaceName = "PatchTemp";

    private readonly IProgress<UpdateProgress> progress;
    private readonly JsonSerializer serializer = new JsonSerializer();
    /// <summary>
    /// Access is locked in both FileReplaced and IsDirty, as they may be called from different
    /// threads.
    /// </summary>
    private readonly List<string> replacedFiles = new List<string>();

    public FunnyUpdatingContext(FunnyLauncherSettings settings, IProgress<UpdateProgress> progress)
    {
        Settings = settings;
        this.progress = progress;
        // The downloader is given the context itself so it can add to Progress, report it and
        // record the files it replaces.
        Downloader = new FunnyChunkedDownloader(this);
    }

    public FunnyLauncherSettings Settings { get; }
    public FunnyUpdateRunner Runner { get; } = new FunnyUpdateRunner();
    public FunnyLogger Logger { get; } = new FunnyLogger();
    public IFileSystem FileSystem { get; } = new FileSystem();
    public IDownloader Downloader { get; set; }
    /// <summary>
    /// One mutable object that the steps change in place and pass whole on each report.
    /// </summary>
    public UpdateProgress Progress { get; } = new UpdateProgress();

    public Version LocalVersion { get; private set; }
    public FunnyGameInfo GameInfo { get; set; }
    public FunnyBuildsIndex BuildsIndex { get; set; }
    public FunnyPatchesIndex PatchesIndex { get; set; }
    public FunnyBuildDefinition BuildDefinition { get; set; }
    public FunnyBuildDefinition SecurityDefinition { get; set; }
    /// <summary>Relative path ('/' separated) and size of each file under RootPath.</summary>
    public Dictionary<string, long> LocalFiles { get; private set; }
    public List<FunnyPatch> PatchesPath { get; private set; }

    public string TempWorkspace
    {
        get { return Path.Combine(Settings.RootPath, TempWorkspaceName); }
    }

    /// <summary>Raised when a step begins one of its stages.</summary>
    public event Action<LauncherStepType> StepStarted;

    public void RegisterUpdateStep(IFunnyUpdateStep step)
    {
        Runner.Steps.Add(step);
    }

    public void Initialize()
    {
        Directory.CreateDirectory(Settings.RootPath);
    }

    public void CheckLocalVersion()
    {
        // LocalVersion then keeps this value until WriteLocalVersion changes it.
        LocalVersion = GetLocalVersion();
        Logger.Debug("Local version: " + (LocalVersion == null ? "none" : LocalVersion.ToString()));
    }

    public bool LocalVersionExists()
    {
        return File.Exists(Path.Combine(Settings.RootPath, VersionFileName));
    }

    /// <summary>The version in the local version file; null when it is missing or unreadable.</summary>
    public Version GetLocalVersion()
    {
        Version version;
        try
        {
            // Text such as "1.2.3\n" is trimmed and parses to 1.2.3; text that is not a version
            // gives null. A missing file or folder throws an IOException subclass, which also
            // gives null.
            return Version.TryParse(File.ReadAllText(Path.Combine(Settings.RootPath, VersionFileName)).Trim(), out version) ? version : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    public void WriteLocalVersion(Version version)
    {
        // Overwrites the file and keeps LocalVersion in step with it.
        File.WriteAllText(Path.Combine(Settings.RootPath, VersionFileName), version.ToString());
        LocalVersion = version;
    }

    public Task GetGameInfo()
    {
        return Load<FunnyGameInfo>(Settings.RemoteGameInfoUrl, info =>
        {
            GameInfo = info;
            // The version is also copied into the settings, which the other loads read as the
            // target.
            Settings.GameInfoVersion = info.Version;
        });
    }

    public Task GetBuildsIndex()
    {
        return Load<FunnyBuildsIndex>(Settings.GetRemoteBuildsIndexUrl(), index => BuildsIndex = index);
    }

    public Task GetPatchesIndex()
    {
        return Load<FunnyPatchesIndex>(Settings.GetRemotePatchesIndexUrl(), index => PatchesIndex = index);
    }

    /// <summary>The definition of the local version when the builds index has it, else of the newest.</summary>
    public Task GetBuildDefinition()
    {
        // When the local version, say 1.0, is listed in the builds index, its definition is loaded
        // so a repair restores 1.0; otherwise the newest version's definition is loaded.
        var version = LocalVersion != null && BuildsIndex != null && BuildsIndex.Contains(LocalVersion) ? LocalVersion : Settings.GameInfoVersion;
        return Load<FunnyBuildDefinition>(Settings.GetRemoteBuildDefinitionUrl(version), definition => BuildDefinition = definition);
    }

    public Task GetSecurityDefinition()
    {
        return Load<FunnyBuildDefinition>(Settings.GetRemoteSecurityIndexUrl(), definition => SecurityDefinition = definition);
    }

    public Task GetLocalFiles()
    {
        return Run("read the local files", () =>
        {
            var root = Settings.RootPath;
            // Keys are relative to the root and use '/', so root/Data/a.bin becomes "Data/a.bin".
            // The list includes everything under the root, such as version.txt and TempWorkspace.
            // A missing root gives an empty dictionary.
            LocalFiles = Directory.Exists(root)
                ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).ToDictionary(
                    file => Path.GetRelativePath(root, file).Replace('\\', '/'), file => new FileInfo(file).Length)
                : new Dictionary<string, long>();
        });
    }

    /// <summary>The fewest patches that lead from the local version to the newest; none when no
    /// chain of patches does.</summary>
    public Task GetPatchesShortestPath()
    {
        return Run("find the patches to apply", () =>
        {
            var path = new List<FunnyPatch>();
            var target = Settings.GameInfoVersion;
            if (LocalVersion != null && target != null && PatchesIndex != null)
            {
                // Breadth-first search from the local version: reachedBy maps each version to the
                // patch that first reached it, and null marks the start. Because the search is
                // breadth-first, the first patch found for each version lies on a shortest chain.
                var reachedBy = new Dictionary<Version, FunnyPatch> { { LocalVersion, null } };
                var queue = new Queue<Version>();
                queue.Enqueue(LocalVersion);
                // The search stops as soon as the target has been reached, or when no versions are
                // left to explore.
                while (queue.Count > 0 && !reachedBy.ContainsKey(target))
                {
                    var from = queue.Dequeue();
                    // Patches leading to versions already reached are skipped, so each version is
                    // queued once and cycles still end.
                    foreach (var patch in PatchesIndex.Patches.Where(p => p.From == from && !reachedBy.ContainsKey(p.To)))
                    {
                        reachedBy[patch.To] = patch;
                        queue.Enqueue(patch.To);
                    }
                }
                FunnyPatch step;
                // Walks back from the target. With patches 1.0→1.1, 1.1→1.2 and 1.0→1.2, local 1.0
                // and target 1.2, the first dequeue reaches both 1.1 and 1.2, so the path is the
                // single patch 1.0→1.2. An unreached target, or a target equal to the local
                // version (which maps to null), gives an empty path.
                for (var version = target; reachedBy.TryGetValue(version, out step) && step != null; version = step.From)
                {
                    path.Insert(0, step);
                }
            }
            // The list is assigned only when it is complete, so a reader never sees a half-built
            // path.
            PatchesPath = path;
        });
    }

    public void CleanTempWorkspace()
    {
        if (Directory.Exists(TempWorkspace))
        {
            // Everything in the folder is removed, including zips downloaded earlier.
            Directory.Delete(TempWorkspace, true);
        }
        Directory.CreateDirectory(TempWorkspace);
    }

    public void StartStep(LauncherStepType step)
    {
        var handler = StepStarted;
        if (handler != null)
        {
            handler(step);
        }
    }

    public void ReportProgress(string message, int item, int totalItems)
    {
        Progress.Message = message;
        Progress.CurrentItem = item;
        Progress.TotalItems = totalItems;
        ReportProgress();
    }

    public void ReportProgress()
    {
        // The same mutable object is passed each time, so a listener that keeps the figures must
        // copy them.
        progress.Report(Progress);
    }

    /// <summary>Called by the steps for each file they put in place.</summary>
    public void FileReplaced(string path)
    {
        lock (replacedFiles)
        {
            // Full paths let IsDirty compare folder prefixes.
            replacedFiles.Add(Path.GetFullPath(path));
        }
    }

    /// <summary>
    /// True when files were replaced inside the running program's own folder since the last call:
    /// those files, and loadDatas those of them inside its data folder.
    /// </summary>
    public bool IsDirty(out List<string> filesChanged, out List<string> loadDatas)
    {
        var dataFolder = Path.GetFullPath(ApplicationInfo.DataPath);
        // The program folder is the parent of the data folder: .../Launcher/Launcher_Data gives
        // .../Launcher. The separator added to each prefix keeps a sibling folder such as
        // .../LauncherX from matching.
        var programFolder = Path.GetDirectoryName(dataFolder);
        lock (replacedFiles)
        {
            // Distinct removes duplicates, since the same file can be replaced more than once.
            filesChanged = replacedFiles.Where(file => file.StartsWith(programFolder + Path.DirectorySeparatorChar)).Distinct().ToList();
            loadDatas = filesChanged.Where(file => file.StartsWith(dataFolder + Path.DirectorySeparatorChar)).ToList();
            // Clearing the list means each replacement is reported by one call only.
            replacedFiles.Clear();
        }
        return filesChanged.Count > 0;
    }

    public static string GetFileHash(string path)
    {
        using (var stream = File.OpenRead(path))
        {
            // Lower-case hex MD5, the same form as the hashes in the definitions.
            return Convert.ToHexStringLower(MD5.HashData(stream));
        }
    }

    private Task Load<T>(string url, Action<T> set) where T : IJsonSerializable
    {
        return Run("load " + url, () =>
        {
            using (var response = FunnyDownloaderHelper.GetResponse(FunnyDownloaderHelper.GetRequest(url, null, null)))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // The status is checked here because GetResponse returns error statuses as
                // responses instead of throwing.
                if ((int)response.StatusCode >= 400)
                {
                    throw new IOException(string.Format("{0} answered {1}", url, response.StatusCode));
                }
                set(serializer.Deserialize<T>(reader.ReadToEnd()));
            }
        });
    }

    private Task Run(string what, Action action)
    {
        return Task.Run(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The task does not fault; the error is only logged, and for a load the setter is
                // never called, so its property keeps its earlier value.
                Logger.Error(e, "Unable to " + what + ".");
            }
        });
    }
}

/// <summary>
/// A step of an update, run by FunnyUpdateRunner in the order registered.
/// </summary>
public interface IFunnyUpdateStep
{
    void Run();
}

public class FunnyUpdateRunner
{
    public readonly List<IFunnyUpdateStep> Steps = new List<IFunnyUpdateStep>();

    /// <summary>Raised after each step that ran through.</summary>
    public event EventHandler<IFunnyUpdateStep> PerformedStep;

    public void Run()
    {
        foreach (var step in Steps)
        {
            // A step that throws stops every later step, and PerformedStep is not raised for it.
            step.Run();
            var handler = PerformedStep;
            if (handler != null)
            {
                handler(this, step);
            }
        }
    }
}

/// <summary>
/// Writes the update's messages to the engine's log.
/// </summary>
public class FunnyLogger
{
    public void Debug(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    public void Error(Exception exception, string message)
    {
        // Only the exception's message is added to the log, not its stack trace.
        UnityEngine.Debug.LogError(exception == null ? message : message + " " + exception.Message);
    }
}
