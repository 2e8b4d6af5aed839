// Stand-in for the Unity engine: WWW (real HTTP GET and POST with System.Net.Http), AssetBundle
// (a local folder of assets, or blank) and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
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

        // The bundle named by the URL's file name, from AssetBundle.LocalRoot (blank when there is none).
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null)
                {
                    bundle = AssetBundle.ForUrl(url);
                    if (bundleVersion >= 0)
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
                Texture2D t = new Texture2D(2, 2);
                t.name = url;
                return t;
            }
        }

        public void Dispose()
        {
        }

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

    // A bundle is a folder <LocalRoot>/<bundle name> of assets (text files are text assets); a missing folder is a blank bundle.
    public class AssetBundle : Object
    {
        readonly string folder;

        /// <summary>Where bundles live: $UNITY_ASSETBUNDLES, or "AssetBundles" beside the program.</summary>
        public static string LocalRoot { get; set; } = DefaultRoot();

        static string DefaultRoot()
        {
            string p = Environment.GetEnvironmentVariable("UNITY_ASSETBUNDLES");
            return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "AssetBundles") : p;
        }

        internal AssetBundle(string folder)
        {
            this.folder = folder;
        }

        internal static AssetBundle ForUrl(string url)
        {
            string file = url;
            int q = file.IndexOfAny(new[] { '?', '#' });
            if (q >= 0)
                file = file.Substring(0, q);
            file = Path.GetFileNameWithoutExtension(file.TrimEnd('/'));
            AssetBundle b = new AssetBundle(Path.Combine(LocalRoot, file));
            b.name = file;
            return b;
        }

        public Object mainAsset
        {
            get
            {
                if (!Directory.Exists(folder))
                    return null;
                string[] files = Directory.GetFiles(folder);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                {
                    if (Path.GetFileNameWithoutExtension(f) == "main")
                        return Load("main", typeof(Object));
                }
                return files.Length > 0 ? Load(Path.GetFileNameWithoutExtension(files[0]), typeof(Object)) : null;
            }
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            Object o = Resources.LoadFromFolder(folder, name, type ?? typeof(Object));
            return o ?? Resources.Placeholder(name, type ?? typeof(Object));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public sealed class Caching
    {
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
