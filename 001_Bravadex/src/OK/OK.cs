/*
 * Stand-in for the Odnoklassniki sign-in SDK (OK, OKSettings, OKUserInfo, OKMedia, OKRequestCallback).
 * Sign-in is not rebuilt: Auth signs in the user that a small settings file names, and the API calls
 * the game makes are answered from that user and the friends the file lists. The file is
 * ok-signin.json next to the game's assembly, or the path in the environment variable OK_SIGNIN_FILE;
 * without it nobody signs in. Dialogs cannot be shown, so they close without sending anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace Bravadex
{
    /// <summary>Receives the reply to an API call or a dialog.</summary>
    public delegate void OKRequestCallback(Bravadex.HTTP.Response response);

    /// <summary>The application's keys.</summary>
    public static class OKSettings
    {
        public static string AppSecretKey = string.Empty;
    }

    /// <summary>A user's profile as the SDK returns it.</summary>
    public class OKUserInfo
    {
        /// <summary>Names of the profile fields a request can ask for.</summary>
        public static class Field
        {
            public const string uid = "uid";
            public const string first_name = "first_name";
            public const string last_name = "last_name";
            public const string pic_1 = "pic_1";
            public const string pic128x128 = "pic128x128";
        }

        public string uid;
        public string firstName;
        public string lastName;
        public string pic1;
        public string pic128x128;
    }

    /// <summary>What a publish dialog would post.</summary>
    public class OKMedia
    {
        /// <summary>A post about the application.</summary>
        public static OKMedia App(string text, string image, string button, string title, string name, string description)
        {
            return new OKMedia();
        }
    }

    public static class OK
    {
        private static JsonObject settings;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }
        /// <summary>The session token of the signed-in user, empty when signed out.</summary>
        public static string AccessToken { get; private set; } = string.Empty;
        /// <summary>The device's advertising id: there is none.</summary>
        public static string AdvertisingId
        {
            get { return string.Empty; }
        }

        /// <summary>The application's id: none is registered.</summary>
        public static string AppId
        {
            get { return string.Empty; }
        }

        public static void Init(Action<bool> callback)
        {
            IsInitialized = true;
            if (callback != null)
                callback(true);
        }

        /// <summary>Signs in the user that the settings file names; false when it names none.</summary>
        public static void Auth(Action<bool> callback)
        {
            JsonObject user = User();
            IsLoggedIn = IsInitialized && user != null;
            AccessToken = IsLoggedIn ? Guid.NewGuid().ToString("N") : string.Empty;
            if (callback != null)
                callback(IsLoggedIn);
        }

        public static void API(string method, Bravadex.HTTP.Method httpMethod, OKRequestCallback callback, bool useSession)
        {
            API(method, httpMethod, new Dictionary<string, string>(), callback, useSession);
        }

        /// <summary>
        /// Answers friends.get (the friends' uids), sdk.getInstallSource ("0": not installed from an
        /// advertisement), and accepts sdk.reportStats, sdk.reportPayment, sdk.getNotes and sdk.sendNote,
        /// keeping nothing. Other methods, and session calls while signed out, get an error_code reply.
        /// </summary>
        public static void API(string method, Bravadex.HTTP.Method httpMethod, Dictionary<string, string> args, OKRequestCallback callback, bool useSession)
        {
            string text;
            if (useSession && !IsLoggedIn)
            {
                text = Error(102, "PARAM_SESSION_EXPIRED : Session expired");
            }
            else if (method == "friends.get")
            {
                var uids = new JsonArray();
                foreach (JsonObject friend in Friends())
                    uids.Add(Str(friend, "uid"));
                text = uids.ToJsonString();
            }
            else if (method == "sdk.getInstallSource")
            {
                text = "0";
            }
            else if (method == "sdk.reportStats" || method == "sdk.reportPayment" || method == "sdk.sendNote")
            {
                text = "true";
            }
            else if (method == "sdk.getNotes")
            {
                text = "{\"notes\":[]}";
            }
            else
            {
                text = Error(3, "METHOD : Method " + method + " does not exist");
            }
            if (callback != null)
                callback(Reply(text));
        }

        /// <summary>The signed-in user's profile; not called back while signed out.</summary>
        public static void GetCurrentUser(Action<OKUserInfo> callback, string[] fields)
        {
            JsonObject user = User();
            if (IsLoggedIn && user != null && callback != null)
                callback(Info(user));
        }

        /// <summary>Profiles of the listed users that the settings file knows.</summary>
        public static void GetInfo(Action<OKUserInfo[]> callback, string[] uids, string[] fields, bool emptyPictures)
        {
            var list = new List<OKUserInfo>();
            if (IsLoggedIn && uids != null)
            {
                foreach (string uid in uids)
                {
                    JsonObject person = Find(uid);
                    if (person != null)
                        list.Add(Info(person));
                }
            }
            if (callback != null)
                callback(list.ToArray());
        }

        /// <summary>The uids of the friends who use the application: all friends the settings file lists.</summary>
        public static void GetAppUsers(Action<string[]> callback)
        {
            var uids = new List<string>();
            if (IsLoggedIn)
            {
                foreach (JsonObject friend in Friends())
                    uids.Add(Str(friend, "uid"));
            }
            if (callback != null)
                callback(uids.ToArray());
        }

        /// <summary>No dialog can be shown: it closes at once and nothing is sent.</summary>
        public static void OpenInviteDialog(OKRequestCallback callback, Action onClose, string message, string[] uids)
        {
            if (onClose != null)
                onClose();
        }

        /// <summary>No dialog can be shown: it closes at once and nothing is posted.</summary>
        public static void OpenPublishDialog(OKRequestCallback callback, Action onClose, OKMedia media)
        {
            if (onClose != null)
                onClose();
        }

        /// <summary>No dialog can be shown: the caller is told so with an error reply.</summary>
        public static void OpenSuggestDialog(OKRequestCallback callback, string message, string[] uids)
        {
            if (callback != null)
                callback(Reply(Error(10, "PERMISSION_DENIED : Dialogs are not available")));
        }

        private static Bravadex.HTTP.Response Reply(string text)
        {
            var reply = JsonNode.Parse(text) as JsonObject;
            if (reply != null && reply["error_msg"] != null)
                return new Bravadex.HTTP.Response(text, reply["error_msg"].ToString());
            return new Bravadex.HTTP.Response(text);
        }

        private static string Error(int code, string message)
        {
            var error = new JsonObject();
            error["error_code"] = code;
            error["error_msg"] = message;
            return error.ToJsonString();
        }

        private static OKUserInfo Info(JsonObject person)
        {
            return new OKUserInfo
            {
                uid = Str(person, "uid"),
                firstName = Str(person, "first_name"),
                lastName = Str(person, "last_name"),
                pic1 = Str(person, "pic_1"),
                pic128x128 = Str(person, "pic128x128")
            };
        }

        private static JsonObject Find(string uid)
        {
            JsonObject user = User();
            if (user != null && Str(user, "uid") == uid)
                return user;
            return Friends().Find(delegate(JsonObject f) { return Str(f, "uid") == uid; });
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
                string file = Environment.GetEnvironmentVariable("OK_SIGNIN_FILE");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(Path.GetDirectoryName(typeof(OK).Assembly.Location) ?? ".", "ok-signin.json");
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
