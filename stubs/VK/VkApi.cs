// Stand-in for the VK plugin (com.playGenesis.VkUnityPlugin: VkApi, VkSettings, VKUser, VkResponseRaw,
// ErrorInfo). Sign-in is not rebuilt: Login signs in the user that the settings file names, and Call
// answers the API methods the game uses from that user and the friends the file lists. The file is
// vk-signin.json next to this assembly, or the path in the environment variable VK_SIGNIN_FILE.
// No file or no user: Login raises AccessDenied. As the SDK keeps its sign-in on the device, the token is kept
// in vk-token.txt beside PlayerPrefs (Application.persistentDataPath) until Logout, so a later start is signed in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace com.playGenesis.VkUnityPlugin
{
    /// <summary>An API error: its code and message.</summary>
    public class ErrorInfo
    {
        public int error_code;
        public string error_msg;

        public override string ToString()
        {
            return error_code + ": " + error_msg;
        }
    }

    /// <summary>The raw reply to a Call: text is the JSON reply, ei the error (null on success).</summary>
    public class VkResponseRaw
    {
        public string text;
        public ErrorInfo ei;
    }

    /// <summary>The access token of the signed-in user.</summary>
    public class VKToken
    {
        public string user_id;
        internal DateTime expiresAt;
    }

    public class VkSettings
    {
        public bool forceOAtuh;
        public bool revoke;
    }

    public class VKUser
    {
        public long id;
        public string first_name;
        public string last_name;
        public string photo_200;

        /// <summary>Reads a user object as parsed from a JSON reply (a string-keyed dictionary).</summary>
        public static VKUser Deserialize(object obj)
        {
            var user = new VKUser();
            var dict = obj as IDictionary<string, object>;
            if (dict == null)
                return user;
            object value;
            if (dict.TryGetValue("id", out value) && value != null)
                user.id = Convert.ToInt64(value);
            if (dict.TryGetValue("first_name", out value) && value != null)
                user.first_name = value.ToString();
            if (dict.TryGetValue("last_name", out value) && value != null)
                user.last_name = value.ToString();
            if (dict.TryGetValue("photo_200", out value) && value != null)
                user.photo_200 = value.ToString();
            return user;
        }
    }

    public class VkApi
    {
        /// <summary>
        /// A fixed day from Login, unlike a real sign-in, whose token lifetime comes from the VK
        /// reply.
        /// </summary>
        private const int TokenLifetimeSeconds = 86400;
        private static VkApi instance;
        private static JsonObject settings;
        private int nextRequestId = 1;

        public static VkApi VkApiInstance
        {
            get { return instance ?? (instance = new VkApi()); }
        }

        // The token a sign-in on this device left: "user_id expiry ticks".
        private VkApi()
        {
            string[] kept = File.Exists(TokenFile()) ? File.ReadAllText(TokenFile()).Split(' ') : null;
            currentToken = kept == null ? null : new VKToken { user_id = kept[0], expiresAt = new DateTime(long.Parse(kept[1]), DateTimeKind.Utc) };
        }

        public static VKToken currentToken;

        public string user_id_manual = string.Empty;

        public event Action LoggedIn;
        public event Action<object, ErrorInfo> AccessDenied;

        public bool isUserLoggedIn
        {
            get { return isValidToken(currentToken); }
        }

        /// <summary>Signs in the user that the settings file names.</summary>
        public void Login()
        {
            JsonObject user = User();
            if (user == null)
            {
                var error = new ErrorInfo { error_code = 5, error_msg = "User authorization failed: no user is named in the VK sign-in settings" };
                if (AccessDenied != null)
                    AccessDenied(error.error_code, error);
                return;
            }
            currentToken = new VKToken { user_id = Str(user, "id"), expiresAt = DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds) };
            File.WriteAllText(TokenFile(), currentToken.user_id + " " + currentToken.expiresAt.Ticks);
            if (LoggedIn != null)
                LoggedIn();
        }

        public void Logout()
        {
            currentToken = null;
            File.Delete(TokenFile());
        }

        private static string TokenFile()
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, "vk-token.txt");
        }

        public bool isValidToken(VKToken token)
        {
            return token != null && !string.IsNullOrEmpty(token.user_id) && token.expiresAt > DateTime.UtcNow;
        }

        /// <summary>Seconds the current token is still valid for, 0 without one.</summary>
        public int TokenValidFor()
        {
            if (!isValidToken(currentToken))
                return 0;
            return (int)(currentToken.expiresAt - DateTime.UtcNow).TotalSeconds;
        }

        /// <summary>
        /// Calls an API method ("name?arg=value&amp;...") and passes the reply with the caller's state.
        /// users.get, apps.getFriendsList, friends.getAppUsers, apps.sendRequest, apps.deleteAppRequests
        /// and groups.isGroupMember are answered from the settings file; others get error 3.
        /// </summary>
        public void Call(string method, Action<VkResponseRaw, object[]> callback, object[] state)
        {
            string name = method;
            var args = new Dictionary<string, string>();
            int q = method.IndexOf('?');
            if (q >= 0)
            {
                name = method.Substring(0, q);
                foreach (string pair in method.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        args[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                }
            }
            name = name.Trim();

            JsonNode response = null;
            ErrorInfo error = null;
            if (!isUserLoggedIn)
            {
                error = new ErrorInfo { error_code = 5, error_msg = "User authorization failed" };
            }
            else if (name == "users.get")
            {
                var users = new JsonArray();
                string ids;
                args.TryGetValue("user_ids", out ids);
                foreach (string id in (ids ?? string.Empty).Split(','))
                {
                    // Each profile always carries id, both names and photo_200, and the fields
                    // argument is ignored, unlike the real users.get, which adds fields beyond id
                    // and names only when they are asked for.
                    JsonObject person = Find(id.Trim());
                    if (person != null)
                        users.Add(Profile(person));
                }
                response = users;
            }
            else if (name == "apps.getFriendsList")
            {
                var items = new JsonArray();
                int count;
                string countArg;
                // Only count is read here, so other arguments of the real method, such as offset,
                // have no effect; "count" in the reply is the whole number of listed friends.
                if (!args.TryGetValue("count", out countArg) || !int.TryParse(countArg, out count))
                    count = int.MaxValue;
                List<JsonObject> friends = Friends();
                for (int i = 0; i < friends.Count && i < count; i++)
                    items.Add(Profile(friends[i]));
                var list = new JsonObject();
                list["count"] = friends.Count;
                list["items"] = items;
                response = list;
            }
            else if (name == "friends.getAppUsers")
            {
                var ids = new JsonArray();
                // Returns every friend in the settings file, unlike the real method, which lists
                // only friends who use the app.
                foreach (JsonObject friend in Friends())
                    ids.Add(friend["id"] != null ? friend["id"].DeepClone() : null);
                response = ids;
            }
            else if (name == "apps.sendRequest")
            {
                string to;
                args.TryGetValue("user_id", out to);
                // Nothing is sent; ids count up from 1 for each VkApi instance, and the target
                // must be the signed-in user or a listed friend.
                if (Find(to) == null)
                    error = new ErrorInfo { error_code = 15, error_msg = "Access denied: the user is not a friend" };
                else
                    response = nextRequestId++;
            }
            else if (name == "apps.deleteAppRequests")
            {
                response = 1;
            }
            else if (name == "groups.isGroupMember")
            {
                // Always answers "0" (not a member), whatever group or user is asked about.
                response = "0";
            }
            else
            {
                error = new ErrorInfo { error_code = 3, error_msg = "Unknown method passed" };
            }

            var raw = new VkResponseRaw();
            var reply = new JsonObject();
            if (error != null)
            {
                var errorObject = new JsonObject();
                errorObject["error_code"] = error.error_code;
                errorObject["error_msg"] = error.error_msg;
                reply["error"] = errorObject;
                raw.ei = error;
            }
            else
            {
                reply["response"] = response;
            }
            raw.text = reply.ToJsonString();
            // Invoked before Call returns, unlike the real plugin, which calls back only after its
            // web request to the API completes.
            if (callback != null)
                callback(raw, state);
        }

        private static JsonObject Profile(JsonObject person)
        {
            var user = new JsonObject();
            user["id"] = person["id"] != null ? person["id"].DeepClone() : null;
            user["first_name"] = Str(person, "first_name");
            user["last_name"] = Str(person, "last_name");
            user["photo_200"] = Str(person, "photo_200");
            return user;
        }

        private static JsonObject Find(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            JsonObject user = User();
            if (user != null && Str(user, "id") == id)
                return user;
            return Friends().Find(delegate(JsonObject f) { return Str(f, "id") == id; });
        }

        private static string Str(JsonObject o, string key)
        {
            JsonNode node;
            if (o != null && o.TryGetPropertyValue(key, out node) && node != null)
                return node.ToString();
            return string.Empty;
        }

        private static JsonObject Settings()
        {
            if (settings == null)
            {
                string file = Environment.GetEnvironmentVariable("VK_SIGNIN_FILE");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(Path.GetDirectoryName(typeof(VkApi).Assembly.Location) ?? ".", "vk-signin.json");
                try
                {
                    settings = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
                }
                catch (Exception)
                {
                    settings = null;
                }
                if (settings == null)
                    settings = new JsonObject();
            }
            return settings;
        }

        private static JsonObject User()
        {
            JsonNode node;
            return Settings().TryGetPropertyValue("user", out node) ? node as JsonObject : null;
        }

        private static List<JsonObject> Friends()
        {
            var list = new List<JsonObject>();
            JsonNode node;
            if (Settings().TryGetPropertyValue("friends", out node) && node is JsonArray)
            {
                foreach (JsonNode friend in (JsonArray)node)
                {
                    if (friend is JsonObject)
                        list.Add((JsonObject)friend);
                }
            }
            return list;
        }
    }
}
