// Stand-in for UnityEngine Time, Debug, Application, Screen, Resources, JsonUtility, Gizmos, attributes and SceneManager: not the real Unity engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Nothing here advances these clocks; they change only when set from outside, unlike
        /// Unity, which ticks them every frame.
        /// </summary>
        internal static double now, unscaledNow, fixedNow; internal static float dt, udt; internal static bool inFixed; internal static int frames;
        public static float time => (float)timeAsDouble;
        public static double timeAsDouble => inFixed ? fixedNow : now;
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledDeltaTime => udt;
        public static float unscaledTime => (float)unscaledNow;
        public static double fixedTimeAsDouble => fixedNow;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount => frames;
        internal static void Reset() { now = unscaledNow = fixedNow = 0; dt = udt = 0; inFixed = false; frames = 0; fixedDeltaTime = 0.02f; timeScale = 1f; maximumDeltaTime = 0.3333333f; }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error instead of the Unity console, and LogWarning ignores its
        /// context object.
        /// </summary>
        static void W(string kind, object m) => Console.Error.WriteLine(kind + m);
        public static void LogWarning(object message, Object context = null) => W("Warning: ", message);
        public static void LogError(object message) => W("Error: ", message);
        public static void LogException(Exception exception) => W("Exception: ", exception);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Gizmo calls draw nothing in this stub.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class Application
    {
        internal static string persistent = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EldaVel");
        public static string persistentDataPath => persistent;
        /// <summary>
        /// The version is fixed at "1.0" here, while Unity reports the project's version; isEditor
        /// is always false and isPlaying always true.
        /// </summary>
        public static string version => "1.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Quit only sets a flag on Host instead of closing the application.
        /// </summary>
        public static void Quit() => Host.quit = true;
        public static bool CanStreamedLevelBeLoaded(string levelName) => levelName != null && Host.scenes.ContainsKey(levelName);
    }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => $"{width} x {height}";
    }
    public static class Screen
    {
        /// <summary>
        /// The resolution list is fixed, while Unity reports the modes the monitor supports.
        /// </summary>
        static readonly (int, int)[] sizes = { (480, 270), (640, 360), (800, 600), (960, 540), (1024, 768), (1280, 720), (1280, 800), (1366, 768), (1440, 900), (1600, 900), (1680, 1050), (1920, 1080), (1920, 1200), (2560, 1080), (2560, 1440), (3440, 1440), (3840, 2160) };
        internal static int w = 1920, h = 1080; internal static bool full = true;
        public static int width => w;
        public static int height => h;
        public static bool fullScreen { get => full; set => full = value; }
        public static Resolution[] resolutions => sizes.Select(s => new Resolution { width = s.Item1, height = s.Item2 }).ToArray();
        /// <summary>
        /// SetResolution only stores the values here and changes no window.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; full = fullscreen; }
        internal static void Reset() { w = 1920; h = 1080; full = true; }
    }

    public static class Resources
    {
        // The host registers no assets, so every load is a missing asset.
        public static T Load<T>(string path) where T : Object => null;
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new()
        {
            IncludeFields = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };
        static bool Keep(FieldInfo f) => !f.IsStatic && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType)
            && (f.FieldType.IsValueType || f.FieldType == typeof(string) || f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) || f.FieldType.IsDefined(typeof(SerializableAttribute)));
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            var seen = new HashSet<string>();
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Keep(f) || !seen.Add(f.Name)) continue;
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    var ft = f.FieldType; Func<object> empty = ft == typeof(string) ? () => "" : ft.IsArray ? () => Array.CreateInstance(ft.GetElementType(), 0) : ft.IsValueType ? null : () => Activator.CreateInstance(ft, true);
                    p.Get = o => f.GetValue(o) ?? empty?.Invoke(); p.Set = (o, v) => f.SetValue(o, v);
                    info.Properties.Add(p);
                }
        }
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? new JsonSerializerOptions(options) { WriteIndented = true } : options);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonSerializer.Deserialize(json, type, options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { public int order { get; set; } }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class MinAttribute : PropertyAttribute { public readonly float min; public MinAttribute(float min) { this.min = min; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; } = RuntimeInitializeLoadType.AfterSceneLoad;
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            if (!Host.scenes.ContainsKey(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return; }
            Host.pending = sceneName;
        }
    }
}
