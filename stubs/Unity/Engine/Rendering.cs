// Stand-in for UnityEngine rendering parts (Renderer, SpriteRenderer, Sprite, TrailRenderer, Mesh, Material, Camera, ParticleSystem, Animator): values only, not the real Unity engine.
using System;
using System.Collections.Generic;
using System.Text;
namespace UnityEngine
{
    /// <summary>
    /// Only Sliced and Tiled draw modes with these two tile modes exist here, and the stub only
    /// stores them; Unity uses them to lay out the sprite.
    /// </summary>
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteTileMode { Continuous, Adaptive }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, Fixed, UnscaledTime }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Material : Object { }
    public sealed class Sprite : Object
    {
        internal Rect rect; internal Vector2 pivot; internal float ppu = 100f;
        public Bounds bounds => new(new Vector3((rect.width / 2 - pivot.x) / ppu, (rect.height / 2 - pivot.y) / ppu), new Vector3(rect.width / ppu, rect.height / ppu));
    }
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Bounds bounds { get; set; }
        public void RecalculateBounds() { if (vertices.Length == 0) { bounds = default; return; } var b = new Bounds(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); bounds = b; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public Material sharedMaterial { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; public bool flipX { get; set; } public bool flipY { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; } public SpriteDrawMode drawMode { get; set; } public SpriteTileMode tileMode { get; set; } public Vector2 size { get; set; } = Vector2.one;
    }
    public sealed class MeshFilter : Component { public Mesh sharedMesh { get; set; } }
    public sealed class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer
    {
        readonly List<(Vector3 p, double t)> points = new(); bool emit = true;
        public float time { get; set; } = 5f; public float widthMultiplier { get; set; } = 1f; public float minVertexDistance { get; set; } = 0.1f;
        public bool emitting { get => emit; set { emit = value; Sample(); } }
        public int positionCount { get { Sample(); return points.Count; } }
        public void Clear() => points.Clear();
        internal void Sample()
        {
            points.RemoveAll(p => Time.now - p.t > time);
            if (!emit || !enabled || !gameObject.activeInHierarchy) return;
            var pos = transform.position;
            if (points.Count == 0 || (points[^1].p - pos).magnitude >= minVertexDistance) points.Add((pos, Time.now));
        }
        /// <summary>
        /// Unity bakes a ribbon with width into the mesh; this stub only writes the sampled trail
        /// points as vertices, ignoring width and the camera.
        /// </summary>
        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform = false)
        {
            Sample(); var v = new Vector3[points.Count]; for (int i = 0; i < v.Length; i++) v[i] = useTransform ? transform.InverseTransformPoint(points[i].p) : points[i].p;
            mesh.vertices = v; mesh.RecalculateBounds();
        }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; this stub ignores tags and
        /// returns any active, enabled camera.
        /// </summary>
        public static Camera main { get { foreach (var o in live) if (o is Camera c && c.isActiveAndEnabled) return c; return null; } }
    }

    public struct MinMaxCurve
    {
        public float constant;
        public MinMaxCurve(float constant) { this.constant = constant; }
        public static implicit operator MinMaxCurve(float v) => new(v);
    }
    public sealed class ParticleSystem : Component
    {
        public sealed class EmissionModule { public bool enabled = true; public MinMaxCurve rateOverTime = 10f; }
        public sealed class ShapeModule { public bool enabled = true; public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public Vector3 position, scale = Vector3.one; }
        readonly EmissionModule emissionM = new(); readonly ShapeModule shapeM = new(); bool playing, paused; float t;
        public EmissionModule emission => emissionM; public ShapeModule shape => shapeM;
        public bool isPlaying => playing && !paused; public bool isPaused => paused;
        public float time => t;
        public void Play(bool withChildren = true) { playing = true; paused = false; foreach (var c in Kids(withChildren)) c.Play(false); }
        public void Pause(bool withChildren = true) { if (playing) paused = true; foreach (var c in Kids(withChildren)) c.Pause(false); }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        { playing = paused = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) t = 0; foreach (var c in Kids(withChildren)) c.Stop(false, stopBehavior); }
        public void Simulate(float dt, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            if (restart) t = 0;
            t += dt;
            playing = paused = true; foreach (var c in Kids(withChildren)) c.Simulate(dt, false, restart, fixedTimeStep);
        }
        IEnumerable<ParticleSystem> Kids(bool on) { if (!on) yield break; foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) yield return p; }
    }

    public sealed class RuntimeAnimatorController : Object { internal List<string> states = new(); }
    public struct AnimatorStateInfo
    {
        internal int hash;
        public bool IsName(string name) => Animator.StringToHash(name) == hash || Animator.StringToHash("Base Layer." + name) == hash;
    }
    public sealed class Animator : Behaviour
    {
        int state; bool chosen;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f; public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; } public AnimatorUpdateMode updateMode { get; set; }
        public static int StringToHash(string name) { uint c = 0xFFFFFFFF; foreach (byte b in Encoding.UTF8.GetBytes(name)) { c ^= b; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320 & (uint)-(int)(c & 1)); } return (int)~c; }
        int Default => runtimeAnimatorController && runtimeAnimatorController.states.Count > 0 ? StringToHash("Base Layer." + runtimeAnimatorController.states[0]) : 0;
        public bool HasState(int layerIndex, int stateID) { if (!runtimeAnimatorController || layerIndex != 0) return false; foreach (var s in runtimeAnimatorController.states) if (StringToHash("Base Layer." + s) == stateID || StringToHash(s) == stateID) return true; return false; }
        /// <summary>
        /// The layer and normalizedTime arguments are ignored here. Unity applies the new state at
        /// the next animator update, but this stub reports it from GetCurrentAnimatorStateInfo at
        /// once.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { state = stateNameHash; chosen = true; }
        public void Rebind() { chosen = false; }
        /// <summary>
        /// deltaTime is ignored: no state time advances and no transitions run; the only effect is
        /// choosing the default state.
        /// </summary>
        public void Update(float deltaTime) { if (!chosen) { state = Default; chosen = true; } }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new() { hash = chosen ? state : Default };
    }
}
