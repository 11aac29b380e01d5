// Stand-in host controls for the UnityEngine stand-in (members Unity lacks, used by the example and tests): not part of the real Unity engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
    internal interface IHostCopy { Object HostCopy(); }

    public static class Host
    {
        internal static readonly Dictionary<string, Action> scenes = new();
        internal static bool quit, initialized; internal static string current, pending;
        internal static Action InputUpdate, InputReset;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static bool QuitRequested => quit;
        public static string CurrentScene => current;
        public static string PersistentDataPath { get => Application.persistent; set => Application.persistent = value; }

        /// <summary>
        /// Unity's SceneManager.LoadScene loads a scene added to the build and logs an error for an
        /// unknown name; here a scene is only the action registered under that name, and an unknown
        /// name throws ArgumentException.
        /// </summary>
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException($"Scene '{name}' is not registered.");
            bool first = !initialized; initialized = true;
            if (first) Initializers(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            Loop.DestroyScene(false);
            current = name; pending = null;
            var list = new List<MonoBehaviour>(); Loop.deferred = list;
            try { build(); } finally { Loop.deferred = null; }
            Loop.RunDeferred(list);
            if (first) Initializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>
        /// Unity steps frames from its own player loop using measured time; here a frame runs only
        /// when this is called, and deltaTime is whatever the caller passes, 1/60 s by default.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frames++; Time.udt = deltaTime; Time.unscaledNow += deltaTime;
            Time.dt = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale; Time.now += Time.dt;
            InputUpdate?.Invoke();
            Time.inFixed = true;
            try { while (Time.fixedDeltaTime > 0 && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6) { Time.fixedNow += Time.fixedDeltaTime; Loop.Fixed(); } }
            finally { Time.inFixed = false; }
            Loop.Update(); Loop.Late(); Loop.FlushDestroys();
            if (pending != null) LoadScene(pending);
        }
        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        public static void Reset()
        {
            Loop.DestroyScene(true);
            scenes.Clear(); quit = false; initialized = false; current = pending = null;
            Time.Reset(); Screen.Reset(); AudioListener.volume = 1f;
            InputReset?.Invoke();
        }

        public static RuntimeAnimatorController AnimatorController(params string[] states) => new() { states = states.ToList() };
        public static AudioClip BlankClip(string name, float length = 1f) => new() { name = name, len = length };
        public static Sprite BlankSprite(string name, float pixelsPerUnit = 16f) => new() { name = name, rect = new Rect(0, 0, 16, 16), pivot = new Vector2(8, 8), ppu = pixelsPerUnit };
        public static IReadOnlyList<(AudioClip clip, float volume)> PlayedClips(AudioSource source) => source.played;

        static void Initializers(params RuntimeInitializeLoadType[] kinds)
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies().ToList();
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) foreach (var r in entry.GetReferencedAssemblies()) { try { if (!asms.Any(a => a.FullName == r.FullName)) asms.Add(Assembly.Load(r)); } catch { } }
            var methods = new List<(MethodInfo m, RuntimeInitializeLoadType k)>();
            foreach (var a in asms.Distinct())
            {
                var n = a.GetName().Name; if (a.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard") continue;
                Type[] types; try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types) foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    { var at = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(); if (at != null && m.GetParameters().Length == 0) methods.Add((m, at.loadType)); }
            }
            foreach (var k in kinds) foreach (var (m, _) in methods.Where(x => x.k == k)) m.Invoke(null, null);
        }
    }
}
