// Stand-in for Unity's runtime services: Time, Application, Screen, Debug, SceneManager, PlayerPrefs
// (a JSON file under persistentDataPath), JsonUtility (handed on to System.Text.Json) and Resources
// (files under Resources/ beside the game).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Assert is left out, so Warning, Log and Exception each sit one lower than in Unity, where
    /// Error is 0, Assert 1, Warning 2, Log 3 and Exception 4; casts between LogType and int
    /// differ.
    /// </summary>
    public enum LogType { Error, Warning, Log, Exception }

    public enum RuntimePlatform
    {
        OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum UserAuthorization { WebCam = 1 }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
            time += deltaTime;
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform => Engine.Platform;
        public static bool isEditor => platform == RuntimePlatform.LinuxEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string persistentDataPath { get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; } }
        public static void Quit() => Engine.RequestQuit();

        /// <summary>The stand-in grants every request at once.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation();
    }

    public static class Screen
    {
        public static int width => Engine.ScreenWidth;
        public static int height => Engine.ScreenHeight;
    }


    public static class Debug
    {
        private static string Text(object message) => message == null ? "Null" : message.ToString();
        public static void Log(object message) => Engine.Log(LogType.Log, Text(message));
        /// <summary>
        /// The context object is dropped here, while Unity uses it to link the console entry to
        /// that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Engine.Log(LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Engine.Log(LogType.Error, Text(message));
        public static void LogError(object message, Object context) => LogError(message);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// This stub draws nothing, while Unity draws the sphere's outline in the Scene view when
        /// this is called from OnDrawGizmos.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Kept in PlayerPrefs.json under persistentDataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Unload() { values = null; loadedFrom = null; }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, JsonElement>();
                    try
                    {
                        if (File.Exists(loadedFrom))
                            values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loadedFrom)) ?? values;
                    }
                    catch (Exception) { values = new Dictionary<string, JsonElement>(); }
                }
                return values;
            }
        }

        /// <summary>
        /// Each Set rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save() { if (values != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (e.TryGetInt32(out int i) ? i : (int)e.GetSingle()) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
    }

    /// <summary>Public fields only, as Unity's serializer; handed on to System.Text.Json.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Compact = MakeOptions(false), Pretty = MakeOptions(true);

        private static JsonSerializerOptions MakeOptions(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                // IncludeFields takes public fields only, so a private field marked SerializeField
                // is left out here, while Unity's JsonUtility writes and reads it.
                if (info.Kind != JsonTypeInfoKind.Object) return;
                for (int i = info.Properties.Count - 1; i >= 0; i--)
                    if (!(info.Properties[i].AttributeProvider is System.Reflection.FieldInfo)) info.Properties.RemoveAt(i);
            });
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = indented,
                TypeInfoResolver = resolver,
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            };
        }

        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Compact);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonSerializer.Deserialize(json, type, Compact); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    /// <summary>Loads files from Resources/ beside the game assembly; null when missing.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out Object hit) && hit) return hit;
            string dir = Path.Combine(Engine.ResourcesRoot, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            Object result = LoadFile(file, type);
            if (result != null) { result.name = Path.GetFileName(path); cache[key] = result; }
            return result;
        }

        private static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (typeof(TextAsset).IsAssignableFrom(type) || (type == typeof(Object) && (ext == ".txt" || ext == ".json" || ext == ".bytes")))
                return new TextAsset(File.ReadAllBytes(file));
            if (typeof(AudioClip).IsAssignableFrom(type) || (type == typeof(Object) && ext == ".wav"))
                return ext == ".wav" ? AudioClip.LoadWav(file) : null;
            if (typeof(Sprite).IsAssignableFrom(type) && ext == ".png")
            {
                // A whole-texture sprite, pivot in the centre, 100 pixels per unit: Unity's import defaults.
                StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                var texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBA32, false);
                texture.SetRgbaTopFirst(image.Data);
                return Sprite.Create(texture, new Rect(0f, 0f, image.Width, image.Height), new Vector2(0.5f, 0.5f), 100f);
            }
            if (typeof(Font).IsAssignableFrom(type) && ext == ".ttf")
                return new Font();
            return null;
        }

    }

    /// <summary>
    /// ScreenSpaceCamera is missing, so WorldSpace is 1 here but 2 in Unity.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal readonly int handle;
        private readonly string sceneName;
        internal Scene(int handle, string name) { this.handle = handle; sceneName = name; }
        public string name => sceneName;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void ClearHandlers() { sceneLoaded = null; }
        internal static void RaiseSceneLoaded(Scene scene)
        {
            if (sceneLoaded == null) return;
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
            {
                try { h(scene, LoadSceneMode.Single); }
                catch (Exception e) { Engine.ReportException(e); }
            }
        }

        public static Scene GetActiveScene() => Engine.SceneOf(Engine.ActiveSceneHandle);

        /// <summary>The load finishes at the end of the current frame.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
