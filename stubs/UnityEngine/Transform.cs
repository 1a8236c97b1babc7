// Stand-in for the Unity engine (UnityEngine): Transform. Positions ignore rotation; euler angles are stored as given.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        Vector3 _localPosition, _localEuler, _localScale = Vector3.one;

        // Setting parent keeps the local values (like SetParent(p, false)).
        public Transform parent { get { return _parent; } set { SetParent(value, false); } }
        public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == _parent) return;
            for (Transform t = p; t != null; t = t._parent)
                if (t == this) { Debug.LogError("Cannot parent " + name + " under its own child"); return; }
            Vector3 pos = position, euler = eulerAngles, scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                eulerAngles = euler;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineLoop.RefreshTree(gameObject);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t._children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetAsLastSibling() { if (_parent != null) { _parent._children.Remove(this); _parent._children.Add(this); } }
        /// <summary>
        /// A root object gives 0 here and SetAsLastSibling leaves it in place, while Unity orders
        /// root objects within their scene and gives their index there.
        /// </summary>
        public int GetSiblingIndex() { return _parent != null ? _parent._children.IndexOf(this) : 0; }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Vector3 localEulerAngles { get { return _localEuler; } set { _localEuler = value; } }
        public Quaternion localRotation { get { return Quaternion.Euler(_localEuler); } set { _localEuler = value.eulerAngles; } }
        public Vector3 eulerAngles
        {
            get { return _parent != null ? _parent.eulerAngles + _localEuler : _localEuler; }
            set { _localEuler = _parent != null ? value - _parent.eulerAngles : value; }
        }
        public Quaternion rotation { get { return Quaternion.Euler(eulerAngles); } set { eulerAngles = value.eulerAngles; } }
        public Vector3 lossyScale { get { return _parent != null ? Vector3.Scale(_parent.lossyScale, _localScale) : _localScale; } }

        public Vector3 position
        {
            get { return _parent != null ? _parent.TransformPoint(_localPosition) : _localPosition; }
            set { _localPosition = _parent != null ? _parent.InverseTransformPoint(value) : value; }
        }

        public Vector3 TransformPoint(Vector3 p) { return position + Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 d = p - position, s = lossyScale;
            return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
        }

        /// <summary>
        /// The angles are simply added to the stored local euler angles; Unity's Rotate composes
        /// the rotation as a quaternion about the local axes, so results differ once more than one
        /// axis turns.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) { _localEuler += new Vector3(xAngle, yAngle, zAngle); }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        internal void CopyLocal(Transform from)
        {
            _localPosition = from._localPosition;
            _localEuler = from._localEuler;
            _localScale = from._localScale;
        }
    }
}
