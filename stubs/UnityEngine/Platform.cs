// Stand-in for the Unity player's services: Time, Input, Screen, Application, PlayerPrefs (a file in the data folder), Resources, Debug, JsonUtility, Random, SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public enum RuntimePlatform { Android, IPhonePlayer, OSXPlayer, WindowsPlayer, LinuxPlayer }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Input
    {
        static bool held, down, up;
        public static bool multiTouchEnabled = true;
        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only button 0 is ever reported, so buttons 1 and 2 are always false in this stub.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        // The start program's typed commands drive the mouse.
        public static void Press(float x, float y) { mousePosition = new Vector3(x, y, 0); held = down = true; }
        public static void Move(float x, float y) { mousePosition = new Vector3(x, y, 0); }
        public static void Release() { held = false; up = true; }

        internal static void EndFrame() { down = up = false; }
        internal static void Reset() { held = down = up = false; mousePosition = Vector3.zero; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable fields in this stub. Unity reports the real screen size and
        /// lets the game read it but not assign it.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA") ?? "./Data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>
        /// These values are fixed in this stub, and platform always reports Android. Unity takes
        /// them from the build settings and the device the game runs on.
        /// </summary>
        public static string version { get { return "1.0.0"; } }
        public static string productName { get { return "Music Ball"; } }
        public static string identifier { get { return "com.example.musicball"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage lang;
                string name = CultureInfo.CurrentUICulture.Parent.EnglishName;
                return Enum.TryParse(name, out lang) ? lang : SystemLanguage.English;
            }
        }

        /// <summary>
        /// The URL is only logged here. Unity actually opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit() { Engine.Quit(); }
    }

    public static class GUIUtility
    {
        static string buffer = string.Empty;

        public static string systemCopyBuffer
        {
            get { return buffer; }
            // The text is kept in memory and logged, and it never reaches the system clipboard as
            // it would in Unity.
            set { buffer = value; Debug.Log("Clipboard: " + value); }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }

        public static void LogException(Exception e)
        {
            Engine.exceptions.Add(e);
            Console.WriteLine("Exception: " + e);
        }
    }

    public static class PlayerPrefs
    {
        static JsonObject data;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static JsonObject Section(string name)
        {
            if (data == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                data = File.Exists(loadedFrom) ? JsonNode.Parse(File.ReadAllText(loadedFrom)).AsObject() : new JsonObject();
            }
            if (data[name] == null) data[name] = new JsonObject();
            return data[name].AsObject();
        }

        static void Set(string section, string key, JsonNode value)
        {
            foreach (string s in new[] { "int", "float", "string" }) Section(s).Remove(key);
            Section(section)[key] = value;
            // Every set writes the file at once here. Unity keeps changes in memory until Save is
            // called or the game quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) { JsonNode n = Section("int")[key]; return n == null ? defaultValue : n.GetValue<int>(); }
        public static float GetFloat(string key, float defaultValue = 0) { JsonNode n = Section("float")[key]; return n == null ? defaultValue : n.GetValue<float>(); }
        public static string GetString(string key, string defaultValue = "") { JsonNode n = Section("string")[key]; return n == null ? defaultValue : n.GetValue<string>(); }
        public static void SetInt(string key, int value) { Set("int", key, value); }
        public static void SetFloat(string key, float value) { Set("float", key, value); }
        public static void SetString(string key, string value) { Set("string", key, value); }
        public static bool HasKey(string key) { return Section("int")[key] != null || Section("float")[key] != null || Section("string")[key] != null; }

        public static void DeleteKey(string key)
        {
            foreach (string s in new[] { "int", "float", "string" }) Section(s).Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            data = new JsonObject();
            Save();
        }

        public static void Save()
        {
            Section("int");
            File.WriteAllText(loadedFrom, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void Reload() { data = null; }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public byte[] bytes { get; private set; }

        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
            text = System.Text.Encoding.UTF8.GetString(bytes);
        }
    }

    public static class Resources
    {
        // Prefab builders of the start program, by the name the game loads them with.
        public static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load<Object>(path); }

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (!cache.TryGetValue(path, out asset))
            {
                asset = Find(path, typeof(T));
                if (asset != null) cache[path] = asset;
            }
            return asset as T;
        }

        static Object Find(string path, Type type)
        {
            Func<GameObject> builder;
            if (type.IsAssignableFrom(typeof(GameObject)) && prefabs.TryGetValue(path, out builder))
            {
                GameObject prefab = Engine.BuildAsset(builder);
                prefab.name = Path.GetFileName(path);
                return prefab;
            }
            if (type == typeof(Material)) return new Material { name = Path.GetFileName(path) };
            string folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
            if (type.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
                {
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }

        internal static void Clear() { cache.Clear(); }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public fields and public properties but skips private fields.
        /// Unity's JsonUtility does the reverse for these cases: it writes public fields and
        /// [SerializeField] private fields, and never properties.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    public static class Random
    {
        static System.Random random = Create();

        static System.Random Create()
        {
            int seed;
            return int.TryParse(Environment.GetEnvironmentVariable("GAME_SEED"), out seed) ? new System.Random(seed) : new System.Random();
        }

        /// <summary>
        /// NextDouble never returns 1, so value and the float Range never reach their upper bound
        /// here. Unity includes that bound in both.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
        public static void InitState(int seed) { random = new System.Random(seed); }
        internal static void Reset() { random = Create(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        // Scene builders of the start program, by scene name.
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = Engine.sceneName }; }
    }
}

namespace UnityEngine.Networking
{
}
