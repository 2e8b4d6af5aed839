// Stand-in for the Facebook SDK (FB, FBResult, FBAppRequestsFilterGroup, Facebook.HttpMethod). Sign-in
// is not rebuilt: Login signs in the user that the settings file names, and API answers Graph reads of
// that user and the friends the file lists. The file is facebook-signin.json next to this assembly, or
// the path in the environment variable FACEBOOK_SIGNIN_FILE. No file or no user: Login reports an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace Facebook
{
    public enum HttpMethod
    {
        GET
    }
}

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isUnityShown);

public delegate void FacebookDelegate(FBResult result);

/// <summary>The answer to a Login, API or AppRequest call: Text holds the JSON reply, Error the failure (null on success).</summary>
public class FBResult
{
    public string Text { get; private set; }
    public string Error { get; private set; }

    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }
}

/// <summary>A named group of user ids offered as a filter in the app-request dialog.</summary>
public class FBAppRequestsFilterGroup
{
    public FBAppRequestsFilterGroup(string name, List<string> user_ids)
    {
    }
}

public static class FB
{
    private static JsonObject settings;

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get; private set; }
    /// <summary>The signed-in user's id, empty when nobody is signed in.</summary>
    public static string UserId { get; private set; } = string.Empty;

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
    {
        IsInitialized = true;
        if (onInitComplete != null)
            onInitComplete();
    }

    public static void ActivateApp()
    {
    }

    /// <summary>Signs in the user named by the settings file; the scope is accepted as asked.</summary>
    public static void Login(string scope, FacebookDelegate callback)
    {
        JsonObject user = User();
        FBResult result;
        if (user == null)
        {
            result = new FBResult(null, "Sign-in failed: no user is named in the Facebook sign-in settings");
        }
        else
        {
            IsLoggedIn = true;
            UserId = Str(user, "id");
            var reply = new JsonObject();
            reply["is_logged_in"] = true;
            reply["user_id"] = UserId;
            result = new FBResult(reply.ToJsonString());
        }
        if (callback != null)
            callback(result);
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = string.Empty;
    }

    /// <summary>
    /// Answers a Graph read ("me", "/v2.5/me?fields=...friends.limit(N)...", "/{id}") from the settings
    /// file: id, name, first_name and last_name, and the friends with their pictures when the query asks
    /// for friends. Other queries, or any query while signed out, get an error.
    /// </summary>
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
    {
        FBResult result;
        string path = query ?? string.Empty;
        string args = string.Empty;
        int q = path.IndexOf('?');
        if (q >= 0)
        {
            args = path.Substring(q + 1);
            path = path.Substring(0, q);
        }
        path = path.Trim('/');
        if (path.StartsWith("v") && path.IndexOf('/') > 0 && char.IsDigit(path[1]))
            path = path.Substring(path.IndexOf('/') + 1);

        JsonObject user = User();
        JsonObject person = null;
        if (IsLoggedIn && user != null)
        {
            if (path == "me" || path == Str(user, "id"))
                person = user;
            else
                person = Friends().Find(delegate(JsonObject f) { return Str(f, "id") == path; });
        }
        if (!IsLoggedIn)
        {
            result = new FBResult("{\"error\":{\"message\":\"An active access token must be used\",\"code\":2500}}", "Not signed in: " + query);
        }
        else if (person == null)
        {
            result = new FBResult("{\"error\":{\"message\":\"Unsupported get request\",\"code\":100}}", "Unsupported get request: " + query);
        }
        else
        {
            JsonObject reply = Profile(person);
            if (person == user && args.Contains("friends"))
            {
                int limit = int.MaxValue;
                int l = args.IndexOf("friends.limit(", StringComparison.Ordinal);
                if (l >= 0)
                {
                    string n = args.Substring(l + 14);
                    n = n.Substring(0, Math.Max(0, n.IndexOf(')')));
                    int.TryParse(n, out limit);
                }
                var data = new JsonArray();
                List<JsonObject> friends = Friends();
                for (int i = 0; i < friends.Count && i < limit; i++)
                {
                    JsonObject friend = Profile(friends[i]);
                    var picture = new JsonObject();
                    var pictureData = new JsonObject();
                    pictureData["url"] = Str(friends[i], "picture");
                    picture["data"] = pictureData;
                    friend["picture"] = picture;
                    data.Add(friend);
                }
                var friendsObject = new JsonObject();
                friendsObject["data"] = data;
                reply["friends"] = friendsObject;
            }
            result = new FBResult(reply.ToJsonString());
        }
        if (callback != null)
            callback(result);
    }

    /// <summary>There is no request dialog to show, so the request is reported as cancelled.</summary>
    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        if (callback != null)
            callback(new FBResult("{\"cancelled\":true}"));
    }

    private static JsonObject Profile(JsonObject person)
    {
        var reply = new JsonObject();
        reply["id"] = Str(person, "id");
        reply["name"] = (Str(person, "first_name") + " " + Str(person, "last_name")).Trim();
        reply["first_name"] = Str(person, "first_name");
        reply["last_name"] = Str(person, "last_name");
        return reply;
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
            string file = Environment.GetEnvironmentVariable("FACEBOOK_SIGNIN_FILE");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(FB).Assembly.Location) ?? ".", "facebook-signin.json");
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
