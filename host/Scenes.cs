using System;
using System.Linq;
using System.Reflection;
using CalviTor.Patch.Launcher.Scripts;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The two scenes of the launcher, built as the engine's scene files would hold them: the panel with
/// an object for each of its serialized fields (named after the field, without "Go"; each button
/// with a translated label), and an object holding the scene's settings, a Dispatcher and the
/// scene's script. Sprites are blank placeholders.
/// </summary>
public static class Scenes
{
    private static readonly string[] Hidden = { "playBtn", "updateBtn", "pauseBtn", "continueBtn", "repairBtn", "runningTip", "languageInfo", "logInfo", "logTextPrefab" };

    public static void Register(string serverUrl)
    {
        SceneManager.Register(1, () => Set(Build<FunnySausageSecurity>(serverUrl), "UpdaterPath", "Launcher"));
        SceneManager.Register(2, () => Build<FunnySausageLauncher>(serverUrl));
    }

    public static T Build<T>(string serverUrl) where T : FunnyLauncherBase
    {
        var panel = new GameObject("LauncherPanel").AddComponent<LauncherPanel>();
        foreach (var field in typeof(LauncherPanel).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
        {
            field.SetValue(panel, Make(field.FieldType, field.Name, panel.transform));
        }
        var go = new GameObject(typeof(T).Name);
        var data = go.AddComponent<FunnyLauncherData>();
        data.RemoteUrl = serverUrl;
        data.LaunchAnywayOnError = true;
        data.Dispatcher = go.AddComponent<Dispatcher>();
        data.GameExecutableName = "game.sh";
        data.LauncherExecutableName = "Launcher/launcher";
        return go.AddComponent<T>();
    }

    /// <summary>Clicks the active button of that name, as a user would.</summary>
    public static void Click(string name)
    {
        var go = GameObject.Find(name);
        var button = go ? go.GetComponent<Button>() : null;
        if (button && button.interactable) button.onClick.Invoke();
        else Console.WriteLine("No button to click: " + name);
    }

    /// <summary>Sets a serialized field, as a scene file does.</summary>
    public static T Set<T>(T component, string field, object value)
    {
        typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
        return component;
    }

    private static object Make(Type type, string field, Transform parent)
    {
        if (type == typeof(Sprite)) return new Sprite();
        var name = field.EndsWith("Go") ? field.Substring(0, field.Length - 2) : field;
        var go = new GameObject(name);
        go.transform.parent = parent;
        if (name.EndsWith("Btn"))
        {
            if (type == typeof(GameObject)) go.AddComponent<Button>();
            var label = new GameObject(name + "Label");
            label.transform.parent = go.transform;
            label.AddComponent<Text>();
            Set(label.AddComponent<LanguageTranslate>(), "languageKey", name);
        }
        if (name == "languageItem")
        {
            var item = go.AddComponent<LanguageItem>();
            Set(Set(item, "myButton", go.AddComponent<Button>()), "languageText", go.AddComponent<Text>());
        }
        if (type == typeof(EnhancedScrollerCellView))
        {
            go.AddComponent<Text>();
            type = typeof(LogTextPrefab);
        }
        if (Hidden.Contains(name)) go.SetActive(false);
        return type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : (object)go.AddComponent(type);
    }
}
