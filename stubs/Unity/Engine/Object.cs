// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and the player loop: not the real Unity engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        internal static readonly List<Object> live = new();
        internal int id = ++nextId; internal bool destroyed; string objName;
        public Object() { live.Add(this); }
        public string name { get => this is Component c && c.go is not null ? c.go.name : objName ?? ""; set { if (this is Component c && c.go is not null) c.go.name = value; else objName = value; } }
        internal static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) { bool la = Alive(a), lb = Alive(b); return !la && !lb || la && lb && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o is null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

        public static void Destroy(Object obj) => Loop.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Loop.Destroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object => (T)Loop.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Loop.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Loop.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Loop.Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Loop.Clone(original, parent, true, (position, rotation));

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
        {
            var r = live.OfType<T>().Where(o => !o.destroyed && Loop.Findable(o, inactive == FindObjectsInactive.Include));
            return sortMode == FindObjectsSortMode.InstanceID ? r.OrderBy(o => o.id).ToArray() : r.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool self = true;
        public Transform transform { get; private set; }
        /// <summary>
        /// The setter accepts any integer here, whereas Unity rejects a layer outside 0 to 31 with
        /// an error and keeps the old value.
        /// </summary>
        public int layer { get; set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name; transform = new Transform(); Attach(transform);
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect) { this.name = name; transform = rect ? new RectTransform() : new Transform(); Attach(transform); }
        internal void Attach(Component c) { c.gameObject = this; components.Add(c); }
        internal void SwapTransform(Transform t)
        {
            var old = transform; components[components.IndexOf(old)] = t; t.gameObject = this; transform = t; live.Remove(old);
            if (old.parentT != null) { t.parentT = old.parentT; var l = old.parentT.children; l[l.IndexOf(old)] = t; }
            t.CopyFrom(old); old.destroyed = true;
            foreach (var c in old.children) { c.parentT = t; t.children.Add(c); }
        }
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy; self = value;
            if (was != activeInHierarchy) Loop.ActivationChanged(this, !was);
        }
        public Component AddComponent(Type type) => Loop.Add(this, type);
        public T AddComponent<T>() where T : Component => (T)Loop.Add(this, typeof(T));
        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go?.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) { var r = GetComponentsInChildren<T>(includeInactive); return r.Length > 0 ? r[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>(); void Walk(Transform t) { list.AddRange(t.go.GetComponents<T>()); foreach (var c in t.children) if (includeInactive || c.go.self) Walk(c); }
            Walk(transform); return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parentT) if (includeInactive || t == transform || t.go.activeInHierarchy) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        public bool enabled { get => on; set { if (on == value) return; on = value; Loop.EnabledChanged(this); } }
        public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableState;
        internal int order; internal Loop.Messages msg;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) { var s = (ScriptableObject)Activator.CreateInstance(type, true); s.name = ""; Loop.Call(s, "Awake"); Loop.Call(s, "OnEnable"); return s; }
    }

    internal static class Loop
    {
        internal sealed class Messages { public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy; public int order; }
        static readonly Dictionary<Type, Messages> cache = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<(Object obj, float at)> pendingDestroy = new();
        internal static List<MonoBehaviour> deferred; // non-null while a scene builds
        static bool dirty; static MonoBehaviour[] snapshot = Array.Empty<MonoBehaviour>();

        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
        internal static Messages For(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            m = new Messages { order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0 };
            foreach (var f in typeof(Messages).GetFields().Where(f => f.FieldType == typeof(MethodInfo))) f.SetValue(m, Find(t, f.Name));
            return cache[t] = m;
        }
        internal static void Call(Object o, string name) { var m = Find(o.GetType(), name); if (m != null) Invoke(m, o); }
        static void Invoke(MethodInfo m, Object o)
        {
            if (m == null || o.destroyed) return;
            try { m.Invoke(o, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Component Add(GameObject go, Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                if (type == typeof(RectTransform) && go.transform is not RectTransform) go.SwapTransform(new RectTransform());
                return go.transform;
            }
            // A second instance of a DisallowMultipleComponent type just gives null with no
            // message, whereas Unity also logs an error saying the component is already added.
            if (type.GetCustomAttribute<DisallowMultipleComponent>(true) != null && go.GetComponent(type)) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && !go.GetComponent(req)) Add(go, req);
            var c = (Component)Activator.CreateInstance(type, true);
            go.Attach(c);
            if (c is MonoBehaviour mb) Register(mb);
            if (go.activeInHierarchy && c is MonoBehaviour b) { if (deferred != null) deferred.Add(b); else Wake(b); }
            return c;
        }
        static void Register(MonoBehaviour mb) { mb.msg = For(mb.GetType()); mb.order = mb.msg.order; behaviours.Add(mb); dirty = true; }
        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Invoke(b.msg.Awake, b); }
            if (b.isActiveAndEnabled && !b.enableState) { b.enableState = true; Invoke(b.msg.OnEnable, b); }
        }
        internal static void RunDeferred(List<MonoBehaviour> list)
        {
            foreach (var b in list.OrderBy(b => b.order).ThenBy(b => b.id).ToList())
                if (!b.destroyed && b.go.activeInHierarchy) Wake(b);
        }

        static IEnumerable<GameObject> Subtree(GameObject go) { yield return go; foreach (var c in go.transform.children.ToList()) foreach (var g in Subtree(c.go)) yield return g; }
        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            foreach (var go in Subtree(root).ToList())
            {
                if (go.destroyed || go != root && !go.self) continue;
                if (go != root && go.activeInHierarchy != nowActive) continue;
                foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (b.destroyed) continue;
                    if (nowActive) { if (deferred != null) deferred.Add(b); else Wake(b); }
                    else if (b.enableState) { b.enableState = false; Invoke(b.msg.OnDisable, b); }
                }
            }
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b is not MonoBehaviour mb || mb.destroyed || mb.go == null || !mb.go.activeInHierarchy) return;
            if (mb.on && !mb.enableState) { if (deferred != null) deferred.Add(mb); else Wake(mb); }
            else if (!mb.on && mb.enableState) { mb.enableState = false; Invoke(mb.msg.OnDisable, mb); }
        }

        internal static bool Findable(Object o, bool inactive) => o switch
        {
            GameObject g => inactive || g.activeInHierarchy,
            Component c => c.go != null && !c.go.destroyed && (inactive || c.go.activeInHierarchy),
            _ => true,
        };

        static MonoBehaviour[] Snapshot()
        {
            if (dirty) { behaviours.RemoveAll(b => b.destroyed); snapshot = behaviours.OrderBy(b => b.order).ThenBy(b => b.id).ToArray(); dirty = false; }
            return snapshot;
        }
        internal static void RunStarts()
        {
            foreach (var b in Snapshot()) if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Invoke(b.msg.Start, b); }
        }
        static void Pass(Func<Messages, MethodInfo> pick)
        {
            RunStarts();
            foreach (var b in Snapshot()) { var m = pick(b.msg); if (m != null && b.started && b.isActiveAndEnabled) Invoke(m, b); }
        }
        internal static void Fixed() => Pass(m => m.FixedUpdate);
        internal static void Update() => Pass(m => m.Update);
        internal static void Late() { Pass(m => m.LateUpdate); foreach (var trail in Object.FindObjectsByType<TrailRenderer>(FindObjectsSortMode.None)) trail.Sample(); }

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            pendingDestroy.Add((obj, Time.time + t));
        }
        internal static void FlushDestroys()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                var all = Subtree(go).ToList();
                foreach (var g in all) foreach (var b in g.components.OfType<MonoBehaviour>()) if (b.enableState && !b.destroyed) { b.enableState = false; Invoke(b.msg.OnDisable, b); }
                foreach (var g in all) foreach (var b in g.components.OfType<MonoBehaviour>()) if (b.awoken && !b.destroyed) Invoke(b.msg.OnDestroy, b);
                go.transform.DetachFromParent();
                foreach (var g in all) { foreach (var c in g.components) Kill(c); Kill(g); }
                dirty = true;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.enableState) { b.enableState = false; Invoke(b.msg.OnDisable, b); }
                    if (b.awoken) Invoke(b.msg.OnDestroy, b);
                    dirty = true;
                }
                c.go?.components.Remove(c); Kill(c);
            }
            else { if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); } Kill(obj); }
        }
        static void Kill(Object o) { Object.live.Remove(o); o.destroyed = true; }

        internal static void DestroyScene(bool all)
        {
            if (all) pendingDestroy.Clear();
            foreach (var go in Object.live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            if (all) { foreach (var o in Object.live.ToList()) Kill(o); behaviours.Clear(); dirty = true; }
        }

        // Instantiate: clone an object, remapping references inside the copied hierarchy.
        internal static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 p, Quaternion r)? at)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is IHostCopy hc) return hc.HostCopy();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, null); copy.name = so.name + "(Clone)"; Call(copy, "Awake"); Call(copy, "OnEnable"); return copy;
            }
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) throw new ArgumentException("Cannot instantiate " + original.GetType());
            var map = new Dictionary<Object, Object>(RefEq.Instance);
            var pairs = new List<(Component s, Component d)>();
            GameObject Build(GameObject s, Transform p)
            {
                var d = new GameObject(s.name, s.transform is RectTransform) { layer = s.layer }; d.self = s.self;
                map[s] = d; map[s.transform] = d.transform; pairs.Add((s.transform, d.transform));
                if (p != null) d.transform.AttachTo(p);
                foreach (var c in s.components)
                {
                    if (c is Transform || c.destroyed) continue;
                    var n = (Component)Activator.CreateInstance(c.GetType(), true); d.Attach(n); if (n is Behaviour nb) nb.on = ((Behaviour)c).on; map[c] = n; pairs.Add((c, n));
                    if (n is MonoBehaviour mb) Register(mb);
                }
                foreach (var ch in s.transform.children) Build(ch.go, d.transform);
                return d;
            }
            var root = Build(srcGo, null);
            root.name = srcGo.name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            var rt = root.transform; var st = srcGo.transform;
            if (parent != null && !worldStays) rt.SetParent(parent, false);
            else { rt.rotation = st.rotation; rt.position = st.position; if (parent != null) rt.SetParent(parent, true); }
            if (at.HasValue) rt.SetPositionAndRotation(at.Value.p, at.Value.r);
            foreach (var (_, d) in pairs) if (d is MonoBehaviour mb && !mb.destroyed && d.go.activeInHierarchy) { if (deferred != null) deferred.Add(mb); else Wake(mb); }
            return original is GameObject ? root : map[original];
        }
        sealed class RefEq : IEqualityComparer<Object> { public static readonly RefEq Instance = new(); public bool Equals(Object a, Object b) => object.ReferenceEquals(a, b); public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }

        static readonly HashSet<string> skip = new() { "id", "destroyed", "objName", "go", "on", "awoken", "started", "enableState", "order", "msg", "parentT", "children", "<gameObject>k__BackingField" };
        static bool Engine(Type t) => t.Assembly == typeof(Object).Assembly;
        static bool Serialized(FieldInfo f, bool engine)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsStatic || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engine) return !skip.Contains(f.Name);
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.FieldType.IsInterface;
        }
        internal static void CopyFields(object s, object d, Dictionary<Object, Object> map)
        {
            for (var t = s.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, Engine(t))) f.SetValue(d, Remap(f.GetValue(s), map, 0));
        }
        static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out var n) ? n : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 8) return v;
            if (v is Array a)
            {
                var et = t.GetElementType(); if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return a.Clone();
                var c = Array.CreateInstance(et, a.Length); for (int i = 0; i < a.Length; i++) c.SetValue(Remap(a.GetValue(i), map, depth + 1), i); return c;
            }
            // Both List and Dictionary fields are deep-copied into the clone here, while Unity's
            // serializer copies List fields but does not serialize Dictionary fields at all.
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                if (v is IDictionary sd) { var cd = (IDictionary)Activator.CreateInstance(t); foreach (DictionaryEntry e in sd) cd[e.Key] = Remap(e.Value, map, depth + 1); return cd; }
                var c = (IList)Activator.CreateInstance(t); foreach (var e in (IList)v) c.Add(Remap(e, map, depth + 1)); return c;
            }
            // Instances of non-serializable classes from outside the engine assembly are handed to
            // the clone by reference, so original and clone share them; Unity does not serialize
            // such fields and so does not carry them over on Instantiate.
            if (t.Namespace?.StartsWith("System") == true || !t.IsValueType && !t.IsDefined(typeof(SerializableAttribute)) && !Engine(t)) return v;
            var copy = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map); return copy;
        }
    }
}
