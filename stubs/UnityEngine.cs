// Stand-in for the game engine (UnityEngine, UnityEngine.UI, UnityEngine.Events,
// UnityEngine.SceneManagement): only the members that the launcher's scripts call, and a small frame
// loop (PlayerLoop) in place of the engine's own. As the renderer's stand-in, a Text prints its new
// text and a GameObject prints when it is shown or hidden, as "name: value" on standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        /// <summary>Clones the object's GameObject with its children and components; references that
        /// point inside the original point inside the clone. Awake runs at once when it is active.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.parent = parent;
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is Object reference && map.TryGetValue(reference, out var inClone))
                            field.SetValue(component, inClone);
                        else if (value is UnityEventBase)
                            field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    }
                }
                if (component is MonoBehaviour behaviour)
                    behaviour.ResetLifecycle();
            }
            clone.Wake();
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { active = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var component in source.components.Skip(1))
            {
                // Fields that are not engine objects or events are shared with the original, so a
                // list field is one list for both, unlike Unity, which gives the clone its own
                // copy of serialized fields.
                var copy = (Component)component.MemberwiseClone();
                copy.gameObject = go;
                go.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.parent = go.transform;
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            lock (all) all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Console.WriteLine($"{name}: {(value ? "shown" : "hidden")}");
            // Only Awake is sent, unlike Unity, which also sends OnEnable on showing and OnDisable
            // on hiding.
            if (value) Wake();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Awake does not run here, unlike Unity, which runs it at once on an active object; here
        /// it waits for the next frame's Wake.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>The first live, active object of that name.</summary>
        public static GameObject Find(string name) => Live().FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        internal static List<GameObject> Live()
        {
            lock (all) return all.Where(go => go).ToList();
        }

        /// <summary>Runs Awake on the behaviours of this object and its children that are active and
        /// not awake yet, as the engine does when an object first becomes active.</summary>
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var behaviour in components.OfType<MonoBehaviour>()) behaviour.Wake();
            foreach (var child in transform.children.ToList()) child.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing enabled only stops Update and Start from being sent, unlike Unity, which also
        /// calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private List<(string method, float time)> invokes = new List<(string, float)>();
        internal bool awake, started;

        /// <summary>Calls the named method after the given seconds of frames.</summary>
        public void Invoke(string methodName, float time)
        {
            lock (invokes) invokes.Add((methodName, time));
        }

        internal void ResetLifecycle()
        {
            awake = started = false;
            invokes = new List<(string, float)>();
        }

        internal void Wake()
        {
            if (awake) return;
            awake = true;
            Send("Awake");
        }

        internal void RunInvokes(float deltaTime)
        {
            List<string> due;
            lock (invokes)
            {
                if (invokes.Count == 0) return;
                invokes = invokes.Select(i => (i.method, i.time - deltaTime)).ToList();
                due = invokes.Where(i => i.time <= 0).Select(i => i.method).ToList();
                invokes.RemoveAll(i => i.time <= 0);
            }
            due.ForEach(Send);
        }

        /// <summary>Calls the engine message of that name, private or inherited, as the engine does;
        /// an exception is logged and the frame goes on.</summary>
        internal void Send(string message)
        {
            MethodInfo method;
            lock (methods)
            {
                var key = (GetType(), message);
                if (!methods.TryGetValue(key, out method))
                {
                    for (var type = GetType(); method == null && type != null; type = type.BaseType)
                        method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                    methods[key] = method;
                }
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{name}.{message}: {e.InnerException}");
            }
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public Vector3 localEulerAngles { get; set; }
    }

    /// <summary>The engine's player loop: Awake, Start and Update on active objects, Invoke timers,
    /// and the scene that LoadScene asked for swapped in at the start of a frame.</summary>
    public static class PlayerLoop
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        public static void RunFrame()
        {
            SceneManagement.SceneManager.SwapScene();
            var now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame);
            lastFrame = now;
            Active().ForEach(b => b.Wake());
            foreach (var behaviour in Active().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            Active().ForEach(b => b.Send("Update"));
            Active().ForEach(b => b.RunInvokes(Time.deltaTime));
        }

        /// <summary>Runs frames until done() holds or the seconds pass; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> done, double seconds)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end)
            {
                RunFrame();
                if (done()) return true;
                System.Threading.Thread.Sleep(10);
            }
            return false;
        }

        private static List<MonoBehaviour> Active() => GameObject.Live().Where(go => go.activeInHierarchy)
            .SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b && b.enabled).ToList();

        internal static void Unload()
        {
            foreach (var go in GameObject.Live())
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.awake))
                {
                    if (go.activeInHierarchy) behaviour.Send("OnDisable");
                    behaviour.Send("OnDestroy");
                }
            }
            lock (GameObject.all)
            {
                GameObject.all.ForEach(go => go.components.ForEach(c => c.destroyed = true));
                GameObject.all.ForEach(go => go.destroyed = true);
                GameObject.all.Clear();
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color red => new Color(1, 0, 0);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>The display: its resolution is set by the host; SetResolution sizes the window.</summary>
    public static class Screen
    {
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };
        /// <summary>
        /// Width and height stay 0 until SetResolution, unlike Unity, where they give the window's
        /// size.
        /// </summary>
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; private set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Comes from the entry assembly's version, unlike Unity, which gives the version set in
        /// the player settings.
        /// </summary>
        public static string version => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "";
        /// <summary>Set by the host: the program's data folder.</summary>
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Launcher");
        /// <summary>Set by Quit; the host's frame loop ends on it.</summary>
        public static bool quitRequested;

        public static void Quit() => quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>Kept as "key=value" lines in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static Dictionary<string, int> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, int> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate) return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (gate) Values[key] = value;
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            lock (gate) File.WriteAllLines(FilePath, Values.Select(p => $"{p.Key}={p.Value}"));
        }
    }

    /// <summary>Reads the files of the Resources folder beside the program.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            // Only text comes back: any other T, such as Sprite, gives null, unlike Unity, which
            // loads those assets too.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Sprite : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.ToList().ForEach(call => call());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => calls.ToList().ForEach(call => call(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        /// <summary>
        /// Starts black, unlike Unity, where a Graphic's color starts white.
        /// </summary>
        public Color color = Color.black;
    }

    public class Text : Graphic
    {
        private string _text = "";

        public string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                Console.WriteLine($"{gameObject.name}: {value}");
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        /// <summary>
        /// Empty here, unlike Unity, which sizes the image to its sprite.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// Slider.value is a plain field with no clamping to a range and no change event, unlike
        /// Unity's property, which clamps the value and fires onValueChanged.
        /// </summary>
        public float value;
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Scrollbar.value is a plain field with no clamping to 0–1 and no change event, unlike
        /// Unity's property, which clamps and fires onValueChanged.
        /// </summary>
        public float value;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static int? requested;

        /// <summary>The engine's build settings: the host registers what builds each scene.</summary>
        public static void Register(int sceneBuildIndex, Action build) => scenes[sceneBuildIndex] = build;

        /// <summary>The current scene is unloaded and this one built at the start of the next frame;
        /// an index with nothing registered leaves an empty scene.</summary>
        public static void LoadScene(int sceneBuildIndex) => requested = sceneBuildIndex;

        internal static void SwapScene()
        {
            if (requested is not int index) return;
            requested = null;
            PlayerLoop.Unload();
            // An index that is not registered still unloads the scene, unlike Unity, which logs an
            // error and keeps the current scene.
            if (scenes.TryGetValue(index, out var build)) build();
        }
    }
}
