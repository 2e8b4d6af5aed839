// Stand-in for the Unity engine's physics: Physics queries over the colliders in the scene (their world boxes
// and spheres, no simulation), RaycastHit, LayerMask, the colliders, Rigidbody, Collision, ContactPoint,
// PolygonCollider2D, PrimitiveType and GameObject.CreatePrimitive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The engine's built-in layers; a project's own layer names get the free user layers (8..31) in
        // the order they are first asked for, since no project settings are read here.
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.m_Mask = intVal;
            return m;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            lock (names)
            {
                for (int i = 0; i < 32; i++)
                    if (names[i] == layerName)
                        return i;
                for (int i = 8; i < 32; i++)
                {
                    if (names[i] == null)
                    {
                        names[i] = layerName;
                        return i;
                    }
                }
            }
            return -1;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        /// <summary>
        /// In Unity a hit's distance is a public property and a hit also has a normal. Here game
        /// code cannot read the distance, and no normal is kept.
        /// </summary>
        internal float distance;

        public Vector3 point { get; internal set; }

        public Collider collider => m_Collider;

        /// <summary>
        /// Unity gives the transform of the collider's attached Rigidbody when there is one; here
        /// it is always the collider's own transform.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        internal Collider collider;

        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];

        /// <summary>
        /// Unity gives the gameObject of the other Rigidbody when there is one; here it is always
        /// the collider's.
        /// </summary>
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        // The world box the collider takes; a plain collider takes the point of its transform.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool Active => enabled && gameObject != null && gameObject.activeInHierarchy;

        // Distance along the ray to the collider's world box, with the normal of the face it enters.
        internal virtual bool Intersect(Ray ray, float radius, out float distance, out Vector3 normal)
        {
            // Unity casts against the collider's true shape. Here every collider but a sphere is
            // tested as its world axis-aligned box, so a rotated box or a mesh is hit anywhere in
            // that larger box. For a sphere cast the box also grows by the radius with square
            // corners rather than rounded ones, so hits near edges come sooner than in Unity.
            Bounds b = bounds;
            b.Expand(radius * 2f);
            return IntersectBox(b, ray, out distance, out normal);
        }

        internal virtual bool Overlaps(Vector3 center, float radius)
        {
            // Unlike Unity, this tests the world box and not the true shape, so OverlapSphere can
            // return a rotated box or mesh collider that the sphere does not touch.
            return bounds.SqrDistance(center) <= radius * radius;
        }

        internal static bool IntersectBox(Bounds b, Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 o = ray.origin, d = ray.direction, lo = b.min, hi = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 enterNormal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis];
                float t2 = (hi[axis] - o[axis]) / d[axis];
                Vector3 n = Vector3.zero;
                n[axis] = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    n[axis] = 1f;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    enterNormal = n;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                {
                    distance = 0f;
                    return false;
                }
            }
            if (tmax < 0f)
            {
                distance = 0f;
                return false;
            }
            // A ray that starts inside a collider does not hit it, as in the engine.
            if (tmin < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = tmin;
            normal = enterNormal;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = Vector3.Scale(size, t.lossyScale);
                Vector3 e = s * 0.5f;
                // The box's world extents along the axes after the transform's rotation.
                Vector3 r = t.right, u = t.up, f = t.forward;
                Vector3 ext = new Vector3(
                    Math.Abs(r.x) * e.x + Math.Abs(u.x) * e.y + Math.Abs(f.x) * e.z,
                    Math.Abs(r.y) * e.x + Math.Abs(u.y) * e.y + Math.Abs(f.y) * e.z,
                    Math.Abs(r.z) * e.x + Math.Abs(u.z) * e.y + Math.Abs(f.z) * e.z);
                return new Bounds(t.TransformPoint(center), ext * 2f);
            }
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// In Unity, center is a public property. Here it is an internal field that game code
        /// cannot set, so it stays at the transform's origin unless this assembly changes it.
        /// </summary>
        internal Vector3 center;

        public float radius { get; set; } = 0.5f;

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius;
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }

        internal override bool Overlaps(Vector3 point, float r)
        {
            float sum = WorldRadius + r;
            return (transform.TransformPoint(center) - point).sqrMagnitude <= sum * sum;
        }

        internal override bool Intersect(Ray ray, float r, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            float rad = WorldRadius + r;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float cc = oc.sqrMagnitude - rad * rad;
            float disc = b * b - cc;
            distance = 0f;
            normal = Vector3.zero;
            if (cc <= 0f || disc < 0f)
                return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f)
                return false;
            distance = t;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (sharedMesh == null)
                    return new Bounds(t.position, Vector3.zero);
                Bounds local = sharedMesh.bounds;
                Vector3 lo = local.min, hi = local.max;
                Bounds b = new Bounds(t.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
    }

    // A 2D collider given by its outline; no 2D query is made here.
    public class PolygonCollider2D : Behaviour
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public enum RigidbodyConstraints
    {
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;

        public RigidbodyConstraints constraints { get; set; }
    }

    public enum PrimitiveType
    {
        Quad = 5
    }

    public sealed partial class GameObject
    {
        // A new object with a mesh filter, a renderer and a mesh collider; the mesh is the primitive's box
        // (a quad is 1 x 1 in x and y).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Mesh mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 1 << 2;
        const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        const int AllLayers = ~0;

        static List<Collider> Candidates(int layerMask)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Active || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                list.Add(c);
            }
            return list;
        }

        static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                float d;
                Vector3 n;
                if (c.Intersect(ray, radius, out d, out n) && d <= maxDistance)
                {
                    RaycastHit h = new RaycastHit();
                    h.m_Collider = c;
                    h.distance = d;
                    h.point = ray.GetPoint(d) - n * radius;
                    hits.Add(h);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(ray, radius, maxDistance, layerMask);
            if (hits.Count == 0)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return First(new Ray(origin, direction), 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return First(ray, 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return First(ray, radius, out hitInfo, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask))
                if (c.Overlaps(position, radius))
                    found.Add(c);
            return found.ToArray();
        }
    }
}
