using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The scenes as the host builds them, against the update server stand-in; what the panel
/// shows is read from the printed output and the objects.</summary>
public class SceneTests : EngineTest, IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public SceneTests(ServerFixture server)
    {
        this.server = server;
        Console.SetOut(output);
    }

    public override void Dispose()
    {
        base.Dispose();
        Console.SetOut(console);
    }

    private void Load(int scene, string url = null)
    {
        // A null URL means the fixture's server; a down or slow server is passed in instead.
        Scenes.Register(url ?? server.Url);
        SceneManager.LoadScene(scene);
    }

    private static void WaitFor(string name, double seconds = 20) =>
        Assert.True(PlayerLoop.RunUntil(() => GameObject.Find(name), seconds), name + " not shown");

    private static string TextOf(string name) => GameObject.Find(name).GetComponent<Text>().text;

    private void InstallBuild(string version) => server.InstallBuild(version, Install);

    [Theory]
    [InlineData(null)]
    [InlineData("1.0")]
    public void UpdateBringsTheInstallToTheNewestBuildAndEndsOnPlay(string installed)
    {
        if (installed != null) InstallBuild(installed);
        Load(2);
        WaitFor("updateBtn");
        Assert.Equal("需要更新", TextOf("stepInfoText"));
        // The device id text shows a dash and the installed version, or 0 when there is no version
        // file.
        Assert.Equal(installed == null ? "-0" : "-1.0", TextOf("deviceIdText"));
        Assert.Equal(Color.red, GameObject.Find("deviceIdText").GetComponent<Text>().color);

        Scenes.Click("updateBtn");
        WaitFor("playBtn", 30);
        Assert.Equal("1.1", File.ReadAllText(Path.Combine(Install, "version.txt")));
        Assert.Equal(File.ReadAllText(server.Build("1.1", "Data/big.bin")), File.ReadAllText(Path.Combine(Install, "Data/big.bin")));
        // old.txt is only in build 1.0, so for the 1.0 install this checks that the update deletes
        // it.
        Assert.False(File.Exists(Path.Combine(Install, "old.txt")));
        Assert.Equal(("准备就绪", "100%", "-1.1"), (TextOf("stepInfoText"), TextOf("progressPercentageText"), TextOf("deviceIdText")));
        var log = Enumerable.Range(0, FunnyLauncherInfo.Instance.GetLauncherLogInfoCount()).Select(FunnyLauncherInfo.Instance.GetLauncherLogInfo);
        Assert.Contains("检查游戏远端版本", log);
        // An empty install downloads the files whole, while a 1.0 install takes the single patch
        // to 1.1.
        Assert.Contains(installed == null ? "Download big.bin" : "Install 1.0_1.1.zip", log);
        // The back-reference requires a printed line whose done and total sizes are equal.
        Assert.Matches(@"sizeProgressText: (\S+)/\1\n", output.ToString());
        Assert.Equal(0, FunnyLauncherInfo.Instance.GameDownloadState);
    }

    [Theory]
    [InlineData("1.1", true, 0, "playBtn")]
    [InlineData("1.1", true, 1, "updateBtn")]
    [InlineData("1.1", false, 0, "updateBtn")]
    [InlineData("1.0", true, 0, "updateBtn")]
    [InlineData("9.9", true, 0, "updateBtn")]
    [InlineData("not a version", true, 0, "updateBtn")]
    public void LaunchCheckOffersPlayOnlyForACompleteCurrentInstall(string version, bool executable, int downloadState, string offered)
    {
        InstallBuild("1.1");
        File.WriteAllText(Path.Combine(Install, "version.txt"), version);
        if (!executable) File.Delete(Path.Combine(Install, "game.sh"));
        FunnyLauncherInfo.Instance.TrySaveGameDownloadState(downloadState);
        Load(2);
        WaitFor(offered);
        Assert.Null(GameObject.Find(offered == "playBtn" ? "updateBtn" : "playBtn"));
    }

    [Fact]
    public void PlayStartsTheGameAndQuits()
    {
        InstallBuild("1.1");
        Load(2);
        WaitFor("playBtn");
        Scenes.Click("playBtn");
        Assert.True(Application.quitRequested);
        // The build's script writes started.txt into its working folder, so the file appearing in
        // Install shows the game was run from there.
        Assert.True(PlayerLoop.RunUntil(() => File.Exists(Path.Combine(Install, "started.txt")), 10));
    }

    [Fact]
    public void ServerDownShowsTheErrorAndTheCheckGoesOnOnceItAnswers()
    {
        var url = ServerFixture.DownUrl();
        Load(2, url);
        Assert.True(PlayerLoop.RunUntil(() => TextOf("stepInfoText") == "服务器不可用 : " + url, 10));
        // The new server listens on the same URL that was down, and the check is expected to reach
        // the update button without the scene being loaded again.
        using (var late = UpdateServer.Start(server.Content, url, 0))
            WaitFor("updateBtn");
    }

    [Fact]
    public void ADownloadPausesAndContinues()
    {
        // 400 ms per request keeps the download running long enough for pause to be clicked.
        using var slow = server.StartSlow(400);
        Load(2, slow.Urls.First());
        WaitFor("updateBtn");
        Scenes.Click("updateBtn");
        WaitFor("pauseBtn");
        Scenes.Click("pauseBtn");
        Assert.Null(GameObject.Find("pauseBtn"));
        PlayerLoop.RunUntil(() => false, 1.5);
        Assert.NotNull(GameObject.Find("continueBtn"));
        Assert.False(File.Exists(Path.Combine(Install, "version.txt")));
        Scenes.Click("continueBtn");
        WaitFor("playBtn", 30);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SecuritySceneBringsItsFilesThenLoadsTheLauncher(bool serverUp)
    {
        Load(1, serverUp ? server.Url : ServerFixture.DownUrl());
        WaitFor("FunnySausageLauncher");
        var file = Path.Combine(Install, "Launcher", "Launcher_Data", "security.dat");
        // Scene 1 moves on to the launcher either way; the security file arrives only when the
        // server answers.
        Assert.Equal(serverUp, File.Exists(file));
    }

    [Fact]
    public void LanguageListChangesTheLabelsAndKeepsTheChoice()
    {
        Load(2, ServerFixture.DownUrl());
        WaitFor("languageBtnLabel");
        Assert.Equal("语言", TextOf("languageBtnLabel"));
        Scenes.Click("languageBtn");
        PlayerLoop.RunFrame();
        // The current language's item is not clickable; clicking the clone and confirming switches
        // the labels to TW and saves type 1.
        Assert.False(GameObject.Find("languageItem").GetComponent<Button>().interactable);
        Scenes.Click("languageItem(Clone)");
        Scenes.Click("changeLanguageBtn");
        Assert.Equal("語言", TextOf("languageBtnLabel"));
        Assert.Null(GameObject.Find("languageInfo"));
        Assert.Contains("SausageMan_LanguageType=1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
    }
}
