/*
 * Reading the Facebook Graph API's answers: a profile's fields as text, the list of friends (the
 * answer's "data" list, or that of its "friends" object) and the address of a user's picture.
 */
using System.Collections.Generic;

namespace Tanks
{
    public static class Util
    {
        private const string GraphUrl = "https://graph.facebook.com/";

        /// <summary>
        /// Keeps only the answer's top-level plain fields, each turned to text with ToString;
        /// nested objects, lists and null values are dropped. An answer that does not parse as a
        /// JSON object gives an empty dictionary, never null.
        /// </summary>
        public static Dictionary<string, string> DeserializeJSONProfile(string response)
        {
            var profile = new Dictionary<string, string>();
            var json = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
            if (json == null)
            {
                return profile;
            }
            foreach (KeyValuePair<string, object> field in json)
            {
                if (field.Value != null && !(field.Value is Dictionary<string, object>) && !(field.Value is List<object>))
                {
                    profile[field.Key] = field.Value.ToString();
                }
            }
            return profile;
        }

        /// <summary>
        /// An answer that is not a JSON object, or that has no "data" list where one is looked for,
        /// gives an empty list rather than null, so callers can loop over the result without a
        /// check.
        /// </summary>
        public static List<object> DeserializeJSONFriends(string response)
        {
            var json = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
            if (json == null)
            {
                return new List<object>();
            }
            object friends;
            // When the answer holds a "friends" object, the "data" list is looked for inside it
            // instead of at the top level.
            if (json.TryGetValue("friends", out friends) && friends is Dictionary<string, object>)
            {
                json = (Dictionary<string, object>)friends;
            }
            object data;
            if (json.TryGetValue("data", out data) && data is List<object>)
            {
                return (List<object>)data;
            }
            return new List<object>();
        }

        public static string GetPictureURLById(string facebookId)
        {
            // Only joins strings: the id is neither checked nor escaped.
            return GraphUrl + facebookId + "/picture";
        }
    }
}
