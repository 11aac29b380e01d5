// Stand-in for UnityEngine.Transform and RectTransform: not the real Unity engine.
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Transform, this one has no childCount, GetChild, forward or eulerAngles.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentT; internal readonly List<Transform> children = new();
        internal Vector3 lp; Quaternion lr = Quaternion.identity; Vector3 ls = Vector3.one;
        internal Transform() { }
        internal virtual Vector3 LP { get => lp; set => lp = value; }
        internal void CopyFrom(Transform o) { LP = o.LP; lr = o.lr; ls = o.ls; }
        public Vector3 localPosition { get => LP; set => LP = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Matrix4x4 localToWorldMatrix => parentT == null ? Matrix4x4.TRS(LP, lr, ls) : parentT.localToWorldMatrix * Matrix4x4.TRS(LP, lr, ls);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 position
        {
            get => parentT == null ? LP : parentT.TransformPoint(LP);
            set => LP = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = (parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value).normalized;
        }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) { Transform hit = null; foreach (var c in t.children) if (c.go.name == part) { hit = c; break; } if (hit == null) return null; t = hit; }
            return t;
        }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            DetachFromParent(); if (p != null) AttachTo(p);
            if (worldPositionStays)
            {
                rotation = wr; position = wp;
                var ps = p == null ? Vector3.one : p.lossyScale; ls = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
            }
            if (was != go.activeInHierarchy) Loop.ActivationChanged(go, !was);
        }
        internal void DetachFromParent() { parentT?.children.Remove(this); parentT = null; }
        internal void AttachTo(Transform p) { parentT = p; p.children.Add(this); }
    }

    /// <summary>
    /// Unlike Unity's RectTransform, this one has no offsetMin, offsetMax or
    /// SetSizeWithCurrentAnchors.
    /// </summary>
    public class RectTransform : Transform
    {
        Vector2 ap, sd, amin = new(0.5f, 0.5f), amax = new(0.5f, 0.5f), pv = new(0.5f, 0.5f);
        internal RectTransform() { }
        Vector2 Ref { get { if (parentT is not RectTransform p) return Vector2.zero; var r = p.rect; return r.min + Vector2.Scale(amin + Vector2.Scale(amax - amin, pv), r.size); } }
        internal override Vector3 LP { get { var r = Ref; return new Vector3(r.x + ap.x, r.y + ap.y, lp.z); } set { var r = Ref; ap = new Vector2(value.x - r.x, value.y - r.y); lp.z = value.z; } }
        public Vector2 anchoredPosition { get => ap; set => ap = value; }
        public Vector2 sizeDelta { get => sd; set => sd = value; }
        public Vector2 anchorMin { get => amin; set => amin = value; }
        public Vector2 anchorMax { get => amax; set => amax = value; }
        public Vector2 pivot { get => pv; set => pv = value; }
        Vector2 ParentSize => parentT is RectTransform p ? p.rect.size : Vector2.zero;
        public Rect rect { get { var s = sd + Vector2.Scale(amax - amin, ParentSize); return new Rect(-pv.x * s.x, -pv.y * s.y, s.x, s.y); } }
        public void GetWorldCorners(Vector3[] c)
        {
            var r = rect; c[0] = new Vector3(r.xMin, r.yMin); c[1] = new Vector3(r.xMin, r.yMax); c[2] = new Vector3(r.xMax, r.yMax); c[3] = new Vector3(r.xMax, r.yMin);
            for (int i = 0; i < 4; i++) c[i] = TransformPoint(c[i]);
        }
    }
}
