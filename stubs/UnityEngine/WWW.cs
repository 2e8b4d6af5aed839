// Stand-in for the Unity engine: WWW (real HTTP GET and POST with System.Net.Http), AssetBundle
// (the downloaded bundle's files, packed by the server as one JSON object) and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, UseCookies = false });

        readonly Task task;
        byte[] body;
        string errorText;
        Dictionary<string, string> headersIn = new Dictionary<string, string>();
        AssetBundle bundle;
        int bundleVersion = -1;

        readonly string url;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Interlocked.Increment(ref pending);
            task = Run(url, postData, headers);
        }

        async Task Run(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
                string contentType = "application/x-www-form-urlencoded";
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            contentType = h.Value;
                        else
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> h = new Dictionary<string, string>();
                    h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> kv in response.Headers)
                        h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> kv in response.Content.Headers)
                        h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
                    headersIn = h;
                    body = data;
                    if ((int)response.StatusCode >= 400)
                        errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                body = new byte[0];
                errorText = e is TaskCanceledException ? "Request timeout" : (e.InnerException ?? e).Message;
            }
            finally
            {
                Interlocked.Decrement(ref pending);
            }
        }

        public bool isDone
        {
            get { return task.IsCompleted; }
        }

        /// <summary>
        /// Only 0 until the request ends and 1 after, unlike Unity, where progress rises in
        /// fractions as the bytes arrive.
        /// </summary>
        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        public string error
        {
            get { return isDone ? errorText : null; }
        }

        public string text
        {
            get
            {
                byte[] b = isDone && body != null ? body : new byte[0];
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return isDone ? headersIn : new Dictionary<string, string>(); }
        }

        // The bundle packed in the downloaded bytes (null for a failed download or bytes that are no bundle); a bundle
        // got through LoadFromCacheOrDownload is then in the cache at its version.
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && isDone && errorText == null && body != null)
                {
                    bundle = AssetBundle.FromPacked(url, body);
                    if (bundle != null && bundleVersion >= 0)
                        Caching.MarkCached(url, bundleVersion);
                }
                return bundle;
            }
        }

        // A blank texture (no image decoding here).
        public Texture2D texture
        {
            get
            {
                // Unity decodes PNG or JPG response bytes into the texture; here every call builds
                // a new blank 2x2 texture whose only link to the download is its name, the URL.
                Texture2D t = new Texture2D(2, 2);
                t.name = url;
                return t;
            }
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, where Dispose stops a request still running and frees
        /// its data; here the request runs on and still lowers the pending count when it ends.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Always sends a new request, even when IsVersionCached is already true for this URL and
        /// version, unlike Unity, which loads a bundle cached at that version from disk without
        /// downloading it; the version only makes a later successful assetBundle read record the
        /// URL as cached.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            WWW www = new WWW(url);
            www.bundleVersion = version;
            return www;
        }

        // Form encoding: spaces become '+', other reserved bytes %xx (lower-case hex).
        public static string EscapeURL(string s)
        {
            if (s == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
    }

    // A bundle as the server packs it: a JSON object of the bundle's files, {"path/name.ext": "file text"}. Load(name)
    // finds a file by its name without folder or extension: a text file is a TextAsset, a ".prefab" file a prefab
    // built from its plain form (see Fill), a ".asset" file a ScriptableObject in its plain form (see ReadAsset), any
    // other file (art) a blank of the type asked for. The main asset is
    // the file named "main" (the list of the bundle's assets).
    public class AssetBundle : Object
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        readonly Dictionary<string, string> files = new Dictionary<string, string>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // The bundle packed in the downloaded bytes; null when they are no bundle (as the engine gives).
        internal static AssetBundle FromPacked(string url, byte[] packed)
        {
            AssetBundle b = new AssetBundle();
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(packed))
                {
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                        b.files[p.Name] = p.Value.GetString();
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
            int q = url.IndexOfAny(new[] { '?', '#' });
            b.name = Path.GetFileNameWithoutExtension((q >= 0 ? url.Substring(0, q) : url).TrimEnd('/'));
            return b;
        }

        public Object mainAsset
        {
            get { return Load("main", typeof(TextAsset)); }
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            type = type ?? typeof(Object);
            foreach (KeyValuePair<string, string> f in files)
            {
                if (Path.GetFileNameWithoutExtension(f.Key) != name)
                    continue;
                Object asset;
                if (!loaded.TryGetValue(f.Key, out asset))
                {
                    string ext = Path.GetExtension(f.Key);
                    if (Array.IndexOf(textExtensions, ext) >= 0)
                        asset = new TextAsset(f.Value);
                    else if (ext == ".prefab")
                    {
                        GameObject prefab = GameObject.CreateUnregistered(name);
                        using (JsonDocument doc = JsonDocument.Parse(f.Value))
                            Fill(prefab, doc.RootElement);
                        asset = prefab;
                    }
                    else if (ext == ".asset")
                        asset = ReadAsset(f.Value);
                    else
                        asset = Resources.Placeholder(name, type);
                    if (asset == null)
                        continue;
                    asset.name = name;
                    loaded[f.Key] = asset;
                }
                if (type.IsInstanceOfType(asset))
                    return asset;
                if (asset is GameObject && typeof(Component).IsAssignableFrom(type))
                    return ((GameObject)asset).GetComponent(type);
            }
            return null;
        }

        // A prefab's plain form, as the player's prefab data writes an object: "class" (the component class it holds)
        // and "children" ({"path/name": "Class" or {its own data}}; the objects on a path are made as named).
        static void Fill(GameObject go, JsonElement e)
        {
            JsonElement value;
            if (e.ValueKind == JsonValueKind.String)
                go.AttachNew(ComponentType(e.GetString()));
            if (e.ValueKind != JsonValueKind.Object)
                return;
            if (e.TryGetProperty("class", out value))
                go.AttachNew(ComponentType(value.GetString()));
            if (!e.TryGetProperty("children", out value))
                return;
            foreach (JsonProperty child in value.EnumerateObject())
            {
                Transform t = go.transform;
                foreach (string part in child.Name.Split('/'))
                {
                    Transform next = t.Find(part);
                    if (next == null)
                    {
                        next = GameObject.CreateUnregistered(part).transform;
                        next.AttachTo(t);
                    }
                    t = next;
                }
                Fill(t.gameObject, child.Value);
            }
        }

        // A ScriptableObject's plain form: {"script": "Class", "field": value}; each public (or [SerializeField]) field
        // takes its JSON value as the field's type reads it.
        static Object ReadAsset(string text)
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                string className = doc.RootElement.GetProperty("script").GetString();
                Type type = FindType(className, typeof(ScriptableObject));
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    if (p.Name == "script")
                        continue;
                    System.Reflection.FieldInfo field = type.GetField(p.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    if (field == null || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                        throw new ArgumentException(className + " has no serialized field " + p.Name);
                    field.SetValue(asset, JsonSerializer.Deserialize(p.Value.GetRawText(), field.FieldType, new JsonSerializerOptions { IncludeFields = true }));
                }
                return asset;
            }
        }

        static Type ComponentType(string className)
        {
            return FindType(className, typeof(Component));
        }

        static Type FindType(string className, Type baseType)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in a.GetTypes())
                {
                    if ((t.FullName == className || t.Name == className) && baseType.IsAssignableFrom(t))
                        return t;
                }
            }
            throw new ArgumentException("no " + baseType.Name + " class " + className);
        }

        /// <summary>
        /// The flag is ignored and only the map of built assets is emptied, unlike Unity, which
        /// destroys the loaded objects when the flag is true and lets the bundle load nothing more;
        /// here a later Load builds fresh assets from the same files.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Clear();
        }
    }

    public sealed class Caching
    {
        /// <summary>
        /// Holds "version|url" keys in memory for this run only, unlike Unity's cache, which keeps
        /// the bundles on disk across runs; CleanCache here just empties the set and always returns
        /// true.
        /// </summary>
        static readonly HashSet<string> cached = new HashSet<string>();

        internal static void MarkCached(string url, int version)
        {
            cached.Add(version + "|" + url);
        }

        public static bool IsVersionCached(string url, int version)
        {
            return cached.Contains(version + "|" + url);
        }

        public static bool CleanCache()
        {
            cached.Clear();
            return true;
        }
    }
}
