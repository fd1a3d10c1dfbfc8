// Stand-in for Unity: the player loop (Awake at AddComponent, then Update and OnGUI each frame,
// destruction and scene loads at the end of the frame), boot, time, input, scenes, preferences,
// the log and the GUI. Engine is the stand-in's own host class, which the player program drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float Step = 1f / 60f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _heldBefore = new HashSet<KeyCode>();
        static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();
        static int _pendingScene = -1;

        /// <summary>The lines that GUILayout drew on the last frame: the stand-in of the screen.</summary>
        public static readonly List<string> Screen = new List<string>();

        /// <summary>
        /// Starts the game as a fresh program would: no objects, no scene handlers, preferences
        /// read again; then the [RuntimeInitializeOnLoadMethod] methods around loading scene 0.
        /// </summary>
        public static void Boot(Assembly game)
        {
            foreach (var go in Objects.ToList()) DestroyNow(go);
            DestroyQueue.Clear();
            _held.Clear();
            _heldBefore.Clear();
            Screen.Clear();
            _pendingScene = -1;
            Time.timeScale = 1f;
            PlayerPrefs.values = null;
            SceneManager.Reset();
            var inits = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => new { m, a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.a != null).ToList();
            foreach (var x in inits.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) x.m.Invoke(null, null);
            SceneManager.Load(0);
            foreach (var x in inits.Where(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) x.m.Invoke(null, null);
        }

        /// <summary>Holds the keys for that many seconds of frames (at least one), then releases them.</summary>
        public static void Run(float seconds, params KeyCode[] keys)
        {
            var frames = Math.Max(1, (int)Math.Round(seconds / Step));
            for (var i = 0; i < frames; i++) Frame(keys);
            _held.Clear();
            _heldBefore.Clear();
        }

        static void Frame(KeyCode[] keys)
        {
            _heldBefore.Clear();
            _heldBefore.UnionWith(_held);
            _held.Clear();
            _held.UnionWith(keys);
            Time.unscaledDeltaTime = Step;
            Time.deltaTime = Step * Time.timeScale;

            // Only Update and OnGUI are sent, once each per frame; Unity also sends Start,
            // FixedUpdate and LateUpdate, and can call OnGUI several times a frame.
            var live = Objects.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (var c in live) if (!c.destroyed) Call(c, "Update");
            Screen.Clear();
            foreach (var c in live) if (!c.destroyed) Call(c, "OnGUI");

            foreach (var o in DestroyQueue.ToList()) DestroyNow(o);
            DestroyQueue.Clear();
            if (_pendingScene >= 0)
            {
                var index = _pendingScene;
                _pendingScene = -1;
                foreach (var go in Objects.ToList()) DestroyNow(go);
                SceneManager.Load(index);
            }
        }

        internal static void RequestLoad(int index) { _pendingScene = index; }

        internal static bool Held(KeyCode key) { return _held.Contains(key); }

        internal static bool Pressed(KeyCode key) { return _held.Contains(key) && !_heldBefore.Contains(key); }

        /// <summary>Unity calls the private message methods by name; so does the stand-in.</summary>
        internal static void Call(Component c, string message)
        {
            var key = c.GetType().FullName + "." + message;
            MethodInfo m;
            if (!_messages.TryGetValue(key, out m))
                _messages[key] = m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null) m.Invoke(c, null);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go == null)
            {
                o.destroyed = true;
                return;
            }
            foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
            go.transform.SetParent(null, false);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            Objects.Remove(go);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        /// <summary>
        /// Set each frame to a fixed 1/60 s step times timeScale, unlike Unity's read-only
        /// deltaTime, which is measured from real frame time.
        /// </summary>
        public static float deltaTime;
        public static float unscaledDeltaTime;
    }

    public enum KeyCode { None, W, A, S, D, E, R, Space, Return, Alpha1, Alpha2, Alpha3 }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return Engine.Held(key); }

        /// <summary>True only on the first frame that the key is held.</summary>
        public static bool GetKeyDown(KeyCode key) { return Engine.Pressed(key); }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public readonly RuntimeInitializeLoadType loadType;

        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, where Unity writes to its console and player log.
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Adds the text to Engine.Screen instead of drawing it; Unity lays out and draws a label.
        /// </summary>
        public static void Label(string text) { Engine.Screen.Add(text); }
    }

    /// <summary>Kept in a plain text file (PLAYERPREFS_FILE, else playerprefs.txt), one "key=value" a line.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values;

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt"; }
        }

        static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var eq = line.LastIndexOf('=');
                        int v;
                        if (eq > 0 && int.TryParse(line.Substring(eq + 1), out v)) values[line.Substring(0, eq)] = v;
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }

        /// <summary>
        /// The file is written only here; by default Unity also writes preferences when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static int _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { buildIndex = _active }; }

        /// <summary>At the end of the frame every object goes, then the scene loads again.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoad(sceneBuildIndex); }

        internal static void Reset() { sceneLoaded = null; }

        /// <summary>
        /// No objects are built from a scene here: loading only sets the active index and raises
        /// sceneLoaded.
        /// </summary>
        internal static void Load(int index)
        {
            _active = index;
            if (sceneLoaded != null) sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
