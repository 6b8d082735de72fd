/*
 * Tests single launcher components and the language table inside the engine imitation: each test
 * builds its GameObjects, writes their private fields through Set, runs frames with
 * PlayerLoop.RunFrame and then checks texts, colors, angles or screen state. EngineTest, the
 * shared base, resets the static state these tests touch, which is why parallel runs are turned
 * off for the assembly.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts in an empty scene, with its own saved data, the language at CH and an
/// empty install folder; the program's data folder is Install/Launcher/Launcher_Data.</summary>
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// One folder per process, shared by every test in it, so each constructor must empty it again.
    /// </summary>
    protected static readonly string Install = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Environment.ProcessId, "install");

    protected EngineTest()
    {
        if (Directory.Exists(Install)) Directory.Delete(Install, true);
        Directory.CreateDirectory(Install);
        Application.dataPath = Path.Combine(Install, "Launcher", "Launcher_Data");
        // A new folder for each test, so saved preferences such as the chosen language start
        // empty; PlayerPrefs.txt is written inside it.
        Application.persistentDataPath = Directory.CreateTempSubdirectory("launcher-prefs").FullName;
        Application.quitRequested = false;
        Language.CurrentLanguage = LanguageType.CH;
        LanguageConfig.Reset();
        SceneManager.LoadScene(0);
        PlayerLoop.RunFrame();
    }

    public virtual void Dispose()
    {
        SceneManager.LoadScene(0);
        PlayerLoop.RunFrame();
        Directory.Delete(Application.persistentDataPath, true);
    }

    /// <summary>
    /// Returns the component again, so two fields can be set in one nested call.
    /// </summary>
    protected static T Set<T>(T component, string field, object value) => Scenes.Set(component, field, value);
}

public class ComponentTests : EngineTest
{
    [Fact]
    public void LanguageChangeIsSavedAndReloadsTheTable()
    {
        // The test starts in CH; a key missing from the table gives an empty string, not null.
        Assert.Equal("检查网络", Language.Get("CheckNetwork"));
        Assert.Equal("", Language.Get("NoSuchKey"));

        // A real change returns true with error 0 and saves the language as type 1; asking for the
        // current language again returns false with error 1.
        Assert.True(Language.ChangeLanguage(LanguageType.TW, out var error));
        Assert.Equal(0, error);
        Assert.Equal("檢查網路", Language.Get("CheckNetwork"));
        Assert.Contains("SausageMan_LanguageType=1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
        Assert.False(Language.ChangeLanguage(LanguageType.TW, out error));
        Assert.Equal(1, error);

        Language.ChangeLanguage(LanguageType.MN, out error);
        Assert.Equal("檢查網路", Language.Get("CheckNetwork"));
    }

    [Fact]
    public void LanguageTranslateFollowsAChange()
    {
        var go = new GameObject("label");
        var text = go.AddComponent<Text>();
        Set(go.AddComponent<LanguageTranslate>(), "languageKey", "playBtn");
        // The label is filled after one frame; the later change updates it at once, with no frame
        // in between.
        PlayerLoop.RunFrame();
        Assert.Equal("开始游戏", text.text);

        Language.ChangeLanguage(LanguageType.TW, out _);
        Assert.Equal("開始遊戲", text.text);
    }

    [Fact]
    public void LanguageItemMarksTheCurrentLanguageAndReportsAClick()
    {
        var go = new GameObject("item");
        var button = go.AddComponent<Button>();
        var text = go.AddComponent<Text>();
        var item = Set(Set(go.AddComponent<LanguageItem>(), "myButton", button), "languageText", text);
        LanguageType? chosen = null;
        item.Init(LanguageTypeConfig.Get("TW"), type => chosen = type);
        Assert.Equal("繁體中文", text.text);

        // The item of the current language is disabled and white, while the item for another
        // language is enabled and black.
        item.ResetButtonState(LanguageType.TW);
        Assert.False(button.interactable);
        Assert.Equal(Color.white, text.color);
        item.ResetButtonState(LanguageType.CH);
        Assert.True(button.interactable);
        Assert.Equal(Color.black, text.color);

        button.onClick.Invoke();
        Assert.Equal(LanguageType.TW, chosen);
    }

    [Theory]
    [InlineData(350f, 20f, 10f)]
    [InlineData(-350f, -20f, -10f)]
    public void IconRotateWrapsPast360(float start, float step, float expected)
    {
        var go = new GameObject("icon");
        go.transform.localEulerAngles = new Vector3(0, 0, start);
        Set(go.AddComponent<IconRotate>(), "rotate", step);
        PlayerLoop.RunFrame();
        // The angle wraps by 360 and keeps its sign: 350 + 20 = 370 gives 10, and -350 - 20 = -370
        // gives -10.
        Assert.Equal(expected, go.transform.localEulerAngles.z);
    }

    [Fact]
    public void SetScreenResolutionWindowsOnlyADifferentSize()
    {
        Screen.currentResolution = new Resolution { width = 1280, height = 720 };
        Screen.SetResolution(1, 1, FullScreenMode.FullScreenWindow);
        var same = new GameObject("same").AddComponent<SetScreenResolution>();
        Set(Set(same, "defultWidth", 1280), "defultHeight", 720);
        // A component asking for the size of the current resolution leaves the full-screen mode
        // alone.
        PlayerLoop.RunFrame();
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);

        var other = new GameObject("other").AddComponent<SetScreenResolution>();
        Set(Set(other, "defultWidth", 1024), "defultHeight", 768);
        // A different size switches the window to that size and to Windowed mode.
        PlayerLoop.RunFrame();
        Assert.Equal((1024, 768, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
    }
}
