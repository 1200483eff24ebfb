// Stand-in for the Unity engine: Transform and RectTransform (local and world position, rotation, scale, hierarchy).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{

    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Vector3 localScale { get => ls; set => ls = value; }

        internal Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(lp, lr, ls);
                return _parent == null ? m : Matrix4x4.Mul(_parent.localToWorldMatrix, m);
            }
        }
        internal Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent == null ? lp : _parent.localToWorldMatrix.MultiplyPoint3x4(lp);
            set => lp = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? lr : _parent.rotation * lr;
            set => lr = Quaternion.Normalize(_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = ls;
                // Multiplies the scales component-wise and ignores rotation, so the result differs
                // from Unity's when a rotated parent has non-uniform scale.
                for (Transform p = _parent; p != null; p = p._parent) s = Vector3.Scale(s, p.ls);
                return s;
            }
        }
        public Vector3 right { get => rotation * Vector3.right; }
        public Vector3 up { get => rotation * Vector3.up; }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            for (Transform t = p; t != null; t = t._parent) if (t == this) return; // no cycles
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            _parent?.children.Remove(this);
            _parent = p;
            if (p != null)
            {
                p.children.Add(this);
                Engine.MoveToScene(gameObject, p.gameObject.sceneData);
            }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activated(gameObject);
            else if (wasActive && !nowActive) Engine.Deactivated(gameObject);
        }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, unlike Unity, which reorders the scene's list of
            // roots.
            if (_parent == null) return;
            var l = _parent.children; l.Remove(this);
            l.Insert(System.Math.Max(0, System.Math.Min(index, l.Count)), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;
        /// <summary>Rotates about the object's own axes.</summary>
        public void Rotate(float x, float y, float z) => localRotation = lr * Quaternion.Euler(x, y, z);

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform { }
}
