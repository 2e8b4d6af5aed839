// Stand-in for the Unity engine's rendering: Renderer and its kinds, Material, Shader, Texture, Texture2D,
// Sprite, Mesh, MeshFilter, Camera, Light, Projector, TextMesh, RenderSettings and QualitySettings.
// They keep the values the code sets and draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public enum FilterMode
    {
        Trilinear = 2
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        // No shader is compiled here: each name finds one shader object of that name.
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            Shader s;
            if (!found.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                found[name] = s;
            }
            return s;
        }
    }

    // Keeps its properties by name; "_Color" is the one color names. The tables are immutable, so a copy made
    // with Instantiate and its original never change each other.
    public class Material : Object
    {
        ImmutableDictionary<string, Color> colors = ImmutableDictionary<string, Color>.Empty;
        ImmutableDictionary<string, float> floats = ImmutableDictionary<string, float>.Empty;
        ImmutableDictionary<string, Texture> textures = ImmutableDictionary<string, Texture>.Empty;
        ImmutableDictionary<string, Vector2> offsets = ImmutableDictionary<string, Vector2>.Empty;
        ImmutableDictionary<string, Vector2> scales = ImmutableDictionary<string, Vector2>.Empty;

        // A loaded material that is missing is a blank one.
        Material() : this((Shader)null) { }

        internal Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        internal Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = source.colors;
            floats = source.floats;
            textures = source.textures;
            offsets = source.offsets;
            scales = source.scales;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Vector2 mainTextureOffset
        {
            get
            {
                Vector2 v;
                return offsets.TryGetValue("_MainTex", out v) ? v : Vector2.zero;
            }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { scales = scales.SetItem("_MainTex", value); }
        }

        public void SetColor(string propertyName, Color color)
        {
            colors = colors.SetItem(propertyName, color);
        }

        public Color GetColor(string propertyName)
        {
            Color c;
            return colors.TryGetValue(propertyName, out c) ? c : Color.white;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats = floats.SetItem(propertyName, value);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            textures = textures.SetItem(propertyName, texture);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            offsets = offsets.SetItem(propertyName, offset);
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector2 v;
            return scales.TryGetValue(propertyName, out v) ? v : new Vector2(1f, 1f);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }
    }

    // Keeps its pixels in memory; nothing is uploaded anywhere.
    public class Texture2D : Texture
    {
        readonly int w, h;
        readonly Color[] pixels;

        // A loaded texture that is missing is a blank 4 x 4 one.
        Texture2D() : this(4, 4) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            name = "";
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color[w * h];
        }

        public override int width
        {
            get { return w; }
            set { }
        }

        public override int height
        {
            get { return h; }
            set { }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h)
                return;
            pixels[y * w + x] = color;
        }

        // Outside the texture, the default mode (repeat) wraps the coordinates and Clamp holds them at the border.
        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0)
                return Color.clear;
            if (wrapMode != TextureWrapMode.Clamp)
            {
                x = ((x % w) + w) % w;
                y = ((y % h) + h) % h;
            }
            else
            {
                x = Mathf.Clamp(x, 0, w - 1);
                y = Mathf.Clamp(y, 0, h - 1);
            }
            return pixels[y * w + x];
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
                result[i] = pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = colors[i];
        }

        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D texture;

        internal Rect rect;

        // In pixels from the rect's corner.
        internal Vector2 pivot;

        // pivot is given relative to the rect (0..1), as the engine takes it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.name = texture != null ? texture.name : "";
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return s;
        }
    }

    public sealed class Mesh : Object
    {
        public Mesh()
        {
            name = "";
        }

        Vector3[] verts = new Vector3[0];

        // Setting the vertices works out the bounds again, as the engine does.
        public Vector3[] vertices
        {
            get { return verts; }
            set
            {
                verts = value ?? new Vector3[0];
                RecalculateBounds();
            }
        }

        public int[] triangles { get; set; } = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Vector3[] normals { get; set; } = new Vector3[0];

        internal Bounds bounds;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            for (int i = 1; i < vertices.Length; i++)
                b.Encapsulate(vertices[i]);
            bounds = b;
        }

        // Each vertex gets the normalised sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertices.Length];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        internal Mesh sharedMesh;

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                    sharedMesh = new Mesh();
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        // The id of the renderer whose own copies the materials are (a copy made with Instantiate keeps the
        // original's id, so it makes its own copies again).
        int instancedFor;

        public bool enabled { get; set; } = true;

        public string sortingLayerName { get; set; } = "Default";

        // The first read gives this renderer its own copies of its materials, as the engine does.
        public Material material
        {
            get
            {
                Instance();
                return shared.Length > 0 ? shared[0] : null;
            }
            set
            {
                shared = new Material[] { value };
                instancedFor = 0;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])shared.Clone();
            }
            set
            {
                shared = value != null ? (Material[])value.Clone() : new Material[0];
                instancedFor = 0;
            }
        }

        // A renderer that was given no material gets a blank one.
        void Instance()
        {
            if (instancedFor == GetInstanceID())
                return;
            if (shared.Length == 0)
                shared = new Material[] { new Material((Shader)null) };
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null)
                {
                    string n = shared[i].name;
                    shared[i] = new Material(shared[i]);
                    shared[i].name = n + " (Instance)";
                }
            }
            instancedFor = GetInstanceID();
        }

        internal virtual Mesh BoundsMesh
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                return mf != null ? mf.sharedMesh : null;
            }
        }

        // The world box around the mesh's box; a renderer without a mesh takes the point of its transform.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Mesh m = BoundsMesh;
                if (m == null)
                    return new Bounds(t.position, Vector3.zero);
                Vector3 lo = m.bounds.min, hi = m.bounds.max;
                Bounds b = new Bounds(t.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        internal Mesh sharedMesh;

        internal override Mesh BoundsMesh => sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public void SetVertexCount(int count)
        {
            Vector3[] p = new Vector3[Math.Max(0, count)];
            Array.Copy(points, p, Math.Min(points.Length, p.Length));
            points = p;
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }
    }

    // Maps points with a plain orthographic projection: the camera's local x and y, scaled by orthographicSize
    // (half the view's height), onto the screen (Screen.width x Screen.height); z is the distance along the view.
    public class Camera : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.3f;

        public float orthographicSize { get; set; } = 5f;

        public bool orthographic { get; set; } = true;

        static Camera lastMain;

        // The first enabled camera tagged "MainCamera" (the one found last time while it still is one).
        public static Camera main
        {
            get
            {
                if (IsMain(lastMain))
                    return lastMain;
                lastMain = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (IsMain(c))
                    {
                        lastMain = c;
                        break;
                    }
                }
                return lastMain;
            }
        }

        static bool IsMain(Camera c)
        {
            return c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera");
        }

        static float Width => Math.Max(1, Screen.width);

        static float Height => Math.Max(1, Screen.height);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            float hh = orthographicSize, hw = orthographicSize * Width / Height;
            return new Vector3((l.x / hw + 1f) * 0.5f * Width, (l.y / hh + 1f) * 0.5f * Height, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float hh = orthographicSize, hw = orthographicSize * Width / Height;
            Vector3 l = new Vector3((position.x / Width * 2f - 1f) * hw, (position.y / Height * 2f - 1f) * hh, position.z);
            return t.position + t.rotation * l;
        }

        // Starts on the near plane under the screen point and runs along the camera's view.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, transform.forward);
        }
    }

    public class Light : Behaviour
    {
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }

        // The old name of orthographic.
        public bool isOrthoGraphic { get; set; }

        public float orthographicSize { get; set; } = 10f;

        public float aspectRatio { get; set; } = 1f;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public static class QualitySettings
    {
        static int level;

        public static void SetQualityLevel(int index)
        {
            level = index;
        }
    }
}
