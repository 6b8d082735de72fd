/*
 * Drives the update library without scenes. Prepare builds a FunnyUpdatingContext for a folder and
 * a server URL, loads it in the order the launcher scene uses and registers a repairer and an
 * updater, which Runner.Run then carries out while every started step is recorded. Other tests use
 * the chunked downloader, the request helper, the security updater and the patch path search
 * alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalviTor.Patch.Core.Client.Progresses;
using CalviTor.Patch.Utilities;
using Xunit;

public class UpdateTests : EngineTest, IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;
    private readonly List<LauncherStepType> steps = new List<LauncherStepType>();

    public UpdateTests(ServerFixture server)
    {
        this.server = server;
    }

    /// <summary>A context loaded as the launcher scene loads it before its steps run.</summary>
    private FunnyUpdatingContext Prepare(string root, string url = null)
    {
        var context = new FunnyUpdatingContext(new FunnyLauncherSettings { RootPath = root, RemoteUrl = url ?? server.Url }, new ProgressReporter());
        context.StepStarted += steps.Add;
        // Initialize and the local version check run before any remote load; each awaited group
        // starts only after the previous one has finished.
        context.Initialize();
        context.CheckLocalVersion();
        context.CleanTempWorkspace();
        Task.WaitAll(context.GetGameInfo());
        Task.WaitAll(context.GetBuildsIndex(), context.GetPatchesIndex());
        Task.WaitAll(context.GetLocalFiles(), context.GetBuildDefinition());
        // The path search reads the local version and the patches index, so it comes after all
        // loads.
        Task.WaitAll(context.GetPatchesShortestPath());
        // The repairer is registered first; for an empty folder only its steps start.
        context.RegisterUpdateStep(new FunnyRepairer(context));
        context.RegisterUpdateStep(new FunnyUpdater(context));
        return context;
    }

    private void AssertSameAsBuild(string version, string root, params string[] files)
    {
        foreach (var file in files)
            Assert.Equal(File.ReadAllText(server.Build(version, file)), File.ReadAllText(Path.Combine(root, file)));
        Assert.Equal(version, File.ReadAllText(Path.Combine(root, "version.txt")));
    }

    [Fact]
    public void RepairFillsAnEmptyFolderWithTheNewestBuild()
    {
        var root = Path.Combine(Install, "game");
        var context = Prepare(root);
        context.Runner.Run();

        AssertSameAsBuild("1.1", root, "game.sh", "Data/a.txt", "Data/big.bin");
        // Exactly these two steps in this order, so no updater step starts.
        Assert.Equal(new[] { LauncherStepType.GameRepairer, LauncherStepType.GameRepairerDownload }, steps);
        Assert.Equal(context.Progress.TotalBytes, context.Progress.ProcessedBytes);
    }

    [Fact]
    public void UpdatePatchesAnInstalledOlderBuild()
    {
        var root = Path.Combine(Install, "game");
        server.InstallBuild("1.0", root);
        var context = Prepare(root);
        // After Prepare the build definition is that of the installed 1.0, not of the newest
        // build.
        Assert.Equal(new Version(1, 0), context.BuildDefinition.Version);
        context.Runner.Run();

        AssertSameAsBuild("1.1", root, "game.sh", "Data/a.txt", "Data/big.bin");
        // old.txt is listed as deleted in the 1.0 to 1.1 patch, and updating removes it.
        Assert.False(File.Exists(Path.Combine(root, "old.txt")));
        Assert.Contains(LauncherStepType.GameUpdaterInstall, steps);
    }

    [Fact]
    public void PatcherUpdaterBringsTheSecurityFilesAndMarksThemDirtyOnce()
    {
        var root = Path.Combine(Install, "Launcher");
        var settings = new FunnyLauncherSettings { RootPath = root, RemoteUrl = server.Url };
        var context = new FunnyUpdatingContext(settings, new ProgressReporter());
        context.GetSecurityDefinition().Wait();
        // The remote file URL comes from the settings; the files land under RootPath, here the
        // folder that holds Launcher_Data.
        new FunnyPatcherUpdater(context, settings.GetRemoteSecurityFileUrl).Run();

        var file = Path.Combine(root, "Launcher_Data", "security.dat");
        Assert.Equal("secure", File.ReadAllText(file));
        Assert.True(context.IsDirty(out var filesChanged, out var loadDatas));
        Assert.Equal(new[] { file }, filesChanged);
        Assert.Equal(new[] { file }, loadDatas);
        // IsDirty reports the changed files once and then gives false, so reading it clears the
        // flag.
        Assert.False(context.IsDirty(out _, out _));
    }

    [Fact]
    public async Task DownloadHoldsWhilePausedAndStopsOnCancel()
    {
        var context = new FunnyUpdatingContext(new FunnyLauncherSettings(), new ProgressReporter());
        var downloader = new FunnyChunkedDownloader(context);
        var url = server.Url + "/Builds/1.1/Data/big.bin";
        // Paused before the download starts, so after 300 ms no file exists yet.
        downloader.Pause();
        var download = Task.Run(() => downloader.Download(url, Install));
        Thread.Sleep(300);
        Assert.False(File.Exists(Path.Combine(Install, "big.bin")));
        downloader.Resume();
        await download;
        // The file is saved in the given folder under the last part of the URL, at its full size
        // across six chunks.
        Assert.Equal(ServerFixture.BigSize, new FileInfo(Path.Combine(Install, "big.bin")).Length);
        downloader.DownloadSpeedMeter.Tick();
        Assert.True(downloader.DownloadSpeedMeter.DownloadSpeed > 0);

        downloader.Pause();
        download = Task.Run(() => downloader.Download(server.Url + "/Builds/1.1/game.sh", Install));
        // Cancel while paused makes the pending download throw OperationCanceledException and
        // leaves no file.
        downloader.Cancel();
        await Assert.ThrowsAsync<OperationCanceledException>(() => download);
        Assert.False(File.Exists(Path.Combine(Install, "game.sh")));
    }

    [Fact]
    public void DownloaderHelperGivesLengthAndStatus()
    {
        var request = FunnyDownloaderHelper.GetRequest(server.Url + "/Builds/1.1/Data/big.bin", null, null);
        var response = FunnyDownloaderHelper.GetResponse(request);
        Assert.Equal(((long)ServerFixture.BigSize, HttpStatusCode.OK), (response.ContentLength, response.StatusCode));
        request.Abort();
        // The first response's body is never read; the request is aborted before the response is
        // closed.
        response.Close();

        // The range 10 to 19 is inclusive: 19 - 10 + 1 = 10 bytes, with status 206.
        using (response = FunnyDownloaderHelper.GetResponse(FunnyDownloaderHelper.GetRequest(server.Url + "/Builds/1.1/Data/big.bin", 10, 19)))
            Assert.Equal((10L, HttpStatusCode.PartialContent), (response.ContentLength, response.StatusCode));
        // A missing file gives a response with status 404 instead of an exception from
        // GetResponse.
        using (response = FunnyDownloaderHelper.GetResponse(FunnyDownloaderHelper.GetRequest(server.Url + "/missing.txt", null, null)))
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public void ALoadFromADownServerIsLoggedAndLeavesItsValueUnset()
    {
        var context = Prepare(Path.Combine(Install, "game"), ServerFixture.DownUrl());
        // Prepare itself does not throw; each failed load leaves its value null, and running the
        // steps then throws.
        Assert.Null(context.GameInfo);
        Assert.Null(context.BuildsIndex);
        Assert.Throws<InvalidOperationException>(() => context.Runner.Run());
    }

    [Fact]
    public void ShortestPathTakesTheFewestPatches()
    {
        var root = Path.Combine(Install, "game");
        Directory.CreateDirectory(root);
        File.WriteAllText(Path.Combine(root, "version.txt"), "1.0");
        var settings = new FunnyLauncherSettings { RootPath = root, GameInfoVersion = new Version(1, 3) };
        var context = new FunnyUpdatingContext(settings, new ProgressReporter());
        context.CheckLocalVersion();
        FunnyPatch Patch(string from, string to) => new FunnyPatch { From = Version.Parse(from), To = Version.Parse(to) };
        context.PatchesIndex = new FunnyPatchesIndex { Patches = { Patch("1.0", "1.1"), Patch("1.1", "1.2"), Patch("1.2", "1.3"), Patch("1.1", "1.3"), Patch("0.9", "1.3") } };
        context.GetPatchesShortestPath().Wait();
        // From 1.0 to 1.3 the routes are 1.0-1.1-1.2-1.3 with three patches and 1.0-1.1-1.3 with
        // two; 0.9-1.3 does not start at the local version, so the two-patch route wins.
        Assert.Equal(new[] { "1.0-1.1", "1.1-1.3" }, context.PatchesPath.Select(p => p.From + "-" + p.To));
    }
}
