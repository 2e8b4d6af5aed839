// Stand-in for the Google Play / Game Center sign-in of Stan's Assets: reads the player each service
// signs in from stansassets-signin.json next to this assembly, or from the file that the environment
// variable STANSASSETS_SIGNIN_FILE names. A missing file or entry means nobody signs in.
using System;
using System.IO;
using System.Text.Json.Nodes;

internal static class SignInSettings
{
    private static JsonObject settings;

    /// <summary>The value of key in the section, or null when the section or key is missing.</summary>
    public static string Get(string section, string key)
    {
        if (settings == null)
        {
            string file = Environment.GetEnvironmentVariable("STANSASSETS_SIGNIN_FILE");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(SignInSettings).Assembly.Location) ?? ".", "stansassets-signin.json");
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
        var part = settings[section] as JsonObject;
        if (part == null || part[key] == null)
            return null;
        return part[key].ToString();
    }
}
