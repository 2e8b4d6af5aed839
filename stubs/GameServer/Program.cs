/*
 * Stand-in for the game's server: the HTTP side. Listens on 127.0.0.1 (port 5180, --port N or
 * GAMESERVER_PORT), serves the Static/ files the client downloads (Client.txt with the client version,
 * Static.txt as "json?sign", the bundle lists, each bundle's folder packed as one file) and answers the signed POSTs to r.ashx. The keys and the
 * version come from the client's settings asset (--settings PATH, by default
 * 002_Tanks/Resources/Elements/tree5.asset found upwards), so both sides sign alike. A new user's start
 * (name, tutorials done, campaigns finished) is read from Start.json beside the program (--start PATH;
 * Start.lobby.json is a start whose first tutorial mission and first two campaigns are done). --clock HH:MM:SS
 * sets the server's clock to that time of day (UTC) at its start, from where it runs on (a day's end within a run).
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class Program
    {
        public static string Skey = string.Empty;
        public static string Rkey = string.Empty;
        public static string Secret = string.Empty;
        public static string AppId = string.Empty;
        public static string Version = "0.1.0";
        public static string Environment = "dev";
        public static string BaseUrl;
        public static string StaticFolder;
        public static long ClockOffset;

        private static Server server;

        public static int Main(string[] args)
        {
            int port = 5180;
            string settingsPath = null;
            string startPath = null;
            string env = System.Environment.GetEnvironmentVariable("GAMESERVER_PORT");
            if (!string.IsNullOrEmpty(env))
                port = int.Parse(env);
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                if (args[i] == "--settings")
                    settingsPath = args[i + 1];
                if (args[i] == "--start")
                    startPath = args[i + 1];
                if (args[i] == "--clock")
                    ClockOffset = (long)(DateTime.UtcNow.Date + TimeSpan.Parse(args[i + 1]) - DateTime.UtcNow).TotalMilliseconds;
            }

            LoadSettings(settingsPath ?? FindSettings());
            StaticFolder = Path.Combine(AppContext.BaseDirectory, "Static");
            BaseUrl = "http://127.0.0.1:" + port + "/";
            server = new Server(LoadStatic(), JObject.Parse(File.ReadAllText(startPath ?? Path.Combine(AppContext.BaseDirectory, "Start.json"))));
            server.StaticData["cv"] = Version;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Console.WriteLine("GameServer on " + BaseUrl + " (environment " + Environment + ", client " + Version + ")");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Process(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        // Static.json, then each area's rows from the other Static/*.json files, in the order of their names
        // (an array's rows are added to the same key's rows).
        private static JObject LoadStatic()
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(StaticFolder, "Static.json")));
            foreach (string file in Directory.GetFiles(StaticFolder, "*.json").Where(f => Path.GetFileName(f) != "Static.json").OrderBy(f => f))
                data.Merge(JObject.Parse(File.ReadAllText(file)), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });
            return data;
        }

        // The settings asset: JSON of SC's serialized fields. Missing file: empty keys.
        private static void LoadSettings(string path)
        {
            if (path == null || !File.Exists(path))
            {
                Console.WriteLine("No settings asset; keys are empty.");
                return;
            }
            JObject sc = JObject.Parse(File.ReadAllText(path));
            Skey = (string)sc["skey"] ?? string.Empty;
            Rkey = (string)sc["rkey"] ?? string.Empty;
            Secret = (string)sc["secret"] ?? string.Empty;
            AppId = (string)sc["appId"] ?? string.Empty;
            Version = (string)sc["version"] ?? Version;
            JToken server = sc["server"];
            Environment = server == null || server.ToString() == "0" || server.ToString() == "DEVELOP" ? "dev" : "prod";
            Console.WriteLine("Settings: " + path);
        }

        // Walks up from the program's folder (then from the working folder) to
        // 002_Tanks/Resources/Elements/tree5.asset.
        private static string FindSettings()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                DirectoryInfo dir = new DirectoryInfo(start);
                while (dir != null)
                {
                    string path = Path.Combine(dir.FullName, "002_Tanks", "Resources", "Elements", "tree5.asset");
                    if (File.Exists(path))
                        return path;
                    dir = dir.Parent;
                }
            }
            return null;
        }

        private static void Process(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            Console.WriteLine(context.Request.HttpMethod + " " + path + " " + context.Request.Headers["Method"]);
            if (path.StartsWith("Static/"))
            {
                string text = StaticFile(path.Substring("Static/".Length));
                if (text == null)
                    context.Response.StatusCode = 404;
                else
                    Write(context.Response, text);
                return;
            }
            if (path == "r.ashx")
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Request request = new Request
                {
                    Method = context.Request.Headers["Method"] ?? string.Empty,
                    Sign = context.Request.Headers["Sign"] ?? string.Empty,
                    Auth = context.Request.Headers["Auth"] ?? string.Empty,
                    User = context.Request.Headers["User"] ?? string.Empty,
                    Time = context.Request.Headers["Time"] ?? string.Empty,
                    Device = context.Request.Headers["Device"] ?? string.Empty,
                    Client = context.Request.Headers["Client"] ?? string.Empty,
                    Body = body
                };
                string reply;
                lock (server)
                {
                    reply = request.Sign == GetSign(request.User, request.Auth, request.Method, body, request.Time)
                        ? server.Handle(request)
                        : Server.Error(161, "ERRCONNECT");
                }
                string time = Now().ToString();
                context.Response.AddHeader("TIME", time);
                context.Response.AddHeader("SIGN", GetSign(request.User, request.Auth, request.Method, reply, time));
                Write(context.Response, reply);
                return;
            }
            context.Response.StatusCode = 404;
        }

        // Client.txt is the current client version; Static.txt is the static data signed with rkey;
        // other files are served from Static/ with {url} replaced by this server's address.
        private static string StaticFile(string name)
        {
            if (name == "Client.txt")
                return Version;
            if (name == "Static.txt")
            {
                string json = server.StaticData.ToString(Formatting.None);
                return json + "?" + Md5(json + Rkey);
            }
            string path = Path.GetFullPath(Path.Combine(StaticFolder, name));
            if (Directory.Exists(path))
                return PackBundle(path);
            if (!File.Exists(path))
                return null;
            return File.ReadAllText(path).Replace("{url}", BaseUrl).Replace("{env}", Environment).Trim();
        }

        // A bundle is a folder of plain files (Static/<env>/<bundle>/); it is served as one file, a JSON object of
        // the files' texts by their paths in the folder, which the engine's stand-in unpacks (AssetBundle).
        private static string PackBundle(string folder)
        {
            JObject packed = new JObject();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                packed[Path.GetRelativePath(folder, file).Replace('\\', '/')] = File.ReadAllText(file);
            return packed.ToString(Formatting.None);
        }

        private static void Write(HttpListenerResponse response, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        // The client's sign: MD5 of user, auth, method, body and time with the shared key.
        public static string GetSign(string soc, string auth, string method, string data, string time)
        {
            return Md5(soc + auth + method + data + time + Skey);
        }

        // Lower-case hex MD5 of the UTF-8 text, as the client's Crypt.md5hash.
        public static string Md5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        // Server time in milliseconds since the Unix epoch, as the client's GetTimeNow.
        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ClockOffset;
        }
    }

    public class Request
    {
        public string Method;
        public string Sign;
        public string Auth;
        public string User;
        public string Time;
        public string Device;
        public string Client;
        public string Body;
    }
}
