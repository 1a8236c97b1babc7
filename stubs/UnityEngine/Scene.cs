// Stand-in for the Unity engine (UnityEngine): Camera, colliders and raycasts, renderers, textures, Gizmos.
// The camera looks along +z from its position, without rotation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float _aspect = -1f;

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;

        public float aspect { get { return _aspect > 0 ? _aspect : Screen.width / (float)Math.Max(1, Screen.height); } set { _aspect = value; } }

        public static Camera main { get { return All().FirstOrDefault(c => c.gameObject.tag == "MainCamera"); } }
        public static Camera[] allCameras { get { return All().ToArray(); } }
        static IEnumerable<Camera> All()
        {
            return EngineLoop.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled);
        }

        // Half extents of the view at distance d in front of the camera.
        float HalfHeight(float d) { return orthographic ? orthographicSize : d * (float)Math.Tan(fieldOfView * Math.PI / 360.0); }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z), w = h * aspect;
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * 2f * w, p.y + (v.y - 0.5f) * 2f * h, p.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            float d = world.z - p.z, h = HalfHeight(d), w = h * aspect;
            if (h == 0f) return new Vector3(0.5f, 0.5f, d);
            return new Vector3((world.x - p.x) / (2f * w) + 0.5f, (world.y - p.y) / (2f * h) + 0.5f, d);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }

        public Ray ViewportPointToRay(Vector3 v)
        {
            if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, 0f)), Vector3.forward);
            return new Ray(transform.position, ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)) - transform.position);
        }
    }

    public struct RaycastHit
    {
        internal Collider _collider;
        internal Vector3 _point;
        internal float _distance;

        public Collider collider { get { return _collider; } }
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }
        public Vector3 point { get { return _point; } }
        public float distance { get { return _distance; } }
        public Vector2 textureCoord { get { return Vector2.zero; } }
    }

    public struct RaycastHit2D
    {
        internal Collider2D _collider;
        internal Vector2 _point;
        internal float _distance;

        public Collider2D collider { get { return _collider; } }
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }
        public Vector2 point { get { return _point; } }
        public float distance { get { return _distance; } }
    }

    public static class Physics
    {
        /// <summary>
        /// The default mask here is -1, every layer. Unity's default is
        /// Physics.DefaultRaycastLayers, which leaves out the Ignore Raycast layer, so only this
        /// stub hits colliders on that layer.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, -1); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, -1); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (Slab(ray.origin.x, ray.direction.x, b.min.x, b.max.x, out float n0, out float f0)
                    && Slab(ray.origin.y, ray.direction.y, b.min.y, b.max.y, out float n1, out float f1)
                    && Slab(ray.origin.z, ray.direction.z, b.min.z, b.max.z, out float n2, out float f2))
                {
                    float near = Math.Max(n0, Math.Max(n1, n2)), far = Math.Min(f0, Math.Min(f1, f2));
                    // Like Unity, a collider the ray starts inside is not hit.
                    if (near > far || near < 0f || near > maxDistance) continue;
                    hits.Add(new RaycastHit { _collider = c, _point = ray.GetPoint(near), _distance = near });
                }
            }
            // Sorted by distance here; Unity's Physics.RaycastAll returns hits in no guaranteed
            // order.
            return hits.OrderBy(h => h._distance).ToArray();
        }

        // Entry and exit distance of a ray along one axis through [lo, hi].
        internal static bool Slab(float o, float d, float lo, float hi, out float near, out float far)
        {
            if (Math.Abs(d) < 1e-9f)
            {
                near = float.NegativeInfinity; far = float.PositiveInfinity;
                return o >= lo && o <= hi;
            }
            float a = (lo - o) / d, b = (hi - o) / d;
            near = Math.Min(a, b); far = Math.Max(a, b);
            return true;
        }

        internal static IEnumerable<T> Colliders<T>() where T : Component
        {
            return EngineLoop.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>())
                .Where(c => (c as Collider)?.enabled ?? (c as Collider2D)?.enabled ?? false);
        }
    }

    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, Mathf.Infinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Physics.Colliders<Collider2D>())
            {
                Bounds b = c.bounds;
                if (Physics.Slab(origin.x, dir.x, b.min.x, b.max.x, out float n0, out float f0)
                    && Physics.Slab(origin.y, dir.y, b.min.y, b.max.y, out float n1, out float f1))
                {
                    float near = Math.Max(n0, n1), far = Math.Min(f0, f1);
                    if (near > far || far < 0f) continue;
                    near = Math.Max(0f, near);
                    if (near > distance) continue;
                    hits.Add(new RaycastHit2D { _collider = c, _point = origin + dir * near, _distance = near });
                }
            }
            return hits.OrderBy(h => h._distance).ToArray();
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The size is scaled but never rotated, so a rotated box gets smaller bounds than Unity's,
        /// which enclose the rotated collider. Raycasts in this stub test these bounds, not the
        /// collider's real shape.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset = Vector2.zero;
        public Vector2 size = new Vector2(1f, 1f);

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0f));
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material _material;

        public bool enabled = true;
        /// <summary>
        /// With no material set, the stub hands out a fresh white Material; Unity instead returns
        /// this renderer's own copy of its shared material.
        /// </summary>
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        float _startWidth = 1f, _endWidth = 1f;

        public void SetVertexCount(int count) { Array.Resize(ref _positions, Math.Max(0, count)); }
        public void SetWidth(float start, float end) { _startWidth = start; _endWidth = end; }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < _positions.Length) _positions[index] = position; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] _data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Keeps the bytes; a PNG's size is read from its header.
        public bool LoadImage(byte[] data)
        {
            // No pixels are decoded, and any non-empty array gives true, unlike Unity, which
            // returns false for data it cannot decode.
            if (data == null || data.Length == 0) return false;
            _data = (byte[])data.Clone();
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }

        /// <summary>
        /// Gives back the loaded bytes unchanged, whatever their format, where Unity encodes the
        /// texture's pixels.
        /// </summary>
        public byte[] EncodeToPNG() { return _data != null ? (byte[])_data.Clone() : new byte[0]; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Draws nothing here; in Unity it draws a line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
