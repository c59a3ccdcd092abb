// Stand-in for the Unity engine's runtime services: Application, Debug, JsonUtility, Resources,
// Screen, SceneManager and the script attributes. The persistent-data folder comes from the
// setting UNITY_PERSISTENT_DATA_PATH (tests give a temporary one); Debug writes to the console.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        static string dataPath;
        public static string persistentDataPath
        {
            get
            {
                dataPath ??= Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "persistent");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath is read-only; this stub lets it be set.
            set => dataPath = value;
        }
        /// <summary>As on a device build.</summary>
        public static bool isEditor => false;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string message, string stack, LogType type)
        {
            Engine.Report(type == LogType.Log ? message : type + ": " + message);
            logMessageReceived?.Invoke(message, stack, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Log);
        /// <summary>
        /// The context is ignored here; Unity uses it to link the console entry to that object in
        /// the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), "", LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception e) => Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
    }

    /// <summary>Maps JSON to public fields, as JsonUtility does.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        /// <summary>
        /// Newtonsoft also writes public properties and skips private fields marked SerializeField,
        /// whereas Unity's JsonUtility writes only public fields and SerializeField fields, not
        /// properties.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }

    /// <summary>Loads the project's resources from the Resources folder shipped beside the program.
    /// A prefab there is JSON: a name, components by type name with their field values, children.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            // Any type but GameObject gives null here, whereas Unity's Resources.Load also returns
            // other assets such as textures, audio clips or ScriptableObjects.
            if (typeof(T) != typeof(GameObject) || !File.Exists(file)) return null;
            return (T)(Object)Build(JObject.Parse(File.ReadAllText(file)), null);
        }

        static GameObject Build(JObject node, Transform parent)
        {
            var go = new GameObject((string)node["name"]).AsPrefab();
            go.transform.SetParent(parent, false);
            foreach (JObject c in node["components"] ?? new JArray())
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)c["type"])).First(t => t != null);
                var component = go.AddComponent(type);
                JsonConvert.PopulateObject(c.ToString(), component, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore });
            }
            foreach (JObject child in node["children"] ?? new JArray()) Build(child, go.transform);
            return go;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type;
        public RequireComponent(Type type) { m_Type = type; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public PhysicsScene GetPhysicsScene() => new PhysicsScene();
    }

    public static class SceneManager
    {
        /// <summary>The scene is replaced at the end of the frame, by the host's builder.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeSceneIndex };
    }
}
